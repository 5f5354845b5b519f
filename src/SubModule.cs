/*
 * Hooks the mod into the game's lifecycle. On campaign start it registers the newFunction
 * behavior, and each mission gets a fresh dvMissionLogic. New or loaded games read the rifle
 * settings and set load, and game end clears it. While load is set, each application tick runs
 * newFunction.addgun at most once per in-game day, and only when helper.usingreplace allows it.
 * Numpad5 opens a code prompt whose matching input adds troops to the player's party.
 */
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;

namespace gunmod
{

    internal class SubModule : MBSubModuleBase
    {


        private int timer = 0;
        /// <summary>
        /// This is true from game creation or load until game end, and it gates the daily grant in
        /// OnApplicationTick.
        /// </summary>
        private bool load = false;
        private void AddBehaviors(CampaignGameStarter gameInitializer)
        {
            gameInitializer.AddBehavior(new newFunction());
        }
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            base.OnGameStart(game, gameStarterObject);
            // The static time field would otherwise carry over the next-grant time from an earlier
            // game. Resetting it to Never lets the first tick of this game grant right away.
            time = CampaignTime.Never;
            if (gameStarterObject is CampaignGameStarter starter)
            {
                AddBehaviors(starter);
            }
        }
        private void AddMissionBehaviors(Mission mission)
        {
            dvMission = new dvMissionLogic();
            mission.AddMissionBehavior(dvMission);
        }
        public override void OnMissionBehaviorInitialize(Mission mission)
        {
            // Any exception from the base call or from adding the behavior is discarded. If the
            // base call throws, the mission proceeds without dvMissionLogic.
            try
            {
                base.OnMissionBehaviorInitialize(mission);
                AddMissionBehaviors(mission);
            }
            catch (Exception)
            {

            }
        }



        public override void OnGameEnd(Game game)
        {
            base.OnGameEnd(game);
            load = false;
        }
        public override void OnNewGameCreated(Game game, object initializerObject)
        {
            // Settings are read before the base handler runs, on both new and loaded games, just
            // before load is set.
            riflegun.readSettings();
            base.OnNewGameCreated(game, initializerObject);
            load = true;
        }
        public override void OnGameLoaded(Game game, object initializerObject)
        {
            riflegun.readSettings();
            base.OnGameLoaded(game, initializerObject);
            load = true;
        }
        private void ixmelix_test() {
            InformationManager.ShowTextInquiry(new TextInquiryData("开发者测试", "输入代码", true, true, "确定", "取消", code =>
            {
                // Only the exact code passes.
                if (code == "010502")
                {
                    ixmelix_test_result();
                }
            }, null), true);
        }
        private void ixmelix_test_result()
        {
            var p = MobileParty.MainParty;
            
            // The null checks make the grant do nothing when there is no main party. Otherwise ten
            // of each of the five listed troop types are added.
            if (p != null && p.MemberRoster != null)
            {


                p.MemberRoster.AddToCounts(CharacterObject.Find("dv_t6_s"), 10);
                p.MemberRoster.AddToCounts(CharacterObject.Find("dv_t7_s"), 10);
                p.MemberRoster.AddToCounts(CharacterObject.Find("dv_t5_s"), 10);
                p.MemberRoster.AddToCounts(CharacterObject.Find("dv_t3_s"), 10);
                p.MemberRoster.AddToCounts(CharacterObject.Find("dv_t6_dv"), 10);

            }
        }



        /// <summary>
        /// Static, so it is reset to Never when a game starts, new or loaded. Never means no grant
        /// has run yet in this game.
        /// </summary>
        public static CampaignTime time = CampaignTime.Never;
        protected override void OnApplicationTick(float dt)
        {
            base.OnApplicationTick(dt);
            // This key check runs on every tick whether or not a game is loaded.
            if (Input.IsKeyPressed(InputKey.Numpad5))
            {
                ixmelix_test();
            }
            if (load)
            {
                // For example, the first tick after a load sees Never and grants, setting time to
                // one day ahead. Later ticks skip the grant until the campaign clock passes that
                // point. If helper.usingreplace is false, time is not advanced and the check
                // repeats each tick.
                if (time == CampaignTime.Never || time < CampaignTime.Now)
                {
                    if (helper.usingreplace)
                    {
                        
                        time = CampaignTime.DaysFromNow(1f);

                        newFunction.addgun();
                    }
                }
            }
        }
        /// <summary>
        /// The initializer's instance is replaced in AddMissionBehaviors each time a mission
        /// initializes its behaviors.
        /// </summary>
        private dvMissionLogic dvMission = new dvMissionLogic();
    }
}
