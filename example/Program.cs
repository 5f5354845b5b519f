// Does the game's part on the stand-in (stubs/): loads the module from the folder given, or the
// working folder, starts a campaign and a battle, and prints what the mod showed and changed.
using System;
using System.IO;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

static class Program
{
    /// <summary>
    /// Both items come from Items.All, which GameHost.LoadModule clears and refills from the
    /// module's data, so this only works after the module is loaded. List.Find gives null for an id
    /// that is absent, and that null is passed into the weapon without a check.
    /// </summary>
    static MissionWeapon Gun(string id)
    {
        ItemObject bullet = Items.All.Find(i => i.StringId == "dv_bullet");
        return new MissionWeapon(Items.All.Find(i => i.StringId == id), bullet, 2);
    }

    /// <summary>
    /// Prints one line with the roster's stacks in roster order, each as name and count, for
    /// example "领主 x1, 帝国新兵 x40" for the lord's party set up below.
    /// </summary>
    static void Troops(string title, MobileParty party)
    {
        TroopRoster roster = party.MemberRoster;
        Console.WriteLine(title + ": " + string.Join(", ", Enumerable.Range(0, roster.Count)
            .Select(i => roster.GetCharacterAtIndex(i)).Select(c => c.Name + " x" + roster.GetTroopCount(c))));
    }

    static void Main(string[] args)
    {
        // The first argument is taken as the module folder, or else the working folder. It is made
        // absolute so that SubModule.xml, ModuleData and bin are all found under the same root.
        string root = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
        MBSubModuleBase module = GameHost.LoadModule(root);
        Console.WriteLine("== loaded " + module.GetType().FullName + " from " + root);

        // The hero, party, settlement and kingdom are all set up before StartCampaign. That way
        // they already exist when it calls the module's GameStart, the behaviors' RegisterEvents,
        // OnNewGameCreated and the session-launched listeners.
        Hero.MainHero = new Hero("玩家", 120);
        MobileParty.MainParty = new MobileParty();
        Settlement.CurrentSettlement = new Settlement();
        Hero lord = new Hero("领主", 5000);
        MobileParty lordParty = new MobileParty();
        lordParty.MemberRoster.AddToCounts(new CharacterObject("lord", "领主", true), 1);
        lordParty.MemberRoster.AddToCounts(new CharacterObject("recruit", "帝国新兵"), 40);
        Kingdom kingdom = new Kingdom();
        kingdom.AllParties.Add(lordParty);
        Kingdom.All.Add(kingdom);
        GameHost.StartCampaign();
        Console.WriteLine("== new campaign, gold " + Hero.MainHero.Gold);

        Console.WriteLine("== town menu: 招募新式部队");
        // SelectMenuOption returns false when no "town" option has this text or its condition
        // fails. The result is ignored here, so only the gold and troops printed after it show
        // whether the consequence ran.
        GameHost.SelectMenuOption("town", "招募新式部队");
        Console.WriteLine("gold " + Hero.MainHero.Gold);
        Troops("troops", MobileParty.MainParty);

        // The campaign clock starts at 0 for a new game, and each pass adds 1.5 days and one tick.
        // The talks therefore happen at day 0, 1.5 and 3, and the clock reads 4.5 afterwards.
        for (int day = 1; day <= 3; day++)
        {
            Console.WriteLine("== day " + day + ", talk with " + lord.Name);
            Console.WriteLine(string.Join("\n", GameHost.Converse(lord).Select(line => "  " + line)));
            GameHost.PassDays(1.5f);
        }
        int talk = 0;
        // SaveCampaign lets every behavior write into the store, then switches it to reading. This
        // SyncData therefore reads back whatever a behavior stored under "talk", and talk stays 0
        // if no behavior did.
        GameHost.SaveCampaign().SyncData("talk", ref talk);
        Console.WriteLine("talk count (saved) " + talk);
        Console.WriteLine("items: " + string.Join(", ", Items.All.Where(i => MobileParty.MainParty.ItemRoster.GetItemNumber(i) > 0)
            .Select(i => i.Name + " x" + MobileParty.MainParty.ItemRoster.GetItemNumber(i))));
        Troops("troops", MobileParty.MainParty);
        Troops(lord.Name + "'s party after the days", lordParty);

        Console.WriteLine("== battle");
        // OpenMission sets Mission.Current and lets the module add its behaviors. It must come
        // before the Tick calls below, since GameHost.Tick only ticks the current mission.
        Mission mission = GameHost.OpenMission();
        Team ours = new Team(), theirs = new Team();
        Agent player = mission.MainAgent = mission.SpawnAgent(ours, FormationClass.Ranged, true, Gun("dv_gun"));
        Agent[] riflemen = Enumerable.Range(0, 3).Select(i => mission.SpawnAgent(ours, FormationClass.Ranged, true, Gun("dv_gun"))).ToArray();
        Agent enemy = mission.SpawnAgent(theirs, FormationClass.Infantry, false,
            new MissionWeapon(new ItemObject("shield", "盾", new WeaponComponentData(WeaponClass.LargeShield, 0))));
        enemy.Position = new Vec3(0, 20);
        mission.IsLoadingFinished = true;
        GameHost.Tick();
        // Counts the three riflemen whose agent flags lack CanAttack. It is re-evaluated at each
        // print, so the three prints show the state after each step.
        Func<string> held = () => "held " + riflemen.Count(a => (a.GetAgentFlags() & AgentFlag.CanAttack) == 0) + " of " + riflemen.Length;
        // Each PressKey holds the key down for exactly one tick, so D2 and H arrive in separate
        // frames, in that order.
        GameHost.PressKey(InputKey.D2);
        GameHost.PressKey(InputKey.H);
        Console.WriteLine(held());
        // 100 ticks at GameHost.FrameTime of 0.02 give 2 seconds of mission time.
        for (int frame = 0; frame < 100; frame++)
        {
            GameHost.Tick();
        }
        Console.WriteLine("after the volley is ready: " + held());
        GameHost.PressKey(InputKey.U);
        Console.WriteLine(held());
        mission.Hit(mission.Shoot(player, EquipmentIndex.Weapon0), enemy, Mission.MissileCollisionReaction.BecomeInvisible);
        // Single() throws unless the player's entity carries exactly one light at this point.
        Console.WriteLine("shot: " + mission.Sounds.Count + " sounds, muzzle light " + player.AgentVisuals.GetEntity().Lights.Single().Intensity
            + ", shielded enemy's health " + enemy.Health);
    }
}
