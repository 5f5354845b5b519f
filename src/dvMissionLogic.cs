/*
 * Gives gun behaviour to crossbow-type weapons across a battle by keeping one riflegun entry per
 * registered agent weapon and driving every entry from the mission tick. Entries are added when an
 * agent is built with a matching item in slots 0 to 4, or on that agent's first matching shot in
 * setfire. They are disposed when their agent is removed. After loading finishes, each tick starts
 * and updates every gun, reads the hotkeys, and optionally runs slow motion and a slow health
 * trickle. Slower work is spread over a 100-tick cycle, and missile callbacks play layered shot
 * sounds by camera distance and deal shield-bypass damage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;

namespace gunmod
{
    class dvMissionLogic : MissionLogic
    {
        /// <summary>
        /// Gates both slowmotion() and playerHp() in OnMissionTick. While it is false neither runs,
        /// so the scene keeps whatever slow-motion state it last had and lowHp keeps its last
        /// value.
        /// </summary>
        public static bool usingSlowmotion = false;

        /// <summary>
        /// Multiplies the shooter's gun ThrustDamage in breakshield, with a floor of 5: thrust 40
        /// at 0.5 removes 20 health, and thrust 8 gives 4, which is raised to 5.
        /// </summary>
        public static float rate = 0.5f;

        /// <summary>
        /// Holds one entry per registered agent weapon, in registration order. That order decides
        /// which entry getfirstgun and getgun return.
        /// </summary>
        List<riflegun> Rifleguns = new List<riflegun>();

        /// <summary>
        /// Stays at default(FormationClass) until a number key is pressed. The hold and fire orders
        /// and the shootTogether calls all read it.
        /// </summary>
        FormationClass chosen;

        /// <summary>
        /// Written by playerHp and read by slowmotion, where it overrides forceSlowmo with the
        /// stronger 0.1 factor.
        /// </summary>
        bool lowHp = false;

        public static bool usingthis = false;

        /// <summary>
        /// Toggled with V and cleared in OnBattleEnded. It gives a 0.33 slow-motion factor and
        /// extra health ticks, but only while usingSlowmotion is true.
        /// </summary>
        bool forceSlowmo = false;

        int hpTicker = 0;

        int ticker = 0;

        /// <summary>
        /// Fraction of HealthLimit below which lowHp is set. At 0.5, an agent with a limit of 100
        /// counts as low under 50 health.
        /// </summary>
        public static float slowmotionHp = 0.5f;

        /// <summary>
        /// Missiles already recorded by addbullet, so that a missile still in flight is not
        /// recorded a second time.
        /// </summary>
        List<Mission.Missile> bullets = new List<Mission.Missile>();

        float gunTickTime = 0;

        /// <summary>
        /// Set from the first recorded missile's MissionObjectToIgnore and not changed afterwards.
        /// </summary>
        MissionObject ignoredObject = null;

        /// <summary>
        /// Matches are gathered first and disposed afterwards, because removing from Rifleguns
        /// inside its own foreach would throw. Every entry for the agent is disposed, not just the
        /// first one.
        /// </summary>
        public void Remove(Agent agent)
        {
            List<riflegun> toremove = new List<riflegun>();
            foreach (riflegun r in Rifleguns)
            {
                if (r.shooter == agent)
                {
                    toremove.Add(r);
                }
            }
            foreach (riflegun r in toremove)
            {
                r.dispose();
                Rifleguns.Remove(r);
            }
        }

        /// <summary>
        /// The keys form one else-if chain, so at most one key is handled per call. If two keys are
        /// pressed in the same frame, the one earlier in the chain wins.
        /// </summary>
        public void classpad()
        {
            if (Input.IsPressed(InputKey.D1))
            {
                chosen = FormationClass.Infantry;
                helper.playtext(gunhelper.chineseString(chosen));
            }
            else if (Input.IsPressed(InputKey.D2))
            {
                chosen = FormationClass.Ranged;
                helper.playtext(gunhelper.chineseString(chosen));
            }
            else if (Input.IsPressed(InputKey.D3))
            {
                chosen = FormationClass.Cavalry;
                helper.playtext(gunhelper.chineseString(chosen));
            }
            else if (Input.IsPressed(InputKey.D4))
            {
                chosen = FormationClass.HorseArcher;
                helper.playtext(gunhelper.chineseString(chosen));
            }
            else if (Input.IsPressed(InputKey.D5))
            {
                chosen = FormationClass.Skirmisher;
                helper.playtext(gunhelper.chineseString(chosen));
            }
            else if (Input.IsPressed(InputKey.D6))
            {
                chosen = FormationClass.HeavyInfantry;
                helper.playtext(gunhelper.chineseString(chosen));
            }
            else if (Input.IsPressed(InputKey.D7))
            {
                chosen = FormationClass.LightCavalry;
                helper.playtext(gunhelper.chineseString(chosen));
            }
            else if (Input.IsPressed(InputKey.D8))
            {
                chosen = FormationClass.HeavyCavalry;
                helper.playtext(gunhelper.chineseString(chosen));
            }
            else if (Input.IsPressed(InputKey.D9))
            {
                // Formation.Index is compared with (int)chosen in the hold and fire orders, so
                // this value selects whichever formation has that index.
                chosen = FormationClass.NumberOfRegularFormations;
                helper.playtext(gunhelper.chineseString(chosen));
            }
            else if (Input.IsPressed(InputKey.V))
            {
                forceSlowmo = !forceSlowmo;
            }
            else if (Input.IsPressed(InputKey.D0))
            {
                // Unset is the "all groups" value: the hold and fire orders match every formation
                // under the player when chosen is Unset.
                chosen = FormationClass.Unset;
                helper.playtext(gunhelper.chineseString(chosen));
            }
            else if (Input.IsPressed(InputKey.U))
            {
                // These calls pass the current selection as it stands, so selecting a group with a
                // number key has to come before U or H.
                shootTogether.onAndoff(chosen);
            }
            else if (Input.IsPressed(InputKey.H))
            {
                shootTogether.ToggleVolley(this.Mission, chosen);
            }
            else if (Input.IsPressed(InputKey.Numpad6))
            {
                riflegun.readSettings();
                // Numpad6 rereads the settings at any time. OnMissionTick's first-time read only
                // happens while hasIniReloaded is false.
                helper.playtext("加载配置文件");
            }
        }

        /// <summary>
        /// hpTicker cycles through 0..50, so hpTicker == 1 comes round once every 51 calls. The
        /// conditions on hpTicker % 4 and hpTicker % 5 fire more often, so low health and forced
        /// slow motion add small health ticks more frequently than the baseline.
        /// </summary>
        public void playerHp()
        {
            Agent player = Agent.Main;
            hpTicker += 1;
            if (hpTicker > 50)
            {
                hpTicker = 0;
            }
            if (helper.notNull(player) && player.IsActive())
            {
                // Baseline trickle of 0.0001 per 51 calls. Below slowmotionHp, hpTicker % 4
                // matches 13 of the values 0 to 50. With forceSlowmo also on, hpTicker % 5 matches
                // 11. So a low, forced player gets 1 + 13 + 11 = 25 increments per cycle.
                if (player.Health < player.HealthLimit && hpTicker == 1)
                {
                    player.Health += 0.0001f;
                }
                // With slowmotionHp at 0.5, lowHp is set once health drops below half of
                // HealthLimit, and cleared once the player is gone or inactive. slowmotion() runs
                // first in a tick, so it reads the flag on the next tick.
                if (player.Health < player.HealthLimit * slowmotionHp)
                {
                    if (hpTicker % 4 == 0)
                    {
                        player.Health += 0.0001f;
                    }
                    lowHp = true;
                }
                else
                {
                    lowHp = false;
                }
                // Applies whenever health is below the limit, not only when it is low, so forced
                // slow motion alone gives 12 increments per 51 calls.
                if (forceSlowmo && player.Health < player.HealthLimit && hpTicker % 5 == 0)
                {
                    player.Health += 0.0001f;
                }
                // The mount only gets the baseline rate, with no low-health or forced boost.
                if (helper.notNull(player.MountAgent) && player.MountAgent.Health < player.MountAgent.HealthLimit && hpTicker == 1)
                {
                    player.MountAgent.Health += 0.0001f;
                }
            }
            else
            {
                lowHp = false;
            }
        }

        /// <summary>
        /// lowHp takes precedence over forceSlowmo. When neither is set, only SlowMotionMode is
        /// switched off and SlowMotionFactor keeps its last value.
        /// </summary>
        public void slowmotion()
        {
            if (helper.notNull(this.Mission))
            {
                if (lowHp)
                {
                    this.Mission.Scene.SlowMotionMode = true;
                    this.Mission.Scene.SlowMotionFactor = 0.1f;
                }
                else
                {
                    if (forceSlowmo)
                    {
                        this.Mission.Scene.SlowMotionMode = true;
                        this.Mission.Scene.SlowMotionFactor = 0.33f;
                    }
                    else
                    {
                        this.Mission.Scene.SlowMotionMode = false;
                    }
                }
            }
        }

        public void checkguns()
        {
            foreach (riflegun r in Rifleguns)
            {
                r.checkgun();
            }
        }

        /// <summary>
        /// For each of the player's slots 0 to 4 holding a weapon with non-empty ammo, it sets
        /// reload phase 2. It is called on ticks 0, 33, 66 and 99 of the cycle, and other agents
        /// are never touched.
        /// </summary>
        public void playerfix()
        {
            Agent agent = Agent.Main;
            if (agent != null && agent.IsActive() && agent.Equipment != null)
            {
                for (int i = 0; i <= 4; i += 1)
                {
                    if (!agent.Equipment[i].IsEmpty)
                    {
                        if (!agent.Equipment[i].AmmoWeapon.IsEmpty)
                        {
                            agent.SetWeaponReloadPhaseAsClient((EquipmentIndex)i, 2);
                        }
                    }
                }
            }
        }

        public override void OnBattleEnded()
        {
            base.OnBattleEnded();
            // lowHp is not reset here, and the scene's slow-motion state is left as it is until
            // slowmotion runs again.
            forceSlowmo = false;
        }

        /// <summary>
        /// dt here is the time gathered in gunTickTime since the previous gun tick, not one frame's
        /// time.
        /// </summary>
        public void onguntick(float dt)
        {
            foreach (riflegun r in Rifleguns)
            {
                r.ontick(dt);
            }
        }

        public override void OnMissionTick(float dt)
        {
            GameLogWriter.Write("missiontick start");
            base.OnMissionTick(dt);
            // Nothing, including hotkeys and gun updates, runs before loading finishes. Until then
            // only the start log line is written each tick.
            if (this.Mission.IsLoadingFinished)
            {
                foreach (riflegun r in Rifleguns)
                {
                    // start is called on every gun on every tick. New entries from OnAgentBuild
                    // are first started here.
                    r.start();
                }
                // gunTickTime collects frame time between gun ticks, so onguntick receives the
                // total elapsed time since its last call rather than one frame's dt.
                gunTickTime = gunTickTime + dt;
                classpad();
                tickon(dt);
                if (usingSlowmotion)
                {
                    slowmotion();
                    playerHp();
                }
                // The flag is static, so once set the settings are not reread by this path until
                // something else clears it.
                if (!riflegun.hasIniReloaded)
                {
                    riflegun.readSettings();
                    riflegun.hasIniReloaded = true;
                }
                // shootTogether gets the raw frame dt every tick, after the hotkeys have been
                // processed.
                shootTogether.OnTick(dt);
                // ticker runs 0..99. Ticks 0, 33, 66 and 99 go to playerfix and checkguns. Other
                // multiples of 3 go to the gun tick. Because 33, 66 and 99 are also multiples of
                // 3, those ticks skip onguntick and gunTickTime keeps growing until the next one,
                // for example from tick 30 to tick 36.
                ticker = ticker + 1;
                if (ticker > 99)
                {
                    ticker = 0;
                }
                if (ticker % 33 == 0)
                {
                    playerfix();
                    checkguns();
                }
                else if (ticker % 3 == 0)
                {
                    onguntick(gunTickTime);
                    gunTickTime = 0;
                }
                GameLogWriter.Write("missiontick end");
            }
        }

        /// <summary>
        /// Each matching item in slots 0 to 4 gets its own entry, so an agent carrying two matching
        /// items gets two. An item matches when it is non-empty, its gun type is not NULL, and
        /// isCrossbow accepts it.
        /// </summary>
        public override void OnAgentBuild(Agent agent, TaleWorlds.Core.Banner banner)
        {
            GameLogWriter.Write("OnAgentBuild start");
            base.OnAgentBuild(agent, banner);
            if (agent.Equipment != null)
            {
                for (int i = 0; i <= 4; i += 1)
                {
                    if (!agent.Equipment[i].IsEmpty && gunhelper.getGunType(agent.Equipment[i]) != GunType.NULL && gunhelper.isCrossbow(agent.Equipment[i]))
                    {
                        riflegun rifle = new riflegun(agent,agent.Equipment[i]);
                        Rifleguns.Add(rifle);
                    }
                }
            }
            GameLogWriter.Write("OnAgentBuild end");
        }

        /// <summary>
        /// Gets the raw frame dt every tick, unlike onguntick, which gets the accumulated time.
        /// </summary>
        public void tickon(float dt)
        {
            foreach (riflegun r in Rifleguns)
            {
                r.update(dt);
            }
        }

        /// <summary>
        /// An existing entry that matches this agent and gun type is reused. Otherwise a new one is
        /// created and started on first shot, which covers agents missed in OnAgentBuild.
        /// </summary>
        public void setfire(Agent shooter,MissionWeapon weapon)
        {
            foreach (riflegun r in Rifleguns)
            {
                // Matching uses the agent and the gun type of the fired weapon. Two weapons of the
                // same type on one agent therefore share the first matching entry.
                if (r.isgun(shooter, gunhelper.getGunType(weapon)))
                {
                    r.openfire();
                    return;
                }
            }
            riflegun rifle = new riflegun(shooter, weapon);
            Rifleguns.Add(rifle);
            // Started at once because OnMissionTick's start loop only reaches the new entry on the
            // next tick, after openfire would already have run.
            rifle.start();
            rifle.openfire();
        }

        /// <summary>
        /// Used while the player agent is active. Three base sounds always play, and each threshold
        /// of 8, 7, 6, 5.5, 5, 4.5 and 4 from the camera adds a layer. A shot 5.2 away passes the
        /// first four, giving 7 sounds. Distance is measured from position, but every sound is
        /// placed at the shooter.
        /// </summary>
        private void shootsound(Agent shooterAgent, Vec3 position)
        {
            int bangsound = MiscSoundContainer.SoundCodeMovementFoleyDoorOpen;
            int clashsound = CombatSoundContainer.SoundCodeMissionCombatBluntHigh;
            int bangsound2 = MiscSoundContainer.SoundCodeAmbientNodeSiegeBoulderHit;
            int attacksound = MiscSoundContainer.SoundCodeSiegeSiegetowerDoorland;
            int attackshield = CombatSoundContainer.SoundCodeMissionCombatWoodShieldBash;
            int closesound = MiscSoundContainer.SoundCodeMovementFoleyDoorClose;
            int bangsound3 = CombatSoundContainer.SoundCodeMissionCombatBoulderHigh;
            int headsound = CombatSoundContainer.SoundCodeMissionCombatThrowingStoneHigh;
            int hitsound = CombatSoundContainer.SoundCodeMissionCombatCutHigh;
            int woodsound = ItemPhysicsSoundContainer.SoundCodePhysicsBoulderWood;

            // Agent.Main.Index is read without a null check, which relies on the caller having
            // checked that Agent.Main is active.
            Mission.MakeSoundOnlyOnRelatedPeer(bangsound,shooterAgent.Position,Agent.Main.Index);
            Mission.MakeSoundOnlyOnRelatedPeer(attacksound, shooterAgent.Position, Agent.Main.Index);
            Mission.MakeSoundOnlyOnRelatedPeer(bangsound2, shooterAgent.Position, Agent.Main.Index);

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 8)
            {
                Mission.MakeSoundOnlyOnRelatedPeer(attackshield, shooterAgent.Position, Agent.Main.Index);
            }

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 7)
            {
                Mission.MakeSoundOnlyOnRelatedPeer(clashsound, shooterAgent.Position, Agent.Main.Index);
            }

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 6)
            {
                Mission.MakeSoundOnlyOnRelatedPeer(closesound, shooterAgent.Position, Agent.Main.Index);
            }

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 5.5f)
            {
                Mission.MakeSoundOnlyOnRelatedPeer(bangsound3, shooterAgent.Position, Agent.Main.Index);
            }

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 5)
            {
                Mission.MakeSoundOnlyOnRelatedPeer(headsound, shooterAgent.Position, Agent.Main.Index);
            }

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 4.5f)
            {
                Mission.MakeSoundOnlyOnRelatedPeer(hitsound, shooterAgent.Position, Agent.Main.Index);
            }
            if (position.Distance(this.Mission.GetCameraFrame().origin) < 4)
            {
                Mission.MakeSoundOnlyOnRelatedPeer(woodsound, shooterAgent.Position, Agent.Main.Index);
            }
        }

        /// <summary>
        /// Used when there is no active player agent. It has the same distance layering as
        /// shootsound but plays through Mission.MakeSound, passing the shooter index except for two
        /// base sounds that pass 0.
        /// </summary>
        private void shootsound2(Agent shooterAgent, Vec3 position)
        {
            int bangsound = MiscSoundContainer.SoundCodeMovementFoleyDoorOpen;
            int clashsound = CombatSoundContainer.SoundCodeMissionCombatBluntHigh;
            int bangsound2 = MiscSoundContainer.SoundCodeAmbientNodeSiegeBoulderHit;
            int attacksound = MiscSoundContainer.SoundCodeSiegeSiegetowerDoorland;
            int attackshield = CombatSoundContainer.SoundCodeMissionCombatWoodShieldBash;
            int closesound = MiscSoundContainer.SoundCodeMovementFoleyDoorClose;
            int bangsound3 = CombatSoundContainer.SoundCodeMissionCombatBoulderHigh;
            int headsound = CombatSoundContainer.SoundCodeMissionCombatThrowingStoneHigh;
            int hitsound = CombatSoundContainer.SoundCodeMissionCombatCutHigh;
            int woodsound = ItemPhysicsSoundContainer.SoundCodePhysicsBoulderWood;

            Mission.MakeSound(bangsound, shooterAgent.Position, false, true, shooterAgent.Index, shooterAgent.Index);
            Mission.MakeSound(attacksound, shooterAgent.Position, false, true, 0, 0);
            Mission.MakeSound(bangsound2, shooterAgent.Position, false, true, 0, 0);

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 8)
            {
                Mission.MakeSound(attackshield, shooterAgent.Position, false, true, shooterAgent.Index, shooterAgent.Index);
            }

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 7)
            {
                Mission.MakeSound(clashsound, shooterAgent.Position, false, true, shooterAgent.Index, shooterAgent.Index);
            }

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 6)
            {
                Mission.MakeSound(closesound, shooterAgent.Position, false, true, shooterAgent.Index, shooterAgent.Index);
            }

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 5.5f)
            {
                Mission.MakeSound(bangsound3, shooterAgent.Position, false, true, shooterAgent.Index, shooterAgent.Index);
            }

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 5)
            {
                Mission.MakeSound(headsound, shooterAgent.Position, false, true, shooterAgent.Index, shooterAgent.Index);
            }

            if (position.Distance(this.Mission.GetCameraFrame().origin) < 4.5f)
            {
                Mission.MakeSound(hitsound, shooterAgent.Position, false, true, shooterAgent.Index, shooterAgent.Index);
            }
            if (position.Distance(this.Mission.GetCameraFrame().origin) < 4)
            {
                Mission.MakeSound(woodsound, shooterAgent.Position, false, true, shooterAgent.Index, shooterAgent.Index);
            }
        }

        /// <summary>
        /// flatDamage stays true unless a shield-based hit is applied, in which case only that hit
        /// counts. Otherwise the target loses a flat 5, including same-team targets and targets
        /// without a shield. Either path kills the target with the Musket kill info rather than
        /// letting health go to zero or below through subtraction.
        /// </summary>
        public void breakshield(Agent shooter,Agent agent)
        {
            bool flatDamage = true;
            if (agent != null && agent.Equipment != null && shooter != null && shooter.Team != agent.Team)
            {
                for (int i = 0; i <= 4; i += 1)
                {
                    if (agent.Equipment[i].IsShield())
                    {
                        // The damage comes from the shooter's first registered gun, not from the
                        // weapon that fired this missile.
                        riflegun r = getfirstgun(shooter);
                        if (r != null)
                        {
                            int damage = 0;
                            if (!r.getRifle().IsEmpty)
                            {
                                if (r.getRifle().CurrentUsageItem != null)
                                {
                                    damage = (int)(r.getRifle().CurrentUsageItem.ThrustDamage * rate);
                                    if (damage <= 5)
                                    {
                                        damage = 5;
                                    }
                                    if (agent.IsActive() && shooter != null)
                                    {
                                        if (agent.Health > damage)
                                        {
                                            agent.Health -= damage;
                                        }
                                        else
                                        {
                                            agent.Health = 0;
                                            agent.Die(new Blow(shooter.Index), Agent.KillInfo.Musket);
                                        }
                                    }
                                    // This is reached only once a usage item is found. A shooter
                                    // whose gun lacks one falls through to the flat 5.
                                    flatDamage = false;
                                }
                            }
                        }
                    }
                }
            }
            if (agent != null && flatDamage && agent.IsActive() && shooter != null)
            {
                if (agent.Health > 5)
                {
                    agent.Health -= 5;
                }
                else
                {
                    agent.Health = 0;
                    agent.Die(new Blow(shooter.Index), Agent.KillInfo.Musket);
                }
            }
        }

        public override void OnMissileCollisionReaction(Mission.MissileCollisionReaction collisionReaction, Agent attackerAgent, Agent attachedAgent, sbyte attachedBoneIndex)
        {
            base.OnMissileCollisionReaction(collisionReaction, attackerAgent, attachedAgent, attachedBoneIndex);
            // Runs only for shooters with a registered gun and only on the BecomeInvisible
            // reaction. attachedAgent can be null, and breakshield checks for that.
            if (getfirstgun(attackerAgent) != null && collisionReaction == Mission.MissileCollisionReaction.BecomeInvisible)
            {
                breakshield(attackerAgent, attachedAgent);
            }
        }

        /// <summary>
        /// Returns the first entry for this agent and gun type, or null if there is none.
        /// </summary>
        public riflegun getgun(Agent agent,GunType type)
        {
            foreach (riflegun r in Rifleguns)
            {
                if (r.isgun(agent, type))
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the agent's first registered entry whatever its type, or null, which callers use
        /// to test whether an agent has a gun at all.
        /// </summary>
        public riflegun getfirstgun(Agent agent)
        {
            foreach (riflegun r in Rifleguns)
            {
                if (r.hasgun(agent))
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears CanAttack for the selected group, or for all groups under the player when chosen
        /// is Unset. Formation.Index is compared with the FormationClass value as an int. The
        /// player agent is never changed.
        /// </summary>
        public void GiveHoldOrder()
        {
            if (Agent.Main != null && Agent.Main.IsActive())
            {
                Agent.Main.MakeVoice(new SkinVoiceManager.SkinVoiceType("HoldFire"), SkinVoiceManager.CombatVoiceNetworkPredictionType.Prediction);
                // The text is the chosen group's name from chineseString followed by a fixed
                // suffix. GiveFireOrder uses a different suffix.
                helper.playtext(gunhelper.chineseString(chosen) + "停火");
                foreach (Agent agent in this.Mission.Agents)
                {
                    if (agent != null && agent.Formation != null && gunhelper.IsAgentUnderPlayer(agent))
                    {
                        if (agent.Formation.Index == (int)chosen || chosen == FormationClass.Unset)
                        {
                            if (agent != Agent.Main)
                            {
                                // Only the CanAttack bit is cleared. The other flags are read and
                                // written back unchanged.
                                agent.SetAgentFlags(agent.GetAgentFlags() & ~AgentFlag.CanAttack);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors GiveHoldOrder with the same agent matching and the same exclusion of the player,
        /// but sets CanAttack again.
        /// </summary>
        public void GiveFireOrder()
        {
            if (Agent.Main != null && Agent.Main.IsActive())
            {
                Agent.Main.MakeVoice(new SkinVoiceManager.SkinVoiceType("FireAtWill"), SkinVoiceManager.CombatVoiceNetworkPredictionType.Prediction);
                helper.playtext(gunhelper.chineseString(chosen) + "开火");
                foreach (Agent agent in this.Mission.Agents)
                {
                    if (agent != null && agent.Formation != null && gunhelper.IsAgentUnderPlayer(agent))
                    {
                        if (agent.Formation.Index == (int)chosen || chosen == FormationClass.Unset)
                        {
                            if (agent != Agent.Main)
                            {
                                // OR-ing the bit back in restores attack ability without touching
                                // any other agent flag.
                                agent.SetAgentFlags(agent.GetAgentFlags() | AgentFlag.CanAttack);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records at most one new missile per call, the first one from this shooter that is not
        /// already tracked. ignoredObject is captured from the first recorded missile only.
        /// </summary>
        public void addbullet(Agent shooterAgent)
        {
            // The break stops after the first untracked missile from this shooter, so a shooter
            // with several new missiles needs several calls.
            foreach (Mission.Missile m in this.Mission.Missiles)
            {
                if (m.ShooterAgent == shooterAgent)
                {
                    if (!bullets.Contains(m))
                    {
                        bullets.Add(m);
                        if (ignoredObject == null)
                        {
                            ignoredObject = m.MissionObjectToIgnore;
                        }
                        break;
                    }
                }
            }
        }

        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            // Guns are disposed before the base handler runs. Any removal state, not only death,
            // drops the agent's entries.
            Remove(affectedAgent);
            base.OnAgentRemoved(affectedAgent, affectorAgent, agentState, blow);
        }

        public override void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
        {
            // Only weapons that pass both the gun-type and crossbow checks get gun sounds and
            // firing. The base handler still runs for every shot.
            if (gunhelper.getGunType(shooterAgent.Equipment[weaponIndex]) != GunType.NULL && gunhelper.isCrossbow(shooterAgent.Equipment[weaponIndex]))
            {
                if (Agent.Main != null && Agent.Main.IsActive())
                {
                    shootsound(shooterAgent, position);
                }
                else
                {
                    shootsound2(shooterAgent, position);
                }
                // The sound is played before firing, and setfire creates and starts an entry if
                // the agent had none.
                setfire(shooterAgent, shooterAgent.Equipment[weaponIndex]);
            }
            base.OnAgentShootMissile(shooterAgent, weaponIndex, position, velocity, orientation, hasRigidBody, forcedMissileIndex);
        }
    }
}
