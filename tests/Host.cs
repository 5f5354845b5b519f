using System.IO;
using System.Reflection;
using gunmod;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

// The mod and the stand-in keep their state in statics, as the game does: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace gunmod.Tests
{
    /// <summary>Writes the settings file where riflegun.readSettings reads it: two folders above the mod's DLL.</summary>
    static class Settings
    {
        static string File => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(riflegun).Assembly.Location), "..", "..", "Config", "Settings.ini"));

        public static void Write(string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(File));
            System.IO.File.WriteAllText(File, text);
        }

        public static void Remove()
        {
            System.IO.File.Delete(File);
        }

        public static T Private<T>(string field)
        {
            return (T)typeof(riflegun).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }
    }

    /// <summary>The module loaded as the game loads it, and a new campaign: a main hero with gold in a town.</summary>
    static class World
    {
        public static string ModuleRoot
        {
            get
            {
                string dir = Path.GetDirectoryName(typeof(World).Assembly.Location);
                while (!System.IO.File.Exists(Path.Combine(dir, "SubModule.xml")))
                {
                    dir = Path.GetDirectoryName(dir);
                }
                return dir;
            }
        }

        public static void NewCampaign(int gold = 100)
        {
            GameHost.LoadModule(ModuleRoot, typeof(SubModule).Assembly);
            InformationManager.Messages.Clear();
            Hero.MainHero = new Hero("玩家", gold);
            MobileParty.MainParty = new MobileParty();
            Settlement.CurrentSettlement = new Settlement();
            Kingdom.All.Clear();
            GameHost.StartCampaign();
        }

        public static int Troops(string id)
        {
            return MobileParty.MainParty.MemberRoster.GetTroopCount(CharacterObject.Find(id));
        }
    }

    /// <summary>A loaded game with the given settings (none: the defaults), and a mission opened in it.</summary>
    static class Battle
    {
        public static readonly ItemObject Shield = new ItemObject("shield", "盾", new WeaponComponentData(WeaponClass.LargeShield, 0));
        public static readonly ItemObject Bow = new ItemObject("bow", "弓", new WeaponComponentData(WeaponClass.Bow, 0));

        public static Mission Open(string settings = null)
        {
            if (settings == null)
            {
                Settings.Remove();
            }
            else
            {
                Settings.Write(settings);
            }
            World.NewCampaign();
            GameHost.StartCampaign(GameHost.SaveCampaign());
            return GameHost.OpenMission();
        }

        public static dvMissionLogic Logic
        {
            get { return (dvMissionLogic)Mission.Current.MissionBehaviors[0]; }
        }

        /// <summary>The module's item, loaded with a bullet when asked.</summary>
        public static MissionWeapon Gun(string id, bool loaded = false)
        {
            return new MissionWeapon(Items.All.Find(i => i.StringId == id), loaded ? Items.All.Find(i => i.StringId == "dv_bullet") : null);
        }

        public static void Run(float seconds)
        {
            for (int frame = 0; frame < seconds / GameHost.FrameTime; frame++)
            {
                GameHost.Tick();
            }
        }
    }

    /// <summary>Rolls the same share of every range: 0 gives the lowest value, 0.999 the highest.</summary>
    class FixedRandom : helper.Random
    {
        readonly double share;

        public FixedRandom(double share) : base(0)
        {
            this.share = share;
        }

        protected override double Sample()
        {
            return share;
        }
    }
}
