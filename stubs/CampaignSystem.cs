// Stand-in for the game's API (TaleWorlds.CampaignSystem): the campaign clock, heroes, parties and
// their rosters, behaviors, events, menus and dialogue lines that the mod calls. The starter keeps
// what is added to it; GameHost plays the menus and dialogues as the game would.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public struct CampaignTime
    {
        readonly double days;

        CampaignTime(double days)
        {
            this.days = days;
        }

        /// <summary>The campaign clock, in days since the campaign started; GameHost.PassDays moves it.</summary>
        internal static double Today;

        public static CampaignTime Never => new CampaignTime(double.MaxValue);
        public static CampaignTime Now => new CampaignTime(Today);
        public static CampaignTime DaysFromNow(float days) => new CampaignTime(Today + days);

        public static bool operator ==(CampaignTime a, CampaignTime b) => a.days == b.days;
        public static bool operator !=(CampaignTime a, CampaignTime b) => a.days != b.days;
        public static bool operator <(CampaignTime a, CampaignTime b) => a.days < b.days;
        public static bool operator >(CampaignTime a, CampaignTime b) => a.days > b.days;
        public override bool Equals(object obj) => obj is CampaignTime t && t.days == days;
        public override int GetHashCode() => days.GetHashCode();
    }

    public class CharacterObject : MBObjectBase
    {
        internal static readonly List<CharacterObject> Loaded = new List<CharacterObject>();

        public string Name { get; }
        public bool IsHero { get; }

        public CharacterObject(string stringId, string name, bool isHero = false) : base(stringId)
        {
            Name = name;
            IsHero = isHero;
        }

        /// <summary>A character loaded from the modules' data, or null.</summary>
        public static CharacterObject Find(string id) => Loaded.Find(c => c.StringId == id);
    }

    public struct UniqueTroopDescriptor
    {
    }

    public class TroopRoster
    {
        readonly List<CharacterObject> characters = new List<CharacterObject>();
        readonly List<int> counts = new List<int>();

        public int Count => characters.Count;

        public CharacterObject GetCharacterAtIndex(int index) => characters[index];

        public int GetTroopCount(CharacterObject character)
        {
            int i = characters.IndexOf(character);
            return i < 0 ? 0 : counts[i];
        }

        /// <summary>
        /// Only the count is applied in this stub. woundedCount, xpChange and index are ignored,
        /// unlike the game's roster, which also tracks wounded troops and experience per stack.
        /// </summary>
        public int AddToCounts(CharacterObject character, int count, bool insertAtFront = false, int woundedCount = 0,
            int xpChange = 0, bool removeDepleted = true, int index = -1)
        {
            if (character == null)
            {
                throw new ArgumentNullException(nameof(character));
            }
            int i = characters.IndexOf(character);
            if (i < 0)
            {
                i = insertAtFront ? 0 : characters.Count;
                characters.Insert(i, character);
                counts.Insert(i, 0);
            }
            counts[i] += count;
            if (removeDepleted && counts[i] <= 0)
            {
                characters.RemoveAt(i);
                counts.RemoveAt(i);
                return -1;
            }
            return i;
        }

        /// <summary>Lowers the stack and keeps it at zero, as RemoveZeroCounts drops it later.</summary>
        public void RemoveTroop(CharacterObject troop, int numberToRemove, UniqueTroopDescriptor troopSeed, int xp)
        {
            int i = characters.IndexOf(troop);
            if (i >= 0)
            {
                counts[i] = Math.Max(0, counts[i] - numberToRemove);
            }
        }

        public void RemoveZeroCounts()
        {
            for (int i = characters.Count - 1; i >= 0; i--)
            {
                if (counts[i] <= 0)
                {
                    characters.RemoveAt(i);
                    counts.RemoveAt(i);
                }
            }
        }
    }

    public class ItemRoster
    {
        readonly Dictionary<ItemObject, int> counts = new Dictionary<ItemObject, int>();

        public void AddToCounts(ItemObject item, int number)
        {
            counts.TryGetValue(item, out int n);
            counts[item] = n + number;
        }

        public int GetItemNumber(ItemObject item)
        {
            counts.TryGetValue(item, out int n);
            return n;
        }
    }

    public class MobileParty
    {
        public static MobileParty MainParty { get; set; }

        public TroopRoster MemberRoster { get; } = new TroopRoster();
        public ItemRoster ItemRoster { get; } = new ItemRoster();
    }

    public class Kingdom
    {
        public static readonly List<Kingdom> All = new List<Kingdom>();

        public List<MobileParty> AllParties { get; } = new List<MobileParty>();
    }

    public class Settlement
    {
        public static Settlement CurrentSettlement { get; set; }
    }

    public class Hero
    {
        public static Hero MainHero { get; set; }
        public static Hero OneToOneConversationHero { get; internal set; }

        public string Name { get; }
        public int Gold { get; private set; }

        public Hero(string name, int gold)
        {
            Name = name;
            Gold = gold;
        }

        public void ChangeHeroGold(int changeAmount)
        {
            Gold += changeAmount;
        }
    }

    public interface IDataStore
    {
        bool SyncData<T>(string key, ref T data);
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public class MbEvent<T>
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();

        /// <summary>
        /// The owner is ignored in this stub, while the game keeps it so that an owner's listeners
        /// can be cleared later. Here listeners are only dropped all at once by Clear.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action<T> action)
        {
            listeners.Add(action);
        }

        internal void Invoke(T arg)
        {
            foreach (Action<T> listener in listeners.ToArray())
            {
                listener(arg);
            }
        }

        internal void Clear() => listeners.Clear();
    }

    public static class CampaignEvents
    {
        public static MbEvent<CampaignGameStarter> OnSessionLaunchedEvent { get; } = new MbEvent<CampaignGameStarter>();
    }

    public class ConversationSentence
    {
        public delegate bool OnConditionDelegate();
        public delegate void OnConsequenceDelegate();

        public string InputToken { get; }
        public string OutputToken { get; }
        public string Text { get; }
        public bool IsPlayer { get; }
        internal OnConditionDelegate Condition { get; }
        internal OnConsequenceDelegate Consequence { get; }

        internal ConversationSentence(string id, string inputToken, string outputToken, string text, bool isPlayer,
            OnConditionDelegate condition, OnConsequenceDelegate consequence)
        {
            InputToken = inputToken;
            OutputToken = outputToken;
            Text = text;
            IsPlayer = isPlayer;
            Condition = condition;
            Consequence = consequence;
        }
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();
        public List<GameMenuOption> MenuOptions { get; } = new List<GameMenuOption>();
        public List<ConversationSentence> Sentences { get; } = new List<ConversationSentence>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior)
        {
            Behaviors.Add(campaignBehavior);
        }

        public void AddGameMenuOption(string menuId, string optionId, string optionText,
            GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence)
        {
            MenuOptions.Add(new GameMenuOption(menuId, optionId, optionText, condition, consequence));
        }

        /// <summary>
        /// Priority and the clickable and persuasion delegates are ignored in this stub. Lines are
        /// kept in the order added, and Converse takes the first that matches, while the game
        /// weighs lines by priority.
        /// </summary>
        public void AddPlayerLine(string id, string inputToken, string outputToken, string text,
            ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate,
            int priority = 100, object clickableConditionDelegate = null, object persuasionOptionDelegate = null)
        {
            Sentences.Add(new ConversationSentence(id, inputToken, outputToken, text, true, conditionDelegate, consequenceDelegate));
        }

        public void AddDialogLine(string id, string inputToken, string outputToken, string text,
            ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate,
            int priority = 100, object speakerDelegate = null)
        {
            Sentences.Add(new ConversationSentence(id, inputToken, outputToken, text, false, conditionDelegate, consequenceDelegate));
        }
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;
    }

    public class GameMenuOption
    {
        public enum LeaveType
        {
            Default, Recruit
        }

        public delegate bool OnConditionDelegate(MenuCallbackArgs args);
        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public string MenuId { get; }
        public string Text { get; }
        internal OnConditionDelegate Condition { get; }
        internal OnConsequenceDelegate Consequence { get; }

        internal GameMenuOption(string menuId, string optionId, string text, OnConditionDelegate condition, OnConsequenceDelegate consequence)
        {
            MenuId = menuId;
            Text = text;
            Condition = condition;
            Consequence = consequence;
        }
    }
}
