/*
 * Coordinates volley fire for bow-using troops under the player, one instance per formation class.
 * Each instance holds back agents that are ready to shoot until enough of the group is almost
 * ready, then releases them together; the shooting checks and orders come from gunhelper.
 * ToggleVolley adds or removes an instance in the static shootTogethers list, and onAndoff flips
 * an instance's permission to shoot. The static OnTick, to be called every mission tick, drives
 * each instance and drops any whose mission is no longer Mission.Current.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace gunmod
{
    class shootTogether
    {
        
        /// <summary>
        /// agents and allow are parallel lists, where allow[i] is the release flag for agents[i];
        /// updateagents rebuilds both together so they stay the same length.
        /// </summary>
        List<Agent> agents = new List<Agent>();
        List<bool> allow = new List<bool>();
        /// <summary>
        /// Threshold passed to gunhelper.isAlmostReadyToShoot when deciding whether to release a
        /// volley.
        /// </summary>
        public static float rate = 0.95f;

        /// <summary>
        /// Length, in the units of dt, of the free-fire window that onAndoff opens.
        /// </summary>
        public static float fireTime = 2;
        private float timer;

        public static List<shootTogether> shootTogethers = new List<shootTogether>();
        FormationClass formationClass;
        bool allowShoot = true;
        Mission mission;
        /// <summary>
        /// While true, onTick skips per-agent control, so the FireAtWill issued by onAndoff is not
        /// overridden.
        /// </summary>
        bool shortTimeAllow = false;
        int ticker = 0;
        /// <summary>
        /// Acts on every instance with this formation class, whatever its mission.
        /// </summary>
        public static void onAndoff(FormationClass formation)
        {
            foreach(var a in shootTogethers)
            {
                if(a.formationClass == formation)
                {
                    a.allowShoot = !a.allowShoot;
                    if (a.allowShoot)
                    {
                        if (Agent.Main != null && Agent.Main.IsActive())
                        {
                            gunhelper.sayFireAtWill(Agent.Main);
                        }
                        helper.playtext(gunhelper.chineseString(formation) + "开火");
                        gunhelper.FireAtWill(a.agents);
                        
                        // Opens the free-fire window from zero, so agents shoot freely for
                        // fireTime before volley control resumes.
                        a.shortTimeAllow = true;
                        a.timer = 0;
                    }
                    else
                    {
                        if (Agent.Main != null && Agent.Main.IsActive())
                        {
                            gunhelper.sayHoldfire(Agent.Main);
                        }

                        helper.playtext(gunhelper.chineseString(formation) + "不允许开火");
                        gunhelper.HoldFire(a.agents);
                    }
                }
            }
        }
        public static void OnTick(float dt)
        {
            // Removals are collected and applied after the loop, because removing from a list
            // inside its own foreach throws InvalidOperationException.
            List<shootTogether> remove = new List<shootTogether>();
            foreach(shootTogether a in shootTogethers)
            {
                
                if (Mission.Current != null && a.mission == Mission.Current)
                {
                    a.onTick(dt);
                }
                else
                {
                    remove.Add(a);
                    continue;
                }
            }
            foreach(var a in remove)
            {
                shootTogethers.Remove(a);
            }
        }
        /// <summary>
        /// The agent set is captured once per call, so agents that join later are not managed
        /// unless this runs again. The main agent is left out, and only agents using a bow and
        /// under the player are kept.
        /// </summary>
        public void updateagents()
        {
            GameLogWriter.Write("updateagents_start");
            agents = new List<Agent>();
            foreach (Agent a in mission.AllAgents)
            {
                if (a != null && !a.IsMainAgent && a.Formation != null)
                {
                    if (a.Formation.Index == (int)formationClass)
                    {
                        if (gunhelper.isUsingBow(a))
                        {
                            if (gunhelper.IsAgentUnderPlayer(a))
                            {
                                agents.Add(a);
                            }
                        }
                    }
                }
            }

            // Every agent starts unreleased.
            allow = new List<bool>();
            for (int i = 0; i < agents.Count; i++)
            {
                allow.Add(false);
            }
            GameLogWriter.Write("updateagents_end");
        }
        #region create
        public shootTogether(Mission mission, FormationClass formation)
        {
            formationClass = formation;
            this.mission = mission;
            updateagents();
            allowShoot = true;

        }
        public static void ToggleVolley(Mission mission, FormationClass formation)
        {
            shootTogether exist = null;
            // If several instances match, the last one wins, and the mission is not compared.
            foreach (shootTogether a in shootTogethers)
            {
                if (a.formationClass == formation)
                {
                    exist = a;
                }
            }
            if(exist != null)
            {
                // The agents are set to fire at will before the instance is dropped, so none stays
                // stuck on hold fire.
                gunhelper.FireAtWill(exist.agents);
                shootTogethers.Remove(exist);
                helper.playtext(gunhelper.chineseString(formation) + "关闭齐射");
                return;
            }
            shootTogethers.Add(new shootTogether(mission, formation));
            helper.playtext(gunhelper.chineseString(formation) + "开启齐射");
        }

        #endregion

        #region update
        public void onTick(float dt)
        {
            

            if(shortTimeAllow)
            {
                timer += dt;
                // With fireTime 2 and dt 0.016, the window closes on about the 126th tick, since
                // 126 × 0.016 = 2.016, which is more than 2.
                if(timer > fireTime)
                {
                    shortTimeAllow = false;
                    timer = 0;
                }
            }

            ticker++;
            for (int i = 0; i < agents.Count; i++)
            {
                if(!shortTimeAllow)
                {
                    // Unreleased agents are held only once ready to shoot; until then they stay on
                    // fire at will.
                    if (!allow[i])
                    {
                        if (gunhelper.isReadyToShoot(agents[i]))
                        {
                            gunhelper.HoldFire(agents[i]);
                        }
                        else
                        {
                            gunhelper.FireAtWill(agents[i]);
                        }
                    }
                    else
                    {
                        if (allowShoot)
                        {
                            gunhelper.FireAtWill(agents[i]);
                        }
                        // A released agent stays released only while gunhelper.notShootYet holds;
                        // after that it returns to held.
                        if (!gunhelper.notShootYet(agents[i]))
                        {
                            allow[i] = false;
                        }
                    }
                }                
            }
            // The group check runs once every 100 ticks: ticker counts from 1 to 100, then resets.
            // It counts frames, not time.
            if(ticker > 99)
            {
                ticker = 0;
                if (gunhelper.isAlmostReadyToShoot(agents, rate))
                {
                    setFire();
                }
            }

        }
        void setFire()
        {
            // Releasing every agent at the same moment is what makes the volley.
            for (int i = 0; i < allow.Count; i++)
            {
                allow[i] = true;
            }
        }
        #endregion
    }
}
