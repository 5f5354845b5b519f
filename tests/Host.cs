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
    /// <summary>Writes the settings file where riflegun.getint reads it: two folders above the mod's DLL.</summary>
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
            SubModule.time = CampaignTime.Never;
            InformationManager.Messages.Clear();
            Hero.MainHero = new Hero("玩家", gold);
            MobileParty.MainParty = new MobileParty();
            Settlement.CurrentSettlement = new Settlement("城镇");
            Kingdom.All.Clear();
            GameHost.StartCampaign();
        }

        public static int Troops(string id)
        {
            return MobileParty.MainParty.MemberRoster.GetTroopCount(CharacterObject.Find(id));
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
