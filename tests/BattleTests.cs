/*
 * Runs whole battles on the stub mission to check the gun mod end to end. Each test opens a
 * mission through Battle.Open, sometimes with a settings text, and spawns agents carrying
 * Battle.Gun guns or stub weapons. It then drives time with GameHost.Tick, Battle.Run and
 * GameHost.PressKey, or calls the host's Shoot, Hit, PickUp, RemoveAgent and EndBattle. Results
 * are read from what the stubs record (bone meshes, lights, particle systems, sounds, health,
 * messages, voices, slow motion) and from Battle.Logic. Every test sets IsLoadingFinished, since
 * the first test shows nothing is attached while it is false.
 */
using System.Linq;
using System.Reflection;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace gunmod.Tests
{
    public class BattleTests
    {
        /// <summary>
        /// Demands exactly one bone mesh on the agent's visuals entity, so Single throws if the gun
        /// mesh was never attached or was attached twice.
        /// </summary>
        static Mesh HandMesh(Agent agent)
        {
            return agent.AgentVisuals.GetEntity().BoneMeshes.Single().Value;
        }

        [Fact]
        public void GunCarriersGetTheirMeshesEffectsAndLightOnceLoadingIsFinished()
        {
            Mission mission = Battle.Open();
            Agent rifleman = mission.SpawnAgent(null, FormationClass.Ranged, true, Battle.Gun("dv_gun", true), new MissionWeapon(Items.All.Find(i => i.StringId == "dv_bullet")));
            Agent gunner = mission.SpawnAgent(null, FormationClass.Ranged, true, Battle.Gun("dv_3H_gun"));
            Agent archer = mission.SpawnAgent(null, FormationClass.Ranged, true, new MissionWeapon(Battle.Bow));
            GameHost.Tick();
            // Loading is not yet finished, so this tick must leave the rifleman's entity bare.
            Assert.Empty(rifleman.AgentVisuals.GetEntity().BoneMeshes);
            mission.IsLoadingFinished = true;
            GameHost.Tick();
            Assert.NotNull(Battle.Logic.getfirstgun(rifleman));
            Assert.NotNull(Battle.Logic.getfirstgun(gunner));
            // A bow is not a gun: the archer gets no gun record and no meshes.
            Assert.Null(Battle.Logic.getfirstgun(archer));
            Assert.Empty(archer.AgentVisuals.GetEntity().BoneMeshes);
            // Each gun shows its own mesh in the hand: the rifle mesh for dv_gun, and for
            // dv_3H_gun a mace handle carrying three child meshes.
            Assert.Equal("baker_rifle", HandMesh(rifleman).Name);
            Assert.Equal("mace_handle_8", HandMesh(gunner).Name);
            Assert.Equal(3, HandMesh(gunner).Children.Count);
            // A second copy of the rifle hangs as the only child of a mesh on the slot 0 weapon
            // entity.
            Mesh all = rifleman.GetWeaponEntityFromEquipmentSlot(EquipmentIndex.Weapon0).BoneMeshes.Single().Value;
            Assert.Equal("baker_rifle", all.Children.Single().Name);
            // The light starts at intensity 0 and all 32 particle systems start disabled; only a
            // shot turns them on.
            Light light = rifleman.AgentVisuals.GetEntity().Lights.Single();
            Assert.Equal(0, light.Intensity);
            Assert.Equal(5 + 27, rifleman.AgentVisuals.GetEntity().ParticleSystems.Count);
            Assert.All(rifleman.AgentVisuals.GetEntity().ParticleSystems, p => Assert.False(p.Enabled));
            Battle.Run(1);
            // While the gun's slot is wielded, the hand copy is cut to ShadowOnly and Final and
            // the slot copy is fully shown; wielding slot 1 swaps the two masks.
            Assert.Equal(VisibilityMaskFlags.ShadowOnly | VisibilityMaskFlags.Final, HandMesh(rifleman).VisibilityMask);
            Assert.Equal(VisibilityMaskFlags.All, all.VisibilityMask);
            rifleman.WieldedSlot = EquipmentIndex.Weapon1;
            Battle.Run(1);
            Assert.Equal(VisibilityMaskFlags.All, HandMesh(rifleman).VisibilityMask);
            Assert.Equal(VisibilityMaskFlags.ShadowOnly | VisibilityMaskFlags.Final, all.VisibilityMask);
        }

        [Theory]
        [InlineData("dv_3H_gun", 3)]
        [InlineData("dv_gun", 4)]
        [InlineData("dv_2B_gun", 5)]
        [InlineData("dv_simple_gun", 6)]
        public void AShotLightsTheEffectsPutsThemOutAndReloadsForTheTimeOfItsType(string gun, float seconds)
        {
            // The four settings, 1 to 4, sit two below the four InlineData seconds in the same
            // order; the checks below expect the reload still running at seconds minus 0.5 and
            // over one second later.
            Mission mission = Battle.Open("[装弹时间]\n三眼神铳=1\n步枪=2\n双管步枪=3\n简易火铳=4\n");
            Agent shooter = mission.SpawnAgent(null, FormationClass.Ranged, true, Battle.Gun(gun, true));
            mission.IsLoadingFinished = true;
            GameHost.Tick();
            // The hand mesh's resting frame, compared later with its position during the reload.
            MatrixFrame rest = HandMesh(shooter).LocalFrame;
            GameEntity entity = shooter.AgentVisuals.GetEntity();
            mission.Shoot(shooter, EquipmentIndex.Weapon0);
            Assert.Equal(100, entity.Lights.Single().Intensity);
            Assert.All(entity.ParticleSystems, p => Assert.True(p.Enabled));
            // The test starts the plain crossbow reload itself; the check below expects it to have
            // been replaced by the horseback variant.
            shooter.SetActionChannel(1, ActionIndexCache.Create("act_reload_crossbow"), false, 0UL, 0f, 1f, 0f, 0f, 0f, false, 0f, 0, false);
            Battle.Run(seconds - 0.5f);
            Assert.Equal(0, entity.Lights.Single().Intensity);
            // The count stays at 32 after the shot, so no particle systems are added per shot;
            // they are only switched off again.
            Assert.Equal(32, entity.ParticleSystems.Count);
            Assert.All(entity.ParticleSystems, p => Assert.False(p.Enabled));
            Assert.Equal("act_reload_crossbow_horseback", shooter.GetCurrentAction(1).Name);
            // Mid-reload the hand mesh sits away from its rest origin; it is back once the reload
            // time has passed.
            Assert.NotEqual(rest.origin, HandMesh(shooter).LocalFrame.origin);
            Battle.Run(1);
            Assert.Equal(rest.origin, HandMesh(shooter).LocalFrame.origin);
        }

        [Fact]
        public void ShotSoundsLayerByCameraDistanceAndGoToThePeerWhileThePlayerIsActive()
        {
            Mission mission = Battle.Open();
            Agent shooter = mission.SpawnAgent(null, FormationClass.Ranged, true, Battle.Gun("dv_gun", true));
            mission.IsLoadingFinished = true;
            GameHost.Tick();
            // The shooter stands at the origin, so the camera is this far from the shot: 5.7 gives
            // six sounds, 1 gives ten and 9 gives three.
            mission.CameraFrame = new MatrixFrame(Mat3.Identity, new Vec3(0, 5.7f, 0));
            mission.Shoot(shooter, EquipmentIndex.Weapon0);
            Assert.Equal(6, mission.Sounds.Count);
            // With no main agent the sounds go to everyone; once an active main agent exists,
            // every sound is made only on the related peer.
            Assert.All(mission.Sounds, s => Assert.False(s.OnlyOnRelatedPeer));
            mission.Sounds.Clear();
            mission.MainAgent = mission.SpawnAgent(null, FormationClass.Infantry, false);
            mission.CameraFrame = new MatrixFrame(Mat3.Identity, new Vec3(0, 1, 0));
            // The stub's Fire keeps the item and drops only the ammunition, so the same slot can
            // be shot again.
            mission.Shoot(shooter, EquipmentIndex.Weapon0);
            Assert.Equal(10, mission.Sounds.Count);
            Assert.All(mission.Sounds, s => Assert.True(s.OnlyOnRelatedPeer));
            mission.Sounds.Clear();
            mission.CameraFrame = new MatrixFrame(Mat3.Identity, new Vec3(0, 9, 0));
            mission.Shoot(shooter, EquipmentIndex.Weapon0);
            Assert.Equal(3, mission.Sounds.Count);
        }

        [Fact]
        public void AGunPickedUpInBattleFiresWithItsEffectsAndReload()
        {
            Mission mission = Battle.Open();
            Agent shooter = mission.SpawnAgent(null, FormationClass.Ranged, true);
            mission.IsLoadingFinished = true;
            GameHost.Tick();
            // The gun enters slot 0 after loading finished and with no agent build for it, yet the
            // shot still brings sounds, light and a reload.
            mission.PickUp(shooter, EquipmentIndex.Weapon0, Battle.Gun("dv_gun", true));
            mission.Shoot(shooter, EquipmentIndex.Weapon0);
            Assert.NotEmpty(mission.Sounds);
            Assert.Equal(100, shooter.AgentVisuals.GetEntity().Lights.Single().Intensity);
            riflegun gun = Battle.Logic.getfirstgun(shooter);
            // Reads the private reloadtimer field by reflection, so renaming that field breaks
            // this test; right after the shot it must equal the Greloadtime setting.
            Assert.Equal(Settings.Private<float>("Greloadtime"), typeof(riflegun).GetField("reloadtimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gun));
        }

        [Fact]
        public void AGunMissileThatVanishesPiercesShieldsOfEnemiesAndCreditsTheKill()
        {
            // A ratio of 0.3 is set for this test.
            Mission mission = Battle.Open("[穿盾]\n伤害比例=0.3\n");
            Team ours = new Team(), theirs = new Team();
            Agent shooter = mission.SpawnAgent(ours, FormationClass.Ranged, true, Battle.Gun("dv_gun", true));
            Agent archer = mission.SpawnAgent(ours, FormationClass.Ranged, true, new MissionWeapon(Battle.Bow));
            Agent shielded = mission.SpawnAgent(theirs, FormationClass.Infantry, false, new MissionWeapon(Battle.Shield));
            Agent twoShields = mission.SpawnAgent(theirs, FormationClass.Infantry, false, new MissionWeapon(Battle.Shield), new MissionWeapon(Battle.Shield));
            Agent bare = mission.SpawnAgent(theirs, FormationClass.Infantry, false);
            Agent friend = mission.SpawnAgent(ours, FormationClass.Infantry, true, new MissionWeapon(Battle.Shield));
            mission.IsLoadingFinished = true;
            GameHost.Tick();
            // Each target takes one vanishing shot: an enemy loses 18 per shield carried (82 with
            // one, 64 with two), while the bare enemy and the shielded friend both lose only 5.
            foreach (Agent target in new[] { shielded, twoShields, bare, friend })
            {
                mission.Hit(mission.Shoot(shooter, EquipmentIndex.Weapon0), target, Mission.MissileCollisionReaction.BecomeInvisible);
            }
            Assert.Equal(new float[] { 82, 64, 95, 95 }, new[] { shielded.Health, twoShields.Health, bare.Health, friend.Health });
            // A sticking missile, or a vanishing arrow from the bow, does no further damage, so
            // bare stays at 95.
            mission.Hit(mission.Shoot(shooter, EquipmentIndex.Weapon0), bare, Mission.MissileCollisionReaction.Stick);
            mission.Hit(mission.Shoot(archer, EquipmentIndex.Weapon0), bare, Mission.MissileCollisionReaction.BecomeInvisible);
            Assert.Equal(95, bare.Health);
            // At 10 health the 18-point hit kills; Die passes a blow whose owner index the stub
            // looks up, which credits the shooter.
            shielded.Health = 10;
            mission.Hit(mission.Shoot(shooter, EquipmentIndex.Weapon0), shielded, Mission.MissileCollisionReaction.BecomeInvisible);
            Assert.False(shielded.IsActive());
            Assert.Equal(shooter.Index, shielded.DeathBlow.OwnerId);
        }

        [Fact]
        public void AWeakGunStillTakesFiveThroughAShield()
        {
            Mission mission = Battle.Open("[穿盾]\n伤害比例=0.05\n");
            Agent shooter = mission.SpawnAgent(new Team(), FormationClass.Ranged, true, Battle.Gun("dv_simple_gun", true));
            Agent shielded = mission.SpawnAgent(new Team(), FormationClass.Infantry, false, new MissionWeapon(Battle.Shield));
            mission.IsLoadingFinished = true;
            GameHost.Tick();
            // At a ratio of 0.05 the simple gun still takes 5 through the shield, the same loss as
            // an unshielded hit in the test above.
            mission.Hit(mission.Shoot(shooter, EquipmentIndex.Weapon0), shielded, Mission.MissileCollisionReaction.BecomeInvisible);
            Assert.Equal(95, shielded.Health);
        }

        /// <summary>
        /// Counts an agent as able to attack when the mod's isHoldingFire reports false; the stub's
        /// AgentFlag is not read here.
        /// </summary>
        static bool CanAttack(Agent agent)
        {
            return !agent.isHoldingFire();
        }

        [Fact]
        public void HotkeysPickTheGroupAndRunItsVolleyAndFireOrder()
        {
            // The one-second setting bounds the fire order below: all archers are free at 0.5 s
            // and archers[0] is held again by 1.2 s.
            Mission mission = Battle.Open("[齐射]\n强制开火时长=1\n");
            mission.IsLoadingFinished = true;
            // Four ranged bows and one infantry bow, each at reload phase 2 from spawn.
            Agent[] archers = Enumerable.Range(0, 4).Select(i => mission.SpawnAgent(null, FormationClass.Ranged, true, new MissionWeapon(Battle.Bow, null, 2))).ToArray();
            Agent infantry = mission.SpawnAgent(null, FormationClass.Infantry, true, new MissionWeapon(Battle.Bow, null, 2));
            // D2 picks the ranged group; H then turns the volley on, which holds every archer but
            // not the infantry.
            GameHost.PressKey(InputKey.D2);
            Assert.Equal("弓弩手", InformationManager.Messages.Last());
            GameHost.PressKey(InputKey.H);
            Assert.Equal("弓弩手开启齐射", InformationManager.Messages.Last());
            Assert.All(archers, a => Assert.False(CanAttack(a)));
            Assert.True(CanAttack(infantry));
            // After two seconds with all four loaded, the volley releases them.
            Battle.Run(2);
            Assert.All(archers, a => Assert.True(CanAttack(a)));
            // Once archers[0] has shot and is back at phase 2, it alone is held while the others
            // stay free.
            mission.Shoot(archers[0], EquipmentIndex.Weapon0);
            GameHost.Tick();
            archers[0].SetWeaponReloadPhaseAsClient(EquipmentIndex.Weapon0, 2);
            GameHost.Tick();
            Assert.False(CanAttack(archers[0]));
            Assert.True(CanAttack(archers[1]));
            // U toggles: the first press holds the group, the second orders it to fire, which
            // frees everyone until the fire time runs out.
            GameHost.PressKey(InputKey.U);
            Assert.Equal("弓弩手不允许开火", InformationManager.Messages.Last());
            Assert.All(archers, a => Assert.False(CanAttack(a)));
            GameHost.PressKey(InputKey.U);
            Assert.Equal("弓弩手开火", InformationManager.Messages.Last());
            Battle.Run(0.5f);
            Assert.All(archers, a => Assert.True(CanAttack(a)));
            Battle.Run(0.7f);
            Assert.False(CanAttack(archers[0]));
            // Turning the volley off frees all archers at once.
            GameHost.PressKey(InputKey.H);
            Assert.Equal("弓弩手关闭齐射", InformationManager.Messages.Last());
            Assert.All(archers, a => Assert.True(CanAttack(a)));
        }

        [Fact]
        public void LowHealthSlowsTheSceneVForcesItAndBattleEndClearsIt()
        {
            Mission mission = Battle.Open("[自动恢复]\n开启=true\n");
            Agent player = mission.MainAgent = mission.SpawnAgent(null, FormationClass.Infantry, false);
            mission.IsLoadingFinished = true;
            GameHost.Tick();
            // With recovery on, 1.1 seconds at 30 health bring slow motion at 0.1 and some
            // healing.
            player.Health = 30;
            Battle.Run(1.1f);
            Assert.True(mission.Scene.SlowMotionMode);
            Assert.Equal(0.1f, mission.Scene.SlowMotionFactor);
            Assert.True(player.Health > 30);
            player.Health = 100;
            // With health back at 100, V still forces slow motion, at 0.33.
            GameHost.PressKey(InputKey.V);
            GameHost.Tick();
            Assert.Equal(0.33f, mission.Scene.SlowMotionFactor);
            // Battle end clears slow motion, yet low health starts it again within 0.1 s; removing
            // the player clears it.
            mission.EndBattle();
            GameHost.Tick();
            Assert.False(mission.Scene.SlowMotionMode);
            player.Health = 30;
            Battle.Run(0.1f);
            Assert.True(mission.Scene.SlowMotionMode);
            mission.RemoveAgent(player, null, AgentState.Killed);
            Battle.Run(0.1f);
            Assert.False(mission.Scene.SlowMotionMode);
        }

        [Fact]
        public void WithoutRecoveryLowHealthLeavesTheScene()
        {
            Mission mission = Battle.Open();
            Agent player = mission.MainAgent = mission.SpawnAgent(null, FormationClass.Infantry, false);
            mission.IsLoadingFinished = true;
            // Default settings: the same low health and time bring neither slow motion nor
            // healing.
            player.Health = 30;
            Battle.Run(1.1f);
            Assert.False(mission.Scene.SlowMotionMode);
            Assert.Equal(30, player.Health);
        }

        [Fact]
        public void ThePlayersLoadedWeaponsAreSetToReloadPhaseTwo()
        {
            Mission mission = Battle.Open();
            Agent player = mission.MainAgent = mission.SpawnAgent(null, FormationClass.Infantry, false, Battle.Gun("dv_gun", true), Battle.Gun("dv_3H_gun"));
            mission.IsLoadingFinished = true;
            // Only the gun built with true reaches phase 2 after a second; the one built without
            // it stays at 0.
            Battle.Run(1);
            Assert.Equal(2, player.Equipment[0].ReloadPhase);
            Assert.Equal(0, player.Equipment[1].ReloadPhase);
        }

        [Fact]
        public void ARemovedAgentsGunsAreDroppedAndTheirLightReleased()
        {
            Mission mission = Battle.Open();
            Agent rifleman = mission.SpawnAgent(null, FormationClass.Ranged, true, Battle.Gun("dv_gun", true));
            mission.IsLoadingFinished = true;
            GameHost.Tick();
            // Removing the agent drops its gun record and disposes its light.
            mission.RemoveAgent(rifleman, null, AgentState.Killed);
            Assert.Null(Battle.Logic.getfirstgun(rifleman));
            Assert.True(rifleman.AgentVisuals.GetEntity().Lights.Single().Disposed);
        }

        [Fact]
        public void HoldAndFireOrdersReachThePickedGroupUnderThePlayer()
        {
            Mission mission = Battle.Open();
            Agent player = mission.MainAgent = mission.SpawnAgent(null, FormationClass.Ranged, true);
            Agent archer = mission.SpawnAgent(null, FormationClass.Ranged, true);
            Agent enemy = mission.SpawnAgent(null, FormationClass.Ranged, false);
            Agent infantry = mission.SpawnAgent(null, FormationClass.Infantry, true);
            mission.IsLoadingFinished = true;
            GameHost.PressKey(InputKey.D2);
            // With D2 picked, the hold reaches only the ranged agent under the player's command;
            // the main agent, the enemy and the infantry stay free, and the player voices
            // HoldFire.
            Battle.Logic.GiveHoldOrder();
            Assert.Equal("弓弩手停火", InformationManager.Messages.Last());
            Assert.Equal("HoldFire", player.Voices.Last());
            Assert.Equal(new[] { true, false, true, true }, new[] { player, archer, enemy, infantry }.Select(CanAttack));
            GameHost.PressKey(InputKey.D0);
            // After D0 the hold reaches the infantry as well.
            Battle.Logic.GiveHoldOrder();
            Assert.False(CanAttack(infantry));
            GameHost.PressKey(InputKey.D2);
            // The fire order on D2 frees the archer while the infantry stays held.
            Battle.Logic.GiveFireOrder();
            Assert.Equal("弓弩手开火", InformationManager.Messages.Last());
            Assert.Equal(new[] { true, true, true, false }, new[] { player, archer, enemy, infantry }.Select(CanAttack));
        }
    }
}
