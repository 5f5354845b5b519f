/*
 * Extension helpers that classify mission weapons, read reload state across an agent's equipment,
 * and drive fire orders, voice lines and placement for single agents and agent lists. Every
 * readiness check builds on getBows, which collects the bow and crossbow entries from the first
 * five equipment slots. The list versions of isReadyToShoot, isReadyToAttack and
 * isAlmostReadyToShoot then combine the per-agent results and skip null or inactive agents. Fire
 * control works only through the CanAttack agent flag: HoldFire clears it, FireAtWill sets it and
 * isHoldingFire reads it. Several methods write start and end markers through GameLogWriter around
 * their work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;
using TaleWorlds.Engine;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Core;

namespace gunmod
{
    static class gunhelper
    {
        /// <summary>
        /// Enables every particle system in the list, and hide below disables them; an empty list
        /// does nothing.
        /// </summary>
        public static void show(this List<ParticleSystem> particles)
        {
            foreach (ParticleSystem p in particles)
            {
                p.SetEnable(true);
            }
        }

        public static void hide(this List<ParticleSystem> particles)
        {
            foreach (ParticleSystem p in particles)
            {
                p.SetEnable(false);
            }
        }

        /// <summary>
        /// Returns NULL unless the weapon is non-empty and has a usage item, an item and a string
        /// id. After that the substrings are tested in the order below and the first match wins, so
        /// an id containing more than one of them gets the earliest kind.
        /// </summary>
        public static GunType getGunType(this MissionWeapon weapon)
        {
            string id = "NULL";
            if (!weapon.IsEmpty && weapon.CurrentUsageItem != null && weapon.Item != null && weapon.Item.StringId != null)
            {
                id = weapon.Item.StringId;
            }
            else return GunType.NULL;
            if (id.Contains("dv_gun")) return GunType.步枪;
            if (id.Contains("dv_3H_gun")) return GunType.三眼神铳;
            if (id.Contains("dv_simple_gun")) return GunType.简易火铳;
            if (id.Contains("dv_2B_gun")) return GunType.双管步枪;


            return GunType.NULL;
        }

        /// <summary>
        /// Maps a formation class to a display string; any value not listed in the switch returns
        /// the empty string.
        /// </summary>
        public static string chineseString(this FormationClass formation)
        {
            string s = "";
            switch (formation)
            {
                case FormationClass.Infantry:          // 步兵
                    s = "步兵";
                    break;
                case FormationClass.Ranged:            // 弓手
                    s = "弓弩手";
                    break;
                case FormationClass.Cavalry:           // 骑兵
                    s = "骑兵";
                    break;
                case FormationClass.HorseArcher:       // 骑射手
                    s = "骑射手";
                    break;
                case FormationClass.Skirmisher:
                    s = "火枪手";
                    break;
                case FormationClass.HeavyInfantry:
                    s = "重步兵";
                    break;
                case FormationClass.LightCavalry:
                    s = "轻骑兵";
                    break;
                case FormationClass.HeavyCavalry:
                    s = "重骑兵";
                    break;
                case FormationClass.NumberOfRegularFormations:        // 将领
                    s = "将领";
                    break;
                case FormationClass.Bodyguard:              // 侍卫
                    s = "侍卫";
                    break;
                case FormationClass.NumberOfAllFormations:      // 全体
                    s = "全体";
                    break;
            }
            return s;
        }
        /// <summary>
        /// 返回士兵所拥有的射箭武器，没有则返回空列表
        /// 建议从前到后遍历
        /// </summary>
        public static List<MissionWeapon> getBows(this Agent agent)
        {
            List<MissionWeapon> bows = new List<MissionWeapon>();
            // Scans indices 0 to 4 only and adds matches in slot order; a null agent or null
            // equipment skips the scan.
            if (agent != null && agent.Equipment != null) for (int i = 0; i < 5; i++)
            {
                if (isBowOrCrossbow(agent.Equipment[i]))
                {
                    bows.Add(agent.Equipment[i]);
                }
            }
            return bows;
        }

        /// <summary>
        /// Compares ReloadPhase with exactly 2, so every other phase counts as not reloaded.
        /// </summary>
        public static bool hasReloaded(this MissionWeapon weapon)
        {
            return weapon.ReloadPhase == 2;
        }


        /// <summary>
        /// Stops at the first reloaded weapon; an empty list gives false.
        /// </summary>
        public static bool hasAnyReloaded(this List<MissionWeapon> weapons)
        {
            foreach (MissionWeapon w in weapons)
            {
                if (hasReloaded(w)) return true;
            }
            return false;
        }

        /// <summary>
        /// Needs at least one reloaded bow or crossbow, so an agent without such weapons is never
        /// ready to shoot.
        /// </summary>
        public static bool isReadyToShoot(this Agent agent)
        {
            return agent.getBows().hasAnyReloaded();
        }
        /// <summary>
        /// Agents with no bow or crossbow pass here; armed agents need at least one loaded weapon.
        /// getBows may be built twice.
        /// </summary>
        public static bool isReadyToAttack(this Agent agent)
        {
            return agent.isReadyToShoot() || agent.getBows().Count == 0;
        }
        /// <summary>
        /// Same result as isReadyToShoot plus a bow count check; the bow list is rebuilt for each
        /// part.
        /// </summary>
        public static bool notShootYet(this Agent agent)
        {
            return agent.isReadyToShoot() && agent.getBows().Count > 0;
        }
        /// <summary>
        /// True as soon as one agent has a loaded ranged weapon. A null entry gives false, because
        /// the extension call reaches getBows' null check, but inactive agents are not skipped.
        /// </summary>
        public static bool notShootYet(this List<Agent> agents)
        {
            GameLogWriter.Write("notShootYet_start");
            foreach (Agent agent in agents)
            {
                if (agent.notShootYet())
                {
                    GameLogWriter.Write("notShootYet_return");
                    return true;
                }
            }
            GameLogWriter.Write("notShootYet_return");
            return false;
        }
        /// <summary>
        /// Counts any bow or crossbow in the first five slots, loaded or not.
        /// </summary>
        public static bool isUsingBow(this Agent agent)
        {
            return agent.getBows().Count > 0;
        }

        /// <summary>
        /// False at the first active agent with nothing loaded, including an active agent with no
        /// bow at all; an empty list gives true.
        /// </summary>
        public static bool isReadyToShoot(this List<Agent> agents)
        {
            GameLogWriter.Write("isReadyToShoot_start");
            foreach (Agent agent in agents)
            {
                if (agent != null && agent.IsActive() && !agent.isReadyToShoot())
                {
                    GameLogWriter.Write("isReadyToShoot_return");
                    return false;
                }
            }
            GameLogWriter.Write("isReadyToShoot_return");
            return true;
        }

        /// <summary>
        /// Only active bow users are counted. Example: 3 loaded of 4 gives 0.75, which is true for
        /// rate 0.7 but false for 0.75 because the comparison is strict. With no bow users the
        /// ratio is 0/0, which is NaN, and the comparison is false.
        /// </summary>
        public static bool isAlmostReadyToShoot(this List<Agent> agents, double rate)
        {
            if (rate > 1) rate = 1;
            double bowCount = 0, readyCount = 0;
            foreach (Agent agent in agents)
            {
                if (agent != null && agent.IsActive() && agent.isUsingBow())
                {
                    bowCount++;
                    if (agent.isReadyToShoot()) readyCount++;
                }
            }
            return readyCount / bowCount > rate;
        }

        /// <summary>
        /// Unlike the list isReadyToShoot, active agents without ranged weapons pass, so only an
        /// armed agent with nothing loaded makes this false.
        /// </summary>
        public static bool isReadyToAttack(this List<Agent> agents)
        {
            foreach (Agent agent in agents)
            {
                if (agent != null && agent.IsActive() && !agent.isReadyToAttack())
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Sets the target before handing the agent to AI control; null or inactive agents are left
        /// unchanged.
        /// </summary>
        public static void setpos(this Agent agent, Vec2 pos, Vec3 direction)
        {
            GameLogWriter.Write("setpos_start");
            if (agent != null && agent.IsActive())
            {
                agent.SetTargetPositionAndDirection(pos, direction);
                agent.Controller = Agent.ControllerType.AI;
            }
            GameLogWriter.Write("setpos_end");
        }
        /// <summary>
        /// Lays agents out in a line along d, starting half a step behind pos, with neighbours one
        /// length of d apart. Example: pos (10,0) and d (2,0) place three agents at (9,0), (11,0)
        /// and (13,0). Every agent gets the same facing, derived from d through vechelper.
        /// </summary>
        public static void setpos(this List<Agent> agents, Vec2 pos, Vec2 d)
        {
            GameLogWriter.Write("setpos(list)_start");
            Vec2 spot = -d*0.5f;
            spot += pos;
            Vector2 facing = vechelper.row(vechelper.dv2(d), -90);
            for (int i = 0; i < agents.Count; i++)
            {
                // Only X and Y of the facing go into the Vec3 direction.
                setpos(agents[i], spot, new Vec3((float)facing.X, (float)facing.Y));
                spot += d;
            }
            GameLogWriter.Write("setpos(list)_end");
        }


        /// <summary>
        /// Plays the voice only for a non-null active agent and leaves the attack flags unchanged;
        /// HoldFire is what stops attacks.
        /// </summary>
        public static void sayHoldfire(this Agent agent)
        {
            if (agent != null && agent.IsActive())
                agent.MakeVoice(new SkinVoiceManager.SkinVoiceType("HoldFire"), SkinVoiceManager.CombatVoiceNetworkPredictionType.Prediction);
        }

        public static void sayFireAtWill(this Agent agent)
        {
            if (agent != null && agent.IsActive())
                agent.MakeVoice(new SkinVoiceManager.SkinVoiceType("FireAtWill"), SkinVoiceManager.CombatVoiceNetworkPredictionType.Prediction);
        }

        /// <summary>
        /// True whenever the CanAttack bit is clear, whatever the other flags are. Unlike the
        /// setters, there is no null check here.
        /// </summary>
        public static bool isHoldingFire(this Agent agent)
        {
            return (agent.GetAgentFlags() & AgentFlag.CanAttack) != AgentFlag.CanAttack;
        }
        public static void HoldFire(this Agent agent)
        {
            GameLogWriter.Write("HoldFire_start");
            if (agent != null && agent.IsActive())
            {
                // The mask clears only CanAttack and keeps every other flag.
                agent.SetAgentFlags(agent.GetAgentFlags() & (~AgentFlag.CanAttack));
            }
            GameLogWriter.Write("HoldFire_end");
        }

        public static void HoldFire(this List<Agent> agents)
        {
            GameLogWriter.Write("HoldFire(list)_start");
            foreach(Agent agent in agents)
            {
                // Null entries pass, because an extension call on null reaches the null check in
                // HoldFire(Agent).
                agent.HoldFire();
            }
            GameLogWriter.Write("HoldFire(list)_end");
        }

        public static void FireAtWill(this Agent agent)
        {
            GameLogWriter.Write("FireAtWill_start");
            if (agent != null && agent.IsActive())
            {
                // OR sets CanAttack and leaves the other flags alone; calling it again when the
                // bit is already set changes nothing.
                agent.SetAgentFlags(agent.GetAgentFlags() | AgentFlag.CanAttack);
            }
            GameLogWriter.Write("FireAtWill_end");
        }

        public static void FireAtWill(this List<Agent> agents)
        {
            GameLogWriter.Write("FireAtWill(list)_start");
            foreach (Agent agent in agents)
            {
                agent.FireAtWill();
            }
            GameLogWriter.Write("FireAtWill(list)_end");
        }

        public static bool isCrossbow(this MissionWeapon weapon)
        {
            // Looks only at the class of the current usage; an empty weapon returns false.
            return !weapon.IsEmpty && weapon.CurrentUsageItem != null && weapon.CurrentUsageItem.WeaponClass == WeaponClass.Crossbow;
        }
        public static bool isBowOrCrossbow(this MissionWeapon weapon)
        {
            // This is the test getBows uses to pick ranged weapons out of the equipment slots.
            return !weapon.IsEmpty &&
                weapon.CurrentUsageItem != null &&
                (weapon.CurrentUsageItem.WeaponClass == WeaponClass.Crossbow ||
                weapon.CurrentUsageItem.WeaponClass == WeaponClass.Bow);
        }

        public static bool IsAgentUnderPlayer(this Agent agent)
        {
            // Needs a non-null human agent, so mounts and other non-human agents give false, and
            // its origin must report IsUnderPlayersCommand.
            return agent != null && agent.IsHuman && agent.Origin.IsUnderPlayersCommand;
        }
    }
}
