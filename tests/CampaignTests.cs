/*
 * Runs whole campaigns through GameHost and checks the results in the main party's gold, troops
 * and items, and in the last messages. Each test starts from World.NewCampaign, then acts through
 * menu options, conversations, passing days, ticks, key presses or a save and load. Before a
 * conversation, a FixedRandom is put into helper.random so that every roll, and so the dialogue,
 * is fixed. The settings file is written or removed first wherever a test depends on it.
 */
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace gunmod.Tests
{
    public class CampaignTests
    {
        /// <summary>
        /// Looks up the item with this string id in Items.All and returns how many of it the main
        /// party carries.
        /// </summary>
        static int Item(string id)
        {
            return MobileParty.MainParty.ItemRoster.GetItemNumber(Items.All.Find(i => i.StringId == id));
        }

        [Fact]
        public void StartRegistersTheBehaviorAndEveryMissionGetsTheLogic()
        {
            // Removes any settings file so that this campaign starts on the defaults.
            Settings.Remove();
            World.NewCampaign();
            Assert.IsType<newFunction>(Assert.Single(GameHost.Starter.Behaviors));
            Assert.Contains(GameHost.Starter.MenuOptions, o => o.Text == "招募新式部队");
            // A second mission must also get exactly one dvMissionLogic, so the logic is added per
            // mission and does not pile up.
            Assert.IsType<dvMissionLogic>(Assert.Single(GameHost.OpenMission().MissionBehaviors));
            Assert.IsType<dvMissionLogic>(Assert.Single(GameHost.OpenMission().MissionBehaviors));
        }

        /// <summary>
        /// 50 gold is exactly enough. 100 and 50 both pay 50 and get one dv_t3_s and one dv_t2. 49
        /// keeps its gold, gets no troops and ends on the other message.
        /// </summary>
        [Theory]
        [InlineData(100, true)]
        [InlineData(50, true)]
        [InlineData(49, false)]
        public void RecruitCostsFiftyGold(int gold, bool recruited)
        {
            World.NewCampaign(gold);
            Assert.True(GameHost.SelectMenuOption("town", "招募新式部队"));
            Assert.Equal(recruited ? gold - 50 : gold, Hero.MainHero.Gold);
            Assert.Equal(recruited ? 1 : 0, World.Troops("dv_t3_s"));
            Assert.Equal(recruited ? 1 : 0, World.Troops("dv_t2"));
            Assert.Equal(recruited ? "招募成功" : "黄金不足", InformationManager.Messages.Last());
        }

        [Fact]
        public void RecruitIsHiddenOutsideASettlement()
        {
            World.NewCampaign();
            // With no current settlement the option is not offered, so selecting it returns false.
            Settlement.CurrentSettlement = null;
            Assert.False(GameHost.SelectMenuOption("town", "招募新式部队"));
        }

        [Fact]
        public void TheUniversityTalkIsOnceADayAndRewardsAtThreeAndFive()
        {
            World.NewCampaign();
            // 0.999 rolls the top of every range. That picks this dialogue, which ends on a
            // refusal and gives no special reward.
            helper.random = new FixedRandom(0.999);
            Hero lord = new Hero("领主", 1000);
            List<string> talk = GameHost.Converse(lord);
            Assert.Equal(new[] { "我有一件天大事要告诉你", "请讲", "你知道天津大学吗？", "不知道", "那我给你讲讲吧？", "好吧" }, talk.Take(6));
            Assert.Equal("不会", talk.Last());
            // The same lord gives no lines again that day, or one day later. A different lord
            // still talks, so the wait is kept per lord.
            Assert.Empty(GameHost.Converse(lord));
            GameHost.PassDays(1);
            Assert.Empty(GameHost.Converse(lord));
            Assert.NotEmpty(GameHost.Converse(new Hero("另一位领主", 1000)));
            Assert.Equal(0, Item("dv_gun"));
            // Half a day more ends the wait. Counting the other lord, this is the third talk, and
            // it gives the weapons: one of each gun and two bullets.
            GameHost.PassDays(0.5f);
            GameHost.Converse(lord);
            Assert.Equal(new[] { 1, 2, 1, 1, 1 }, new[] { "dv_gun", "dv_bullet", "dv_3H_gun", "dv_2B_gun", "dv_simple_gun" }.Select(Item));
            Assert.Equal(0, World.Troops("dv_t1"));
            // Two more talks, two days apart, reach the fifth. That adds three dv_t1 and one
            // dv_t3_s, and the gun count stays at 1.
            for (int day = 0; day < 2; day++)
            {
                GameHost.PassDays(2);
                GameHost.Converse(lord);
            }
            Assert.Equal(3, World.Troops("dv_t1"));
            Assert.Equal(1, World.Troops("dv_t3_s"));
            Assert.Equal(1, Item("dv_gun"));
            Assert.Equal(0, World.Troops("dv_t6_s"));
            Assert.DoesNotContain("获得特殊奖励", InformationManager.Messages);
        }

        [Fact]
        public void AYesGivesTheSpecialReward()
        {
            World.NewCampaign();
            // 0 rolls the bottom of every range. This picks the other line at each step and an
            // agreeing last line, with two dv_t6_s, one dv_t7_s and the special-reward message as
            // the only message.
            helper.random = new FixedRandom(0);
            List<string> talk = GameHost.Converse(new Hero("领主", 1000));
            Assert.Equal(new[] { "我有一件天大事要告诉你", "什么事？", "你知道天津大学吗？", "天津大学？天津哪所大学？", "那我给你讲讲吧？", "洗耳恭听" }, talk.Take(6));
            Assert.Equal("会的", talk.Last());
            Assert.Equal(2, World.Troops("dv_t6_s"));
            Assert.Equal(1, World.Troops("dv_t7_s"));
            Assert.Equal(new[] { "获得特殊奖励" }, InformationManager.Messages);
        }

        [Fact]
        public void VisitsAndTalkCountSurviveSaveAndLoad()
        {
            World.NewCampaign();
            helper.random = new FixedRandom(0.999);
            Hero lord = new Hero("领主", 1000);
            GameHost.Converse(lord);
            GameHost.PassDays(2);
            GameHost.Converse(lord);
            // The save is made after two talks. After loading, the lord is still blocked that day,
            // so the last talk time was kept. Two days later the third talk gives the weapon
            // reward, so the count was kept as well.
            GameHost.StartCampaign(GameHost.SaveCampaign());
            Assert.Empty(GameHost.Converse(lord));
            GameHost.PassDays(2);
            GameHost.Converse(lord);
            Assert.Contains("获得武器奖励", InformationManager.Messages);
        }

        /// <summary>
        /// Builds a party whose member roster holds each given character at its count.
        /// </summary>
        static MobileParty Party(params KeyValuePair<CharacterObject, int>[] troops)
        {
            MobileParty party = new MobileParty();
            foreach (var troop in troops)
            {
                party.MemberRoster.AddToCounts(troop.Key, troop.Value);
            }
            return party;
        }

        static KeyValuePair<CharacterObject, int> Troop(CharacterObject character, int count)
        {
            return new KeyValuePair<CharacterObject, int>(character, count);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DailyReplacementSwapsATenthOncePerDayInPartiesUnderTheRatio(bool on)
        {
            // The bool goes into the file as True or False and switches replacement on or off. The
            // ratio is not set, so it stays at its default of 0.3.
            Settings.Write("[部队]\n开启=" + on + "\n");
            World.NewCampaign();
            // Saved before any tick, so loading it later returns to a state in which no
            // replacement has happened yet.
            DataStore save = GameHost.SaveCampaign();
            CharacterObject looter = new CharacterObject("looter", "强盗");
            CharacterObject recruit = new CharacterObject("recruit", "新兵");
            CharacterObject religious = CharacterObject.Find("br_t6_a");
            CharacterObject leader = CharacterObject.Find("br_t7_a");
            CharacterObject lord = new CharacterObject("lord", "领主", true);
            // under has no br_t6_a among its 81, far below the ratio. over already has 10 br_t6_a
            // of 30, which is above 0.3, so it is left alone, as is the main party.
            MobileParty under = Party(Troop(lord, 1), Troop(looter, 50), Troop(recruit, 30));
            MobileParty over = Party(Troop(religious, 10), Troop(looter, 20));
            MobileParty.MainParty.MemberRoster.AddToCounts(looter, 50);
            Kingdom kingdom = new Kingdom();
            kingdom.AllParties.AddRange(new[] { under, over, MobileParty.MainParty });
            Kingdom.All.Add(kingdom);
            // Two ticks on the same day replace only once.
            GameHost.Tick();
            GameHost.Tick();
            // A tenth of each non-hero troop goes: looters drop from 50 to 45 and recruits from 30
            // to 27. The 8 taken become 7 br_t6_a and 1 br_t7_a, and the hero lord stays.
            Assert.Equal(on ? 45 : 50, under.MemberRoster.GetTroopCount(looter));
            Assert.Equal(on ? 27 : 30, under.MemberRoster.GetTroopCount(recruit));
            Assert.Equal(on ? 7 : 0, under.MemberRoster.GetTroopCount(religious));
            Assert.Equal(on ? 1 : 0, under.MemberRoster.GetTroopCount(leader));
            Assert.Equal(1, under.MemberRoster.GetTroopCount(lord));
            Assert.Equal(20, over.MemberRoster.GetTroopCount(looter));
            Assert.Equal(50, MobileParty.MainParty.MemberRoster.GetTroopCount(looter));
            // The next day a tenth of 45 is 4.5, and only 4 go, leaving 41, so the share rounds
            // down.
            GameHost.PassDays(1.5f);
            Assert.Equal(on ? 41 : 50, under.MemberRoster.GetTroopCount(looter));
            // After loading the early save, one tick replaces again and 41 loses 4, leaving 37.
            GameHost.StartCampaign(save);
            GameHost.Tick();
            Assert.Equal(on ? 37 : 50, under.MemberRoster.GetTroopCount(looter));
            // Deletes the file so that later tests read the defaults.
            Settings.Remove();
        }

        /// <summary>
        /// Numpad5 asks for a code. Only the exact string adds ten of each of the five troops. The
        /// same digits with extra characters around them add nothing.
        /// </summary>
        [Theory]
        [InlineData("010502", 10)]
        [InlineData("x010502x", 0)]
        public void TheDeveloperCodeAddsTenOfFiveTroops(string code, int added)
        {
            World.NewCampaign();
            GameHost.PressKey(InputKey.Numpad5);
            GameHost.AnswerInquiry(code);
            foreach (string id in new[] { "dv_t6_s", "dv_t7_s", "dv_t5_s", "dv_t3_s", "dv_t6_dv" })
            {
                Assert.Equal(added, World.Troops(id));
            }
        }
    }
}
