// Stand-in for the game's API (TaleWorlds.MountAndBlade): submodules, missions, agents and their
// weapons as the mod calls them. A mission keeps its agents, missiles and the sounds made; an agent
// keeps its health, flags, formation, equipment, reload phases and actions. The host's side of a
// battle (spawning, ticking, shooting, hits, removals, battle end) is on Mission.
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        public virtual void OnMissionBehaviorInitialize(Mission mission)
        {
        }

        public virtual void OnGameEnd(Game game)
        {
        }

        public virtual void OnNewGameCreated(Game game, object initializerObject)
        {
        }

        public virtual void OnGameLoaded(Game game, object initializerObject)
        {
        }

        /// <summary>The game hands its starter to each submodule when a game starts.</summary>
        protected virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        protected virtual void OnApplicationTick(float dt)
        {
        }

        internal void GameStart(Game game, IGameStarter starter) => OnGameStart(game, starter);

        internal void ApplicationTick(float dt) => OnApplicationTick(dt);
    }

    public abstract class MissionBehavior
    {
        public Mission Mission { get; internal set; }

        public virtual void OnMissionTick(float dt)
        {
        }

        public virtual void OnAgentBuild(Agent agent, Banner banner)
        {
        }

        public virtual void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity,
            Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
        {
        }

        public virtual void OnMissileCollisionReaction(Mission.MissileCollisionReaction collisionReaction, Agent attackerAgent,
            Agent attachedAgent, sbyte attachedBoneIndex)
        {
        }

        public virtual void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
        }

        public virtual void OnBattleEnded()
        {
        }
    }

    public abstract class MissionLogic : MissionBehavior
    {
    }

    public class MissionObject
    {
    }

    public class Team
    {
    }

    public enum AgentState
    {
        Active, Killed
    }

    [System.Flags]
    public enum AgentFlag
    {
        None = 0,
        CanAttack = 1
    }

    public enum EquipmentIndex
    {
        Weapon0, Weapon1, Weapon2, Weapon3, Weapon4
    }

    public struct Blow
    {
        public int OwnerId;

        public Blow(int ownerId)
        {
            OwnerId = ownerId;
        }
    }

    public struct KillingBlow
    {
        public int OwnerId;
    }

    public static class SkinVoiceManager
    {
        public enum CombatVoiceNetworkPredictionType
        {
            Prediction
        }

        public class SkinVoiceType
        {
            public string TypeID { get; }

            public SkinVoiceType(string typeId)
            {
                TypeID = typeId;
            }
        }
    }

    /// <summary>Sound codes: a blank placeholder number for each sound the mod names.</summary>
    public static class MiscSoundContainer
    {
        public static int SoundCodeMovementFoleyDoorOpen = 101;
        public static int SoundCodeAmbientNodeSiegeBoulderHit = 102;
        public static int SoundCodeSiegeSiegetowerDoorland = 103;
        public static int SoundCodeMovementFoleyDoorClose = 104;
    }

    public static class CombatSoundContainer
    {
        public static int SoundCodeMissionCombatBluntHigh = 201;
        public static int SoundCodeMissionCombatWoodShieldBash = 202;
        public static int SoundCodeMissionCombatBoulderHigh = 203;
        public static int SoundCodeMissionCombatThrowingStoneHigh = 204;
        public static int SoundCodeMissionCombatCutHigh = 205;
    }

    public static class ItemPhysicsSoundContainer
    {
        public static int SoundCodePhysicsBoulderWood = 301;
    }

    public class ActionIndexCache
    {
        public string Name { get; }

        ActionIndexCache(string name)
        {
            Name = name;
        }

        public static ActionIndexCache Create(string actionName) => new ActionIndexCache(actionName);
    }

    public struct MissionWeapon
    {
        readonly ItemObject ammo;

        public ItemObject Item { get; }
        public short ReloadPhase { get; internal set; }

        /// <summary>A weapon, with the ammunition loaded in it, if any.</summary>
        public MissionWeapon(ItemObject item, ItemObject ammo = null, short reloadPhase = 0)
        {
            Item = item;
            this.ammo = ammo;
            ReloadPhase = reloadPhase;
        }

        public bool IsEmpty => Item == null;
        public WeaponComponentData CurrentUsageItem => Item?.Weapon;
        public MissionWeapon AmmoWeapon => new MissionWeapon(ammo);

        public bool IsShield() => CurrentUsageItem != null &&
            (CurrentUsageItem.WeaponClass == WeaponClass.SmallShield || CurrentUsageItem.WeaponClass == WeaponClass.LargeShield);

        public bool IsAnyAmmo() => CurrentUsageItem != null &&
            (CurrentUsageItem.WeaponClass == WeaponClass.Arrow || CurrentUsageItem.WeaponClass == WeaponClass.Bolt);
    }

    public class MissionEquipment
    {
        internal readonly MissionWeapon[] Weapons = new MissionWeapon[5];

        public MissionWeapon this[int index] => Weapons[index];
        public MissionWeapon this[EquipmentIndex index] => Weapons[(int)index];
    }

    public class Formation
    {
        public int Index { get; }

        public Formation(FormationClass formationClass)
        {
            Index = (int)formationClass;
        }
    }

    public class AgentOrigin
    {
        public bool IsUnderPlayersCommand { get; set; }
    }

    public class AgentVisuals
    {
        readonly GameEntity entity = GameEntity.CreateEmpty(null);
        readonly Skeleton skeleton;

        public int RendererUpdates { get; private set; }

        internal AgentVisuals()
        {
            skeleton = new Skeleton(entity);
        }

        public Skeleton GetSkeleton() => skeleton;

        public GameEntity GetEntity() => entity;

        public void LazyUpdateAgentRendererData()
        {
            // Only counts calls in this stub; the game refreshes the agent's renderer data.
            RendererUpdates++;
        }
    }

    public class Agent
    {
        public enum ControllerType
        {
            None, AI, Player
        }

        public enum KillInfo
        {
            Musket
        }

        public enum ActionStage
        {
            None, ReloadMidPhase
        }

        readonly Mission mission;
        readonly GameEntity[] weaponEntities = new GameEntity[5];
        readonly ActionIndexCache[] actions = new ActionIndexCache[2];
        readonly float[] actionProgress = new float[2];
        readonly float[] actionSpeed = { 1f, 1f };
        AgentFlag flags = AgentFlag.CanAttack;

        public static Agent Main => Mission.Current?.MainAgent;

        public int Index { get; }
        public AgentState State { get; internal set; } = AgentState.Active;
        public bool IsMainAgent => this == Main;
        public bool IsHuman { get; set; } = true;
        public Vec3 Position { get; set; }
        public float Health { get; set; } = 100;
        public float HealthLimit { get; set; } = 100;
        public Agent MountAgent { get; set; }
        public Team Team { get; set; }
        public Formation Formation { get; set; }
        public AgentOrigin Origin { get; } = new AgentOrigin();
        public MissionEquipment Equipment { get; } = new MissionEquipment();
        public EquipmentIndex WieldedSlot { get; set; }
        public MissionWeapon WieldedWeapon => Equipment[WieldedSlot];
        public ControllerType Controller { get; set; } = ControllerType.AI;
        public AgentVisuals AgentVisuals { get; } = new AgentVisuals();
        public Blow DeathBlow { get; private set; }
        public List<string> Voices { get; } = new List<string>();
        public Vec2 TargetPosition { get; private set; }
        public Vec3 TargetDirection { get; private set; }

        internal Agent(Mission mission, int index)
        {
            this.mission = mission;
            Index = index;
        }

        public bool IsActive() => State == AgentState.Active;

        public AgentFlag GetAgentFlags() => flags;

        public void SetAgentFlags(AgentFlag agentFlags)
        {
            flags = agentFlags;
        }

        public void SetWeaponReloadPhaseAsClient(EquipmentIndex equipmentIndex, short reloadPhase)
        {
            Equipment.Weapons[(int)equipmentIndex].ReloadPhase = reloadPhase;
        }

        /// <summary>Kills the agent; the mission removes it, credited to the blow's owner.</summary>
        public void Die(Blow b, KillInfo overrideKillInfo)
        {
            Health = 0;
            DeathBlow = b;
            mission.RemoveAgent(this, mission.AllAgents.Find(a => a.Index == b.OwnerId), AgentState.Killed);
        }

        public void MakeVoice(SkinVoiceManager.SkinVoiceType voiceType, SkinVoiceManager.CombatVoiceNetworkPredictionType predictionType)
        {
            // Only records the voice type's id; the game plays the voice on the agent.
            Voices.Add(voiceType.TypeID);
        }

        public void SetTargetPositionAndDirection(Vec2 targetPosition, Vec3 targetDirection)
        {
            TargetPosition = targetPosition;
            TargetDirection = targetDirection;
        }

        public GameEntity GetWeaponEntityFromEquipmentSlot(EquipmentIndex slotIndex)
        {
            // Hands back an empty entity made on first use and kept per slot, whereas the game
            // returns the entity of the weapon in that slot.
            return weaponEntities[(int)slotIndex] ?? (weaponEntities[(int)slotIndex] = GameEntity.CreateEmpty(mission.Scene));
        }

        public ActionIndexCache GetCurrentAction(int channelNo) => actions[channelNo];

        public float GetCurrentActionProgress(int channelNo) => actionProgress[channelNo];

        /// <summary>
        /// Always reports no stage in this stub, whereas the game reports the stage of the agent's
        /// current action on that channel, such as the mid phase of a reload.
        /// </summary>
        public ActionStage GetCurrentActionStage(int channelNo) => ActionStage.None;

        public void SetCurrentActionSpeed(int channelNo, float speed)
        {
            actionSpeed[channelNo] = speed;
        }

        /// <summary>Starts an action on a channel from its beginning, at normal speed.</summary>
        public void SetActionChannel(int channelNo, ActionIndexCache actionIndexCache, bool ignorePriority, ulong additionalFlags,
            float blendWithNextActionFactor, float actionSpeed, float blendInPeriod, float blendOutPeriodToNoAnim,
            float startProgress, bool useLinearSmoothing, float blendOutPeriod, int actionShift, bool forceFaceMorphRestart)
        {
            // The speed, start progress, blend and priority arguments are ignored here, while the
            // game starts the action at the given progress and speed.
            actions[channelNo] = actionIndexCache;
            actionProgress[channelNo] = 0f;
            this.actionSpeed[channelNo] = 1f;
        }

        /// <summary>Plays the actions on: an action lasts one second at speed 1.</summary>
        internal void TickActions(float dt)
        {
            for (int i = 0; i < actions.Length; i++)
            {
                if (actions[i] != null)
                {
                    actionProgress[i] = System.Math.Min(1f, actionProgress[i] + dt * actionSpeed[i]);
                }
            }
        }

        internal void Fire(EquipmentIndex slot)
        {
            Equipment.Weapons[(int)slot] = new MissionWeapon(Equipment[slot].Item);
        }
    }

    public class Mission
    {
        public enum MissileCollisionReaction
        {
            Stick, PassThrough, BounceBack, BecomeInvisible
        }

        public class Missile
        {
            public Agent ShooterAgent { get; }
            public MissionObject MissionObjectToIgnore { get; } = new MissionObject();

            internal Missile(Agent shooterAgent)
            {
                ShooterAgent = shooterAgent;
            }
        }

        /// <summary>A sound made in the mission, and whether only the related peer hears it.</summary>
        public class Sound
        {
            public int Code;
            public Vec3 Position;
            public bool OnlyOnRelatedPeer;
        }

        public static Mission Current { get; internal set; }

        public List<MissionBehavior> MissionBehaviors { get; } = new List<MissionBehavior>();
        public List<Agent> AllAgents { get; } = new List<Agent>();
        public List<Agent> Agents => AllAgents.FindAll(a => a.IsActive());
        public List<Missile> Missiles { get; } = new List<Missile>();
        public List<Sound> Sounds { get; } = new List<Sound>();
        public Scene Scene { get; } = new Scene();
        public bool IsLoadingFinished { get; set; }
        public Agent MainAgent { get; set; }
        public MatrixFrame CameraFrame { get; set; } = new MatrixFrame(Mat3.Identity, new Vec3());

        public MatrixFrame GetCameraFrame() => CameraFrame;

        public void AddMissionBehavior(MissionBehavior missionBehavior)
        {
            missionBehavior.Mission = this;
            MissionBehaviors.Add(missionBehavior);
        }

        public void MakeSound(int soundIndex, Vec3 position, bool soundCanBePredicted, bool isReliable, int relatedAgent1Index, int relatedAgent2Index)
        {
            // Only records the code and position, ignoring the prediction, reliability and
            // related-agent arguments; the game plays the sound in the mission.
            Sounds.Add(new Sound { Code = soundIndex, Position = position });
        }

        public void MakeSoundOnlyOnRelatedPeer(int soundIndex, Vec3 position, int relatedAgentIndex)
        {
            // Recorded with the flag set, rather than sent only to the related agent's peer as in
            // the game.
            Sounds.Add(new Sound { Code = soundIndex, Position = position, OnlyOnRelatedPeer = true });
        }

        /// <summary>Host: an agent joins the battle with its weapons in slots 0 on, wielding slot 0.</summary>
        public Agent SpawnAgent(Team team, FormationClass formation, bool underPlayersCommand, params MissionWeapon[] weapons)
        {
            Agent agent = new Agent(this, AllAgents.Count) { Team = team, Formation = new Formation(formation) };
            agent.Origin.IsUnderPlayersCommand = underPlayersCommand;
            weapons.CopyTo(agent.Equipment.Weapons, 0);
            AllAgents.Add(agent);
            foreach (MissionBehavior behavior in MissionBehaviors)
            {
                behavior.OnAgentBuild(agent, null);
            }
            return agent;
        }

        /// <summary>Host: an agent picks up a weapon into a slot mid-battle.</summary>
        public void PickUp(Agent agent, EquipmentIndex slot, MissionWeapon weapon)
        {
            agent.Equipment.Weapons[(int)slot] = weapon;
        }

        /// <summary>Host: one frame of the mission.</summary>
        public void Tick(float dt)
        {
            foreach (Agent agent in AllAgents)
            {
                agent.TickActions(dt);
            }
            foreach (MissionBehavior behavior in MissionBehaviors.ToArray())
            {
                behavior.OnMissionTick(dt);
            }
        }

        /// <summary>Host: the agent fires the weapon in a slot; the weapon is emptied.</summary>
        public Missile Shoot(Agent shooter, EquipmentIndex slot)
        {
            Missile missile = new Missile(shooter);
            Missiles.Add(missile);
            shooter.Fire(slot);
            foreach (MissionBehavior behavior in MissionBehaviors)
            {
                // Every shot reports the shooter's position, a fixed velocity along y and an
                // identity orientation, unlike the game, which passes the missile's real launch
                // values.
                behavior.OnAgentShootMissile(shooter, slot, shooter.Position, new Vec3(0, 1), Mat3.Identity, false, -1);
            }
            return missile;
        }

        /// <summary>Host: a missile hits an agent.</summary>
        public void Hit(Missile missile, Agent target, MissileCollisionReaction reaction)
        {
            Missiles.Remove(missile);
            foreach (MissionBehavior behavior in MissionBehaviors)
            {
                behavior.OnMissileCollisionReaction(reaction, missile.ShooterAgent, target, -1);
            }
        }

        public void RemoveAgent(Agent agent, Agent affector, AgentState state)
        {
            agent.State = state;
            foreach (MissionBehavior behavior in MissionBehaviors)
            {
                behavior.OnAgentRemoved(agent, affector, state, new KillingBlow { OwnerId = affector?.Index ?? -1 });
            }
        }

        public void EndBattle()
        {
            foreach (MissionBehavior behavior in MissionBehaviors)
            {
                behavior.OnBattleEnded();
            }
        }
    }
}
