using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace gunmod
{
    /// <summary>
    /// Static helpers for the mod, including extension methods on object and MobileParty.
    /// </summary>
    static class helper
    {
        #region global
        public static bool usingreplace = false;
        #endregion
        #region number
        /// <summary>
        /// null check usable as an extension
        /// </summary>
        /// <param name="o"></param>
        /// <returns>if o is not null, return true</returns>
        public static bool notNull(this Object o)
        {
            return o != null;
        }
        /// <summary>
        /// threshold for the share of heroes and religious warriors in a party
        /// </summary>
        public static float rate = 0.25f;
        /// <summary>
        /// random
        /// </summary>
        public static Random random = new Random(DateTime.Now.Second);
        /// <summary>
        /// use the int function of random
        /// </summary>
        public class Random : System.Random
        {
            /// <summary>
            /// The seed is the current second, so it is always between 0 and 59.
            /// </summary>
            public Random(int y) : base(y) { }
            /// <summary>
            /// Returns a value from a up to and including b.
            /// </summary>
            public int Int(int a, int b)
            {
                return base.Next(a, b + 1);
            }
        }
        #endregion
        #region text

        /// <summary>
        /// a shortcut of showing a message
        /// </summary>
        /// <param name="text">message</param>
        public static void playtext(string text)
        {
            InformationManager.DisplayMessage(new InformationMessage(text));
        }
        #endregion
        /// <summary>
        /// 宗教战士generator
        /// </summary>
        /// <param name="party"></param>
        public static void religionmen(this MobileParty party)
        {
            // num1 sums the per-stack cuts, so it can be smaller than a tenth of count.
            int num1 = 0;
            int count = 0;
            int num2 = 0;
            List<CharacterObject> characterObjectList1 = new List<CharacterObject>();
            List<int> intList = new List<int>();
            if (notNull(party) && notNull(party.MemberRoster))
            {
                for (int index = 0; index < party.MemberRoster.Count; ++index)
                {
                    CharacterObject characterAtIndex = party.MemberRoster.GetCharacterAtIndex(index);
                    // Heroes and troops whose id contains "br_" count toward num2 and are never
                    // cut.
                    if (!party.MemberRoster.GetCharacterAtIndex(index).IsHero && !characterAtIndex.StringId.Contains("br_"))
                    {
                        count += party.MemberRoster.GetTroopCount(characterAtIndex);
                        // Each stack loses a tenth, rounded down. A stack of 9 loses 0 and a stack
                        // of 25 loses 2.
                        num1 += (int)((double)party.MemberRoster.GetTroopCount(characterAtIndex) * 0.1);
                        intList.Add((int)((double)party.MemberRoster.GetTroopCount(characterAtIndex) * 0.1));
                        characterObjectList1.Add(characterAtIndex);
                    }
                    else
                        num2 += party.MemberRoster.GetTroopCount(characterAtIndex);
                }
                // If count is 0, the ratio is infinity or NaN and the test fails, so nothing is
                // replaced.
                if ((float)num2 / (float)count < helper.rate)
                {
                    for (int index = 0; index < characterObjectList1.Count; ++index)
                        party.MemberRoster.RemoveTroop(characterObjectList1[index], intList[index], new UniqueTroopDescriptor(), 0);
                    // Stacks cut to zero are dropped from the roster.
                    party.MemberRoster.RemoveZeroCounts();
                    // Each 5 removed troops become 4 br_t6_a and 1 br_t7_a, and the rest become
                    // br_t6_a. With 12 removed that gives 10 br_t6_a and 2 br_t7_a, so the party
                    // size stays the same.
                    int num3 = num1 / 5;
                    int num4 = num1 % 5;
                    MobileParty mobileParty = party;
                    for (int index = 0; index < num3; ++index)
                    {
                        mobileParty.MemberRoster.AddToCounts(CharacterObject.Find("br_t6_a"), 4, false, 0, 0, true, -1);
                        mobileParty.MemberRoster.AddToCounts(CharacterObject.Find("br_t7_a"), 1, false, 0, 0, true, -1);
                    }
                    mobileParty.MemberRoster.AddToCounts(CharacterObject.Find("br_t6_a"), num4, false, 0, 0, true, -1);
                }
            }
        }
    }
}
