// Stand-in for the game's API (TaleWorlds.Core): the game object, messages and inquiries, items and
// formation classes that the mod calls. Messages are written to the console and kept in a list.
using System;
using System.Collections.Generic;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public interface IGameStarter
    {
    }

    public class Monster
    {
        public sbyte MainHandItemBoneIndex { get; } = 24;
    }

    public class Game
    {
        public static Game Current { get; internal set; }

        public Monster HumanMonster { get; } = new Monster();
    }

    public class InformationMessage
    {
        public string Information { get; }

        public InformationMessage(string information)
        {
            Information = information;
        }
    }

    public class TextInquiryData
    {
        public string TitleText { get; }
        public string Text { get; }
        internal Action<string> AffirmativeAction { get; }

        /// <summary>
        /// Only the title, text and affirmative action are kept in this stub. The option flags,
        /// button texts and negative action are dropped, which the game's class keeps.
        /// </summary>
        public TextInquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown,
            string affirmativeText, string negativeText, Action<string> affirmativeAction, Action negativeAction)
        {
            TitleText = titleText;
            Text = text;
            AffirmativeAction = affirmativeAction;
        }
    }

    public static class InformationManager
    {
        public static readonly List<string> Messages = new List<string>();

        /// <summary>The text inquiry on screen, waiting for an answer (GameHost.AnswerInquiry).</summary>
        public static TextInquiryData Inquiry { get; internal set; }

        public static void DisplayMessage(InformationMessage message)
        {
            Messages.Add(message.Information);
            Console.WriteLine(message.Information);
        }

        public static void ShowTextInquiry(TextInquiryData data, bool pauseGameActiveState)
        {
            Inquiry = data;
            Console.WriteLine(data.TitleText + ": " + data.Text);
        }
    }

    public enum WeaponClass
    {
        Undefined, Bow, Crossbow, Arrow, Bolt, SmallShield, LargeShield
    }

    public class WeaponComponentData
    {
        public WeaponClass WeaponClass { get; }
        public int ThrustDamage { get; }

        public WeaponComponentData(WeaponClass weaponClass, int thrustDamage)
        {
            WeaponClass = weaponClass;
            ThrustDamage = thrustDamage;
        }
    }

    public class ItemObject : MBObjectBase
    {
        public string Name { get; }
        public WeaponComponentData Weapon { get; }

        public ItemObject(string stringId, string name, WeaponComponentData weapon) : base(stringId)
        {
            Name = name;
            Weapon = weapon;
        }
    }

    /// <summary>The items loaded from the modules' data, and those the host's world adds.</summary>
    public static class Items
    {
        public static readonly List<ItemObject> All = new List<ItemObject>();
    }

    public enum FormationClass
    {
        Infantry, Ranged, Cavalry, HorseArcher, Skirmisher, HeavyInfantry, LightCavalry, HeavyCavalry,
        NumberOfRegularFormations, Bodyguard, NumberOfAllFormations, Unset
    }

    public class Banner
    {
    }
}
