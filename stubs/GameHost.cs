// Stand-in for the game's part: what the game does with a module and its submodule, in small
// drivers for the example and the tests. It loads a module, starts or loads a campaign, ticks,
// presses keys, answers a text inquiry, picks a menu option, holds a conversation and opens a
// mission.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;

namespace TaleWorlds.MountAndBlade
{
    /// <summary>A save: what the behaviors sync into it, and the campaign clock.</summary>
    public class DataStore : IDataStore
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal bool IsSaving = true;
        internal double Today;

        public bool SyncData<T>(string key, ref T data)
        {
            if (IsSaving)
            {
                values[key] = data;
                return true;
            }
            if (values.TryGetValue(key, out object value))
            {
                data = (T)value;
                return true;
            }
            return false;
        }
    }

    public static class GameHost
    {
        public const float FrameTime = 0.02f;

        public static MBSubModuleBase Module { get; private set; }
        public static CampaignGameStarter Starter { get; private set; }

        /// <summary>
        /// Reads the module's SubModule.xml, loads the data files it lists and creates the submodule
        /// class it names from the module's DLL, or from the given assembly when that is loaded already.
        /// </summary>
        public static MBSubModuleBase LoadModule(string moduleRoot, Assembly loaded = null)
        {
            XElement module = XDocument.Load(Path.Combine(moduleRoot, "SubModule.xml")).Root;
            CharacterObject.Loaded.Clear();
            Items.All.Clear();
            foreach (XElement xml in module.Descendants("XmlName"))
            {
                XElement data = XDocument.Load(Path.Combine(moduleRoot, "ModuleData", xml.Attribute("path").Value + ".xml")).Root;
                foreach (XElement npc in data.Elements("NPCCharacter"))
                {
                    CharacterObject.Loaded.Add(new CharacterObject(npc.Attribute("id").Value, npc.Attribute("name").Value));
                }
                foreach (XElement item in data.Elements("Item"))
                {
                    XElement weapon = item.Element("ItemComponent").Element("Weapon");
                    Items.All.Add(new ItemObject(item.Attribute("id").Value, item.Attribute("name").Value,
                        new WeaponComponentData((WeaponClass)Enum.Parse(typeof(WeaponClass), weapon.Attribute("weapon_class").Value),
                            (int?)weapon.Attribute("thrust_damage") ?? 0)));
                }
            }
            XElement subModule = module.Element("SubModules").Element("SubModule");
            Assembly assembly = loaded ?? Assembly.LoadFrom(Path.Combine(moduleRoot, "bin", "Win64_Shipping_Client",
                subModule.Element("DLLName").Attribute("value").Value));
            Type type = assembly.GetType(subModule.Element("SubModuleClassType").Attribute("value").Value, true);
            Module = (MBSubModuleBase)Activator.CreateInstance(type, true);
            return Module;
        }

        /// <summary>Starts a new campaign, or loads one from a save.</summary>
        public static CampaignGameStarter StartCampaign(DataStore save = null)
        {
            Game game = Game.Current = new Game();
            CampaignTime.Today = save?.Today ?? 0;
            CampaignEvents.OnSessionLaunchedEvent.Clear();
            Starter = new CampaignGameStarter();
            Module.GameStart(game, Starter);
            foreach (CampaignBehaviorBase behavior in Starter.Behaviors)
            {
                behavior.RegisterEvents();
                if (save != null)
                {
                    behavior.SyncData(save);
                }
            }
            if (save == null)
            {
                Module.OnNewGameCreated(game, Starter);
            }
            else
            {
                Module.OnGameLoaded(game, Starter);
            }
            CampaignEvents.OnSessionLaunchedEvent.Invoke(Starter);
            return Starter;
        }

        public static DataStore SaveCampaign()
        {
            DataStore save = new DataStore { Today = CampaignTime.Today };
            foreach (CampaignBehaviorBase behavior in Starter.Behaviors)
            {
                behavior.SyncData(save);
            }
            save.IsSaving = false;
            return save;
        }

        /// <summary>One frame: the application tick, then the open mission's.</summary>
        public static void Tick(float dt = FrameTime)
        {
            Module.ApplicationTick(dt);
            Mission.Current?.Tick(dt);
        }

        /// <summary>The key is down for one frame.</summary>
        public static void PressKey(InputKey key)
        {
            Input.Down.Add(key);
            Tick();
            Input.Down.Remove(key);
        }

        public static void PassDays(float days)
        {
            CampaignTime.Today += days;
            Tick();
        }

        /// <summary>Types the text into the open text inquiry and confirms it.</summary>
        public static void AnswerInquiry(string text)
        {
            TextInquiryData inquiry = InformationManager.Inquiry;
            InformationManager.Inquiry = null;
            inquiry.AffirmativeAction?.Invoke(text);
        }

        /// <summary>Picks a menu option by its text; false when the option is not shown.</summary>
        public static bool SelectMenuOption(string menuId, string text)
        {
            GameMenuOption option = Starter.MenuOptions.Find(o => o.MenuId == menuId && o.Text == text);
            MenuCallbackArgs args = new MenuCallbackArgs();
            if (option == null || !option.Condition(args))
            {
                return false;
            }
            option.Consequence(args);
            return true;
        }

        /// <summary>
        /// Talks with a hero from the main options: the player takes the first line offered, the
        /// hero answers with the first line whose condition holds, until the talk goes back to the
        /// lord's options or nothing is offered. Returns the lines spoken.
        /// </summary>
        public static List<string> Converse(Hero hero)
        {
            List<string> spoken = new List<string>();
            Hero.OneToOneConversationHero = hero;
            string token = "hero_main_options";
            bool player = true;
            while (token != "lord_pretalk")
            {
                ConversationSentence line = Starter.Sentences.Find(s => s.IsPlayer == player && s.InputToken == token && (s.Condition == null || s.Condition()));
                if (line == null)
                {
                    break;
                }
                spoken.Add(line.Text);
                line.Consequence?.Invoke();
                token = line.OutputToken;
                player = !player;
            }
            Hero.OneToOneConversationHero = null;
            return spoken;
        }

        /// <summary>Opens a mission, to which the submodule adds its behaviors.</summary>
        public static Mission OpenMission()
        {
            Mission mission = Mission.Current = new Mission();
            Module.OnMissionBehaviorInitialize(mission);
            return mission;
        }
    }
}
