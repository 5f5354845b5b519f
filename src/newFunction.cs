/*
 * Adds a campaign behavior that gives custom troops and items to the player's party. It also has a
 * static routine that runs helper.religionmen on every kingdom party except the player's. When a
 * session launches, it registers a paid recruit option in the town menu and a long lord
 * conversation chain. A hero is offered the chain again only after more than a day has passed
 * since that hero last finished it, which the parallel heroes and times lists track. Finishing the
 * chain increments the saved talk counter and calls checkdata, which chooses rewards from talk and
 * from a specialReward flag set by a random reply.
 */
using TaleWorlds.CampaignSystem;
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;
using TaleWorlds.Engine;
using TaleWorlds.MountAndBlade;
using TaleWorlds.InputSystem;
using System.Linq;

namespace gunmod
{
    public class newFunction : CampaignBehaviorBase
    {

        /// <summary>
        /// luck is rewritten by player-line conditions and read by the following lord replies to
        /// pick one variant. It is not saved.
        /// </summary>
        private int luck = 0;
        /// <summary>
        /// talk counts finished conversations, persists through SyncData, and is incremented before
        /// checkdata reads it.
        /// </summary>
        private int talk = 0;
        /// <summary>
        /// specialReward is set to 1 by the rare positive reply and cleared by checkdata once its
        /// troops are granted. It is not saved.
        /// </summary>
        private int specialReward = 0;
        private int price = 50;
        /// <summary>
        /// heroes and times are parallel lists, so index i in times holds the last finish time for
        /// heroes[i]. Only setVisited adds to them, and it appends to both together.
        /// </summary>
        private List<Hero> heroes = new List<Hero>();
        private List<CampaignTime> times = new List<CampaignTime>();
        

        
        public override void RegisterEvents()
        {

            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, this.OnSessionLaunched);

        }

        public static void addgun()
        {
            foreach (var kingdom in Kingdom.All)
            {
            if (helper.notNull(kingdom))
            {
                foreach (var item in kingdom.AllParties)
                {
                        // The player's own party is skipped, and each other party in every
                        // non-null kingdom goes through helper.religionmen.
                        if (helper.notNull(item) && item != MobileParty.MainParty)
                        {
                            helper.religionmen(item);
                        }
                    }



            }

            }
        }

        private void checkdata()
        {

            
            var p = MobileParty.MainParty;

            if (p != null && p.MemberRoster != null)
            {
                // The reward depends on the already-incremented talk value. For example, 3 gives
                // weapons, 5 gives troops, and 15 gives weapons only, because the check is
                // else-if. A value like 1 or 7 gives neither.
                if (talk % 3 == 0)
                {
                    helper.playtext("获得武器奖励");
                    foreach (var item in Items.All)
                    {


                        // An id containing dv_gun but also an a or b anywhere skips this branch
                        // and falls through to the checks below. Each matching item adds one,
                        // except bullets, which add two.
                        if (item.StringId.Contains("dv_gun") && !item.StringId.Contains("a") && !item.StringId.Contains("b"))
                        {
                            p.ItemRoster.AddToCounts(item, 1);
                        }
                        else if (item.StringId.Contains("dv_bullet"))
                        {
                            p.ItemRoster.AddToCounts(item, 2);
                        }
                        else if (item.StringId.Contains("dv_3H_gun"))
                        {
                            p.ItemRoster.AddToCounts(item, 1);
                        }
                        else if (item.StringId.Contains("dv_2B_gun"))
                        {
                            p.ItemRoster.AddToCounts(item, 1);
                        }
                        else if (item.StringId.Contains("dv_simple_gun"))
                        {
                            p.ItemRoster.AddToCounts(item, 1);
                        }

                    }
                }
                else if (talk % 5 == 0)
                {
                    p.MemberRoster.AddToCounts(CharacterObject.Find("dv_t1"), 3);
                    p.MemberRoster.AddToCounts(CharacterObject.Find("dv_t3_s"), 1);
                    helper.playtext("获得兵种奖励");
                }


                // This is checked independently of the talk branches, so a special reward can come
                // together with a weapon or troop reward.
                if (specialReward == 1)
                {
                    specialReward = 0;

                    p.MemberRoster.AddToCounts(CharacterObject.Find("dv_t6_s"), 2);
                    p.MemberRoster.AddToCounts(CharacterObject.Find("dv_t7_s"), 1);

                    helper.playtext("获得特殊奖励");
                }





            }




        }
        private void OnSessionLaunched(CampaignGameStarter obj)
        {


            // The condition marks the option as a recruit entry and shows it only while there is a
            // current settlement.
            obj.AddGameMenuOption("town", "inchurch", "招募新式部队", args =>
            {

                args.optionLeaveType = GameMenuOption.LeaveType.Recruit;
                return helper.notNull(Settlement.CurrentSettlement);

            }, args =>
            {

                // Requires at least 50 gold, the price.
                if (Hero.MainHero.Gold >= price)
                {
                    // The gold is deducted before the troops are added, and both happen only in
                    // the branch where the hero can pay.
                    Hero.MainHero.ChangeHeroGold(-price);
                    var p = MobileParty.MainParty;
                    p.MemberRoster.AddToCounts(CharacterObject.Find("dv_t3_s"), 1);
                    p.MemberRoster.AddToCounts(CharacterObject.Find("dv_t2"), 1);

                    helper.playtext("招募成功");
                }
                else
                {

                    helper.playtext("黄金不足");
                }




            });

            obj.AddPlayerLine("tju_talk0", "hero_main_options", "tju0", "我有一件天大事要告诉你", () =>
            {
                // The opening line's condition both rolls which of the five greeting replies
                // follows and hides the whole chain for a hero seen within the last day.
                luck = helper.random.Int(0, 4);
                // isDaysOver receives the current conversation partner. A hero with no record,
                // including one met for the first time, always qualifies.
                return isDaysOver(Hero.OneToOneConversationHero, 1f);
            }, null, 100, null, null);
            obj.AddDialogLine("tju_talk1", "tju0", "tju1", "什么事？", () => luck == 0, null, 100, null);
            obj.AddDialogLine("tju_talk2", "tju0", "tju1", "啥事？", () => luck == 1, null, 100, null);
            obj.AddDialogLine("tju_talk3", "tju0", "tju1", "天大的事？", () => luck == 2, null, 100, null);
            obj.AddDialogLine("tju_talk4", "tju0", "tju1", "有何贵干？", () => luck == 3, null, 100, null);
            obj.AddDialogLine("tju_talk5", "tju0", "tju1", "请讲", () => luck == 4, null, 100, null);


            obj.AddPlayerLine("tju_talk6", "tju1", "tju2", "你知道天津大学吗？", () =>
            {
                // Each of these player-line conditions rerolls luck, so exactly the lord reply
                // whose index matches is shown.
                luck = helper.random.Int(0, 2);
                return true;
            }, null, 100, null, null);
            obj.AddDialogLine("tju_talk7", "tju2", "tju3", "天津大学？天津哪所大学？", () => luck == 0, null, 100, null);
            obj.AddDialogLine("tju_talk8", "tju2", "tju3", "天津大学？是专科吗？", () => luck == 1, null, 100, null);
            obj.AddDialogLine("tju_talk9", "tju2", "tju3", "不知道", () => luck == 2, null, 100, null);


            obj.AddPlayerLine("tju_talk10", "tju3", "tju4", "那我给你讲讲吧？", () =>
            {
                luck = helper.random.Int(0, 2);
                return true;
            }, null, 100, null, null);
            obj.AddDialogLine("tju_talk11", "tju4", "tju5", "洗耳恭听", () => luck == 0, null, 100, null);
            obj.AddDialogLine("tju_talk12", "tju4", "tju5", "请讲", () => luck == 1, null, 100, null);
            obj.AddDialogLine("tju_talk13", "tju4", "tju5", "好吧", () => luck == 2, null, 100, null);


            obj.AddPlayerLine("tju_talk14", "tju5", "tju6", "天津大学（Tianjin University），简称天大，其前身为北洋大学，始建于1895年10月2日，是中国第一所现代大学，开中国近代高等教育之先河。", () => true, null, 100, null, null);
            obj.AddDialogLine("tju_talk15", "tju6", "tju7", "听起来还行", () => true, null, 100, null);

            obj.AddPlayerLine("tju_talk16", "tju7", "tju8", "天津大学1959年被中共中央指定为国家首批重点大学。改革开放后，天津大学是“211工程”、“985工程”首批重点建设的大学，入选国家“世界一流大学建设”A类高校。", () => true, null, 100, null, null);
            obj.AddDialogLine("tju_talk17", "tju8", "tju9", "听起来还可以", () => true, null, 100, null);

            obj.AddPlayerLine("tju_talk18", "tju9", "tju10", "在第四轮全国学科评估中，天津大学共有25个一级学科参评，进入A类学科数达到14个。其中，化学工程与技术学科进入A+档、4个学科进入A档（2%-5%）、9个学科进入A-档（5%-10%）。11个学科领域进入ESI前百分之一，其中3个进入ESI前千分之一。", () => true, null, 100, null, null);
            obj.AddDialogLine("tju_talk19", "tju10", "tju11", "听起来不错", () => true, null, 100, null);

            obj.AddPlayerLine("tju_talk23", "tju11", "tju12", "学校有教职工5066人，其中院士14人，“973”首席科学家17人，国家“杰出青年科学基金”获得者54人，国家“优秀青年科学基金”获得者59人，中组部“万人计划”入选者51人，教授894人。", () => true, null, 100, null, null);
            obj.AddDialogLine("tju_talk24", "tju12", "tju13", "听起来可还行", () => true, null, 100, null);

            obj.AddPlayerLine("tju_talk25", "tju13", "tju14", "学校坚持“强工、厚理、振文、兴医”的发展理念，形成了工科优势明显、理工结合，经、管、文、法、医、教育、艺术、哲学等多学科协调发展的综合学科布局。现有72个本科专业，39个一级学科硕士点，29个一级学科博士点，25个博士后科研流动站。", () => true, null, 100, null, null);
            obj.AddDialogLine("tju_talk26", "tju14", "tju15", "还行吧", () => true, null, 100, null);

            obj.AddPlayerLine("tju_talk27", "tju15", "tju16", "“兴学强国”是我们的使命，是与生俱来的文化基因，是中国大学的精神元始。", () => true, null, 100, null, null);
            obj.AddDialogLine("tju_talk28", "tju16", "tju17", "还有呢？", () => true, null, 100, null);

            obj.AddPlayerLine("tju_talk29", "tju17", "tju18", "“实事求是”是我们的校训，从实际出发探索真理、把握规律，是百年办学的基本遵循。", () => true, null, 100, null, null);
            obj.AddDialogLine("tju_talk30", "tju18", "tju19", "除此之外呢？", () => true, null, 100, null);

            obj.AddPlayerLine("tju_talk31", "tju19", "tju20", "严谨治学”是我们的校风，是在办学实践中形成的优良品格，是天大人的治学标准。", () => true, null, 100, null, null);
            obj.AddDialogLine("tju_talk32", "tju20", "tju21", "继续", () => true, null, 100, null);

            obj.AddPlayerLine("tju_talk33", "tju21", "tju22", "“爱国奉献”是我们的传统，始终以国家和民族利益为重，是天大人的人生选择。", () => true, null, 100, null, null);
            obj.AddDialogLine("tju_talk34", "tju22", "tju23", "继续讲吧", () => true, null, 100, null);

            obj.AddPlayerLine("tju_talk35", "tju23", "tju24", "“矢志创新”是我们的追求，勇立潮头，锐意进取，敢为人先，创新超越，是对至真至善孜孜以求的精神境界。", () => true, null, 100, null, null);
            obj.AddDialogLine("tju_talk36", "tju24", "tju25", "听起来很可以", () => true, null, 100, null);

            obj.AddPlayerLine("tju_talk25", "tju25", "tju26", "坚持兴学强国的使命、实事求是的校训、严谨治学的校风、爱国奉献的传统和矢志创新的追求，是天大品格的核心表达，是激励全体天大人建设中国特色世界一流大学的强大精神动力。", () => true, null, 100, null, null);
            obj.AddDialogLine("tju_talk26", "tju26", "tju27", "讲完了吗？", () => true, null, 100, null);
            // The visit is recorded only when this last player line is chosen, so leaving earlier
            // does not start the one-day wait.
            obj.AddPlayerLine("tju_talk20", "tju27", "tju28", "如果你可以报考天津大学，你会去吗？", () => true, () =>
           {
               // This roll decides the final reply. Only a result of 0 leads to the positive
               // answer and the special reward.
               luck = helper.random.Int(0,99);
               setVisited(Hero.OneToOneConversationHero);
               
               // talk is incremented here, before either reply's consequence calls checkdata, so
               // checkdata never sees the pre-increment value.
               talk++;
           }, 100, null, null);



            // Both replies return to lord_pretalk. Setting specialReward before checkdata lets
            // that same call grant and clear it.
            obj.AddDialogLine("tju_talk21", "tju28", "lord_pretalk", "会的", () => luck == 0, () =>
            {
                specialReward = 1;
                
                checkdata();
            }, 100, null);
            // Any luck above 0 takes this branch, which still runs checkdata for the talk-based
            // rewards.
            obj.AddDialogLine("tju_talk22", "tju28", "lord_pretalk", "不会", () => luck > 0, () =>
            {
               
                checkdata();
            }, 100, null);





        }
        /// <summary>
        /// An existing entry has its time overwritten in place, and an unknown hero is appended to
        /// both lists, keeping them the same length. A null hero is ignored.
        /// </summary>
        public void setVisited(Hero hero)
        {
            if (hero != null)
            {
                for (int i = 0; i < heroes.Count; i++)
                {
                    if (heroes[i] == hero)
                    {
                        times[i] = CampaignTime.Now;
                        return;
                    }
                }
                heroes.Add(hero);
                times.Add(CampaignTime.Now);
            }
        }
        /// <summary>
        /// The function returns true when the hero has no entry or when their last finish is older
        /// than time days. For example, a finish on day 10 checked on day 11.5 compares 10 &lt;
        /// 10.5, which is true.
        /// </summary>
        public bool isDaysOver(Hero hero, float time)
        {
            for (int i = 0; i < heroes.Count; i++)
            {
                if (heroes[i] == hero)
                {
                    return times[i] < CampaignTime.DaysFromNow(-time);
                }
            }
            return true;
        }

        

        /// <summary>
        /// times is synced before heroes and then talk. A NullReferenceException at any step is
        /// swallowed and leaves the later fields unsynced.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
            try
            {
                dataStore.SyncData("times", ref times);
                dataStore.SyncData("heroes", ref heroes);
                dataStore.SyncData("talk", ref talk);
            }
            catch (System.NullReferenceException)
            { }
        }




    }
}
