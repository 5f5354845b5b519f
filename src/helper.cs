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
            public Random(int seed) : base(seed) { }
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
            // removed sums the per-stack cuts, so it can be smaller than a tenth of count.
            int removed = 0;
            int count = 0;
            int kept = 0;
            List<CharacterObject> troops = new List<CharacterObject>();
            List<int> cuts = new List<int>();
            if (notNull(party) && notNull(party.MemberRoster))
            {
                for (int index = 0; index < party.MemberRoster.Count; ++index)
                {
                    CharacterObject characterAtIndex = party.MemberRoster.GetCharacterAtIndex(index);
                    // Heroes and troops whose id contains "br_" count toward kept and are never
                    // cut.
                    if (!characterAtIndex.IsHero && !characterAtIndex.StringId.Contains("br_"))
                    {
                        count += party.MemberRoster.GetTroopCount(characterAtIndex);
                        // Each stack loses a tenth, rounded down. A stack of 9 loses 0 and a stack
                        // of 25 loses 2.
                        removed += (int)(party.MemberRoster.GetTroopCount(characterAtIndex) * 0.1);
                        cuts.Add((int)(party.MemberRoster.GetTroopCount(characterAtIndex) * 0.1));
                        troops.Add(characterAtIndex);
                    }
                    else
                        kept += party.MemberRoster.GetTroopCount(characterAtIndex);
                }
                // If count is 0, the ratio is infinity or NaN and the test fails, so nothing is
                // replaced.
                if ((float)kept / count < helper.rate)
                {
                    for (int index = 0; index < troops.Count; ++index)
                        party.MemberRoster.RemoveTroop(troops[index], cuts[index], new UniqueTroopDescriptor(), 0);
                    // Stacks cut to zero are dropped from the roster.
                    party.MemberRoster.RemoveZeroCounts();
                    // Each 5 removed troops become 4 br_t6_a and 1 br_t7_a, and the rest become
                    // br_t6_a. With 12 removed that gives 10 br_t6_a and 2 br_t7_a, so the party
                    // size stays the same.
                    int groups = removed / 5;
                    int rest = removed % 5;
                    for (int index = 0; index < groups; ++index)
                    {
                        party.MemberRoster.AddToCounts(CharacterObject.Find("br_t6_a"), 4, false, 0, 0, true, -1);
                        party.MemberRoster.AddToCounts(CharacterObject.Find("br_t7_a"), 1, false, 0, 0, true, -1);
                    }
                    party.MemberRoster.AddToCounts(CharacterObject.Find("br_t6_a"), rest, false, 0, 0, true, -1);
                }
            }
        }
    }
}
