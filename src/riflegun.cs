/*
 * Drives the visuals and timing of one agent's firearm in a mission. It builds the gun meshes, the
 * muzzle particle systems and a flash light on the agent's main-hand bone, plays them when the gun
 * fires, and stretches the crossbow reload animation until a per-type reload time has passed. The
 * constructor only stores the agent and weapon, and start must run once before preload, openfire,
 * update, ontick, checkgun, showgun or hidegun touch what it creates. openfire arms three
 * countdowns (reloadtimer, firetimer, smoketimer) and the light; update uses up firetimer and
 * smoketimer each frame, and ontick uses up reloadtimer while a reload action plays. readSettings
 * fills static reload times and a smoke size shared by every instance, and writes tuning values
 * into other classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Reflection;
using TaleWorlds.Library;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
namespace gunmod
{
    class riflegun
    {
        /// <summary>
        /// Releases only the flash light; the meshes and particle systems created in start are not
        /// released here.
        /// </summary>
        public void dispose()
        {
            light.Dispose();

        }
        /// <summary>
        /// Cached weapon that getRifle returns when no matching slot is found; it starts as the
        /// constructor's weapon.
        /// </summary>
        MissionWeapon rifle;
        /// <summary>
        /// Agent whose hand bone carries all meshes, particles and the light; the reads of
        /// Equipment and AgentVisuals throughout assume it is not null.
        /// </summary>
        public Agent shooter { get; private set; }

        /// <summary>
        /// Seconds of reload action still to play. openfire sets it, ontick counts it down only
        /// while a reload action runs, and ontick zeroes it early once the rifle is loaded again.
        /// </summary>
        float reloadtimer;

        /// <summary>
        /// True when none of slots 0–4 holds a non-empty weapon of this instance's gunType, so the
        /// agent no longer carries the gun; a null Equipment also counts as removable. Reads
        /// shooter.Equipment, so shooter must be set.
        /// </summary>
        public bool canBeRemove()
        {
            if (shooter.Equipment != null)

            {
                for (int i = 0; i < 5; i++)
                {
                    if (!shooter.Equipment[i].IsEmpty && gunhelper.getGunType(shooter.Equipment[i]) == gunType)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Set at the start of readSettings, before any value is parsed, so it is true even when
        /// parsing later throws.
        /// </summary>
        public static bool hasIniReloaded = false;
        /// <summary>
        /// Reads tuning values from Settings.ini and clamps them. Numbers parse with the invariant
        /// culture, so the file must use '.' decimals. Text that parses neither as a number nor as
        /// true/false raises a FormatException, and the values after it stay unread. Results go
        /// into static fields here and into shootTogether, dvMissionLogic and helper.
        /// </summary>
        public static void readSettings()
        {
            // The path is two directories above the folder holding this assembly, then
            // Config/Settings.ini; the fourth argument of each Read call is the default handed to
            // INIHelper.
            string iniPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "..\\..\\")) + "/Config/Settings.ini";

            hasIniReloaded = true;
            // Each reload time gets 2 seconds added to the configured value, so a default of 16
            // becomes 18, and 9 for Greloadtime becomes 11.
            Hreloadtime = (float)Convert.ToDouble(INIHelper.Read("装弹时间", "三眼神铳", "16", iniPath), CultureInfo.InvariantCulture) + 2;
            Greloadtime = (float)Convert.ToDouble(INIHelper.Read("装弹时间", "步枪", "9", iniPath), CultureInfo.InvariantCulture)+ 2;
            Breloadtime = (float)Convert.ToDouble(INIHelper.Read("装弹时间", "双管步枪", "12", iniPath), CultureInfo.InvariantCulture) + 2;
            Sreloadtime = (float)Convert.ToDouble(INIHelper.Read("装弹时间", "简易火铳", "10", iniPath), CultureInfo.InvariantCulture) + 2;
            // The cast truncates toward zero, so "6.9" gives 6 smoke rings and "-1.5" gives -1.
            scaleSmoke = (int)Convert.ToDouble(INIHelper.Read("特效", "烟雾尺寸", "6", iniPath), CultureInfo.InvariantCulture);
            usingmesh =Convert.ToBoolean(INIHelper.Read("特效", "使用模型", "true", iniPath));
            shootTogether.rate = (float)Convert.ToDouble(INIHelper.Read("齐射", "齐射比例", "0.9", iniPath), CultureInfo.InvariantCulture);
           shootTogether.fireTime = (float)Convert.ToDouble(INIHelper.Read("齐射", "强制开火时长", "4.5", iniPath), CultureInfo.InvariantCulture);
            dvMissionLogic.rate = (float)Convert.ToDouble(INIHelper.Read("穿盾", "伤害比例", "0.3", iniPath), CultureInfo.InvariantCulture);
            dvMissionLogic.slowmotionHp = (float)Convert.ToDouble(INIHelper.Read("自动恢复", "强制慢动作体力", "0.5", iniPath), CultureInfo.InvariantCulture);
            helper.rate = (float)Convert.ToDouble(INIHelper.Read("部队", "火枪手比例", "0.3", iniPath), CultureInfo.InvariantCulture);
            dvMissionLogic.usingSlowmotion= Convert.ToBoolean(INIHelper.Read("自动恢复", "开启", "false", iniPath));
            helper.usingreplace = Convert.ToBoolean(INIHelper.Read("部队", "开启", "false", iniPath));

            // Floors every reload time at 2 seconds. A configured -5 becomes -3 after the +2 and
            // is raised to 2 here.
            if (Hreloadtime < 2)
            {
                Hreloadtime = 2;
            }
            if (Greloadtime < 2)
            {
                Greloadtime = 2;
            }  
            if (Breloadtime < 2)
            {
                Breloadtime = 2;
            }
            if (Sreloadtime < 2)
            {
                Sreloadtime = 2;
            }
            // Out-of-range values fall back to the file defaults: a ratio outside 0–1 becomes 0.9,
            // a negative dvMissionLogic.rate becomes 0.3, and a fireTime below 1 becomes 1.
            if (shootTogether.rate > 1 || shootTogether.rate < 0)
            {
                shootTogether.rate = 0.9f;
            }
            if (dvMissionLogic.rate < 0)
            {
                dvMissionLogic.rate = 0.3f;
            }
            if (shootTogether.fireTime <1 )
            {
                shootTogether.fireTime = 1;
            }
            // Only values below -3 are lifted to -3; any scaleSmoke of 0 or less makes the ring
            // loops in start and setsmokeRestart create no smoke emitters.
            if (scaleSmoke + 3 < 0)
            {
                scaleSmoke = -3;
            }
        }
        /// <summary>
        /// These initial values differ from the file defaults and are used only until readSettings
        /// runs.
        /// </summary>
        private static float Hreloadtime = 17;

        /// <summary>
        /// Per-type reload seconds chosen in openfire: Breloadtime for 双管步枪, Sreloadtime for 简易火铳,
        /// Greloadtime for 步枪, Hreloadtime for 三眼神铳. Shared by every instance.
        /// </summary>
        private static float Breloadtime = 14;
        private static float Sreloadtime = 9;

        private static float Greloadtime =10;
        /// <summary>
        /// Number of smoke rings. Ring k has 2 + k emitters, so n rings give 2n + n(n−1)/2
        /// emitters, for example 20 for 5 and 27 for 6.
        /// </summary>
        private static int scaleSmoke = 5;
        /// <summary>
        /// When true, the two rifle types use one ready-made mesh; when false they are assembled
        /// from several part meshes plus a separate pin mesh that moves during firing and
        /// reloading.
        /// </summary>
        public static bool usingmesh = true;
        /// <summary>
        /// Scans slots 0–4 for a crossbow-class item of this gunType without stopping, so the last
        /// match wins. With no match, or when the shooter is null or inactive, it returns the
        /// previously cached rifle.
        /// </summary>
        public MissionWeapon getRifle()
        {
            if (shooter != null && shooter.IsActive())
            {

                if (shooter.Equipment != null)

                {
                    for (int i = 0; i < 5; i++)
                    {
                        if (gunhelper.isCrossbow(shooter.Equipment[i]) && gunhelper.getGunType(shooter.Equipment[i]) == gunType)
                        {
                            rifle = shooter.Equipment[i];
                        }
                    }
                }
            }

            return rifle;
        }
        /// <summary>
        /// Returns the last of slots 0–4 that holds any ammo, or a default MissionWeapon when the
        /// shooter is inactive or nothing is found.
        /// </summary>
        public MissionWeapon getBullet()
        {
            MissionWeapon bullet=new MissionWeapon();
            if (shooter != null && shooter.IsActive())
            {

               

                if (shooter.Equipment != null)

                {
                    for (int i = 0; i < 5; i++)
                    {
                        if (shooter.Equipment[i].IsAnyAmmo())
                        {
                            bullet = shooter.Equipment[i];
                        }
                    }
                }
            }

            return bullet;
        }
        /// <summary>
        /// Muzzle effects on the hand bone: two fire systems, two spark systems and one smoke
        /// trail, switched together. smokes holds the ring emitters, which gunhelper shows and
        /// hides as a group.
        /// </summary>
        ParticleSystem gunfire;
        ParticleSystem spark;
        ParticleSystem spark2;
        ParticleSystem gunfire2;
        ParticleSystem smoke;
        List<ParticleSystem> smokes = new List<ParticleSystem>();
        /// <summary>
        /// Turns every effect on with an emission multiplier of 0, so the systems are enabled but
        /// emit nothing. Each timer is set so that update switches them off again within a few
        /// frames.
        /// </summary>
        public void preload()
        {
            firetimer = 0.03f;
            smoketimer = 0.04f;
            setFxsize(0);
            setsmokeFxsize(0);
            gunfire.SetEnable(true);
            spark.SetEnable(true);
            smoke.SetEnable(true);
            spark2.SetEnable(true);
            gunfire2.SetEnable(true);
            gunhelper.show(smokes);
            isfiring = true;
        }
        /// <summary>
        /// With smoketimer at 0.01, the next update hides the smoke rings, unless dt is below 0.01,
        /// in which case one more frame passes first.
        /// </summary>
        public void smokepreload()
        {
            smoketimer = 0.01f;
        }
        /// <summary>
        /// body sits on the hand bone and moves between the ready frame gunpos1 and the reload
        /// frame gunpos2. pin exists only for assembled rifles and uses pinpos1 (ready), pinpos2
        /// (after a shot) and pinpos3 (mid reload). all is a combined copy on the weapon's own
        /// entity.
        /// </summary>
        Mesh body;
        Mesh pin;
        Mesh all;
        MatrixFrame pinpos1;
        MatrixFrame pinpos2;
        MatrixFrame pinpos3;
        MatrixFrame gunpos1;
        MatrixFrame gunpos2;
        /// <summary>
        /// Light positions on the agent entity: the on-foot frame has a y offset, the mounted frame
        /// does not.
        /// </summary>
        Vec3 light_pos_onfoot;
        Vec3 light_pos_mount;
        /// <summary>
        /// Only stores the agent and weapon; no mesh, particle system or light exists until start
        /// runs.
        /// </summary>
        public riflegun(Agent agent, MissionWeapon weapon)
        {
            GameLogWriter.Write("createNewGunStart");
            this.agent = agent;
            this.weapon = weapon;
            shooter = agent;
            rifle = weapon;

            GameLogWriter.Write("createNewGunEnd");
        }


        /// <summary>
        /// Returns the entity for the first of slots 0–4 holding this gunType, stopping at the
        /// first match, unlike getRifle. Returns null when there is no match or Equipment is null.
        /// </summary>
        public GameEntity getGunEntity()
        {
            GameEntity entity = null;
            if (shooter.Equipment != null)

            {
                for (int i = 0; i < 5; i++)
                {
                    if (!shooter.Equipment[i].IsEmpty && gunhelper.getGunType(shooter.Equipment[i]) == gunType)
                    {
                        entity = shooter.GetWeaponEntityFromEquipmentSlot((EquipmentIndex)i);
                        break;
                    }
                }
            }

            return entity;
        }
        /// <summary>
        /// Seconds left before update switches the muzzle systems off and rebuilds them.
        /// </summary>
        float firetimer;

        /// <summary>
        /// Seconds left before update hides the smoke rings.
        /// </summary>
        float smoketimer;
        /// <summary>
        /// True from openfire or preload until the update that ends firetimer; the light fades only
        /// while it is set.
        /// </summary>
        bool isfiring = false;
        /// <summary>
        /// Set by openfire and cleared when smoketimer runs out.
        /// </summary>
        bool fired;
        public static int SharedCounter = 0;

        /// <summary>
        /// Point light added to the agent entity in start; dispose releases it.
        /// </summary>
        Light light;
        /// <summary>
        /// Weapon entity found by getGunEntity; it receives the combined mesh all.
        /// </summary>
        GameEntity gunmesh;
        /// <summary>
        /// Set once in start from the constructor's weapon; every check on the gun type reads this
        /// field.
        /// </summary>
        GunType gunType;
        GameEntity smokeentity;
        bool created = false;
        /// <summary>
        /// Constructor arguments kept for start, which copies them into shooter and rifle again.
        /// </summary>
        Agent agent;
        MissionWeapon weapon;
        /// <summary>
        /// Builds everything once; the created flag makes later calls do nothing. The agent must
        /// have a slot holding this gunType when start runs, because gunmesh comes from
        /// getGunEntity and receives the combined mesh. For a type other than the four handled
        /// ones, baseOffset stays zero and no mesh branch runs.
        /// </summary>
        public void start()
        {
            if (!created)
            {
                created = true;
                shooter = agent;
                rifle = weapon;
                gunType = gunhelper.getGunType(weapon);
            // Angles below are in radians, so PI / 180f * 45f is 45 degrees.
            float PI = 3.1415926f;
            gunmesh = getGunEntity();
            Vec3 baseOffset = new Vec3();
                // baseOffset is the per-type offset along the hand bone. All particle frames below
                // are measured from it.
                smokeentity = GameEntity.CreateEmpty(Mission.Current.Scene, true);

            // Each branch picks the model and its ready (gunpos1) and reload (gunpos2) frames; the
            // usingmesh rifle models are turned a half-turn (PI) about z.
            if (gunType == GunType.步枪)
            {
                    
                if (usingmesh)
                    {
                        baseOffset = new Vec3(0, 0, 1.15f);
                        light_pos_onfoot = new Vec3(0, 2.15f, 1.55f);
                        light_pos_mount = new Vec3(0,  0, 1.55f);
                        body = TaleWorlds.Engine.Mesh.GetFromResource("baker_rifle").CreateCopy();
                        gunpos1 = new MatrixFrame(Mat3.Identity, new Vec3(0, -0.02f, -0.06f));
                        gunpos1.Rotate(PI, new Vec3(0, 0, 1));
                        body.SetLocalFrame(gunpos1);
                        gunpos2 = new MatrixFrame(Mat3.Identity, new Vec3(0, -0.04f, -0.65f));
                        gunpos2.Rotate(PI, new Vec3(0, 0, 1));
                    }
                    else
                    {
                        // Builds the rifle from part meshes merged into body with AddMesh. l is
                        // tilted −12° about x, l2 is turned 90° about x and then about z, and l3
                        // is turned 90° about x. pinpos2 is a half-turn plus 45° about x, the pose
                        // openfire gives the pin.
                        baseOffset = new Vec3(0, 0, 1.15f);
                        light_pos_onfoot = new Vec3(0, 2.15f, 1.55f);
                        light_pos_mount = new Vec3(0, 0, 1.55f);
                        pin = TaleWorlds.Engine.Mesh.GetFromResource("spear_guard_14").CreateCopy();
                        body = TaleWorlds.Engine.Mesh.GetFromResource("mace_handle_4").CreateCopy();
                        Mesh a = TaleWorlds.Engine.Mesh.GetFromResource("aserai_grip_10").CreateCopy();
                        Mesh a2 = TaleWorlds.Engine.Mesh.GetFromResource("axe_craft_10_handle").CreateCopy();
                        Mesh a3 = TaleWorlds.Engine.Mesh.GetFromResource("khuzait_pommel_1").CreateCopy();
                        Mesh a4 = TaleWorlds.Engine.Mesh.GetFromResource("aserai_pommel_3").CreateCopy();
                        pinpos1 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0));
                        pinpos1.Rotate(PI, new Vec3(1, 0, 0));
                        pinpos2 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0));
                        pinpos2.Rotate(PI / 180f * 45f + PI, new Vec3(1, 0, 0));
                        pin.SetLocalFrame(pinpos1);
                        body.SetLocalFrame(new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 1.15f)));
                        gunpos1 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 1.15f));
                        gunpos2 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, -0.15f));
                        pinpos3 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, -1.23f));
                        pinpos1.Rotate(PI, new Vec3(1, 0, 0));
                        MatrixFrame l = new MatrixFrame(Mat3.Identity, new Vec3(0, -0.028f, -1.24f));
                        MatrixFrame l2 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0.035f, 0.25f));
                        MatrixFrame l3 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0.032f, -0.99f));
                        l2.Rotate(PI / 180f * 90f, new Vec3(1, 0, 0));
                        l2.Rotate(PI / 180f * 90f, new Vec3(0, 0, 1));
                        l3.Rotate(PI / 180f * 90f, new Vec3(1, 0, 0));
                        l.Rotate(-PI / 180 * 12, new Vec3(1, 0, 0));
                        body.AddMesh(a, l);
                        body.AddMesh(a2, new MatrixFrame(Mat3.Identity, new Vec3(0, 0, -0.42f)));
                        body.AddMesh(a3, l3);
                        body.AddMesh(a4, l2);

                    }
                }
                else if (gunType == GunType.双管步枪)
                {
                    if (usingmesh)
                    {
                        baseOffset = new Vec3(0, 0, 1.15f);
                        light_pos_onfoot = new Vec3(0, 2.15f, 1.55f);
                        light_pos_mount = new Vec3(0, 0, 1.55f);
                        body = TaleWorlds.Engine.Mesh.GetFromResource("french_mousquiton").CreateCopy();
                        gunpos1 = new MatrixFrame(Mat3.Identity, new Vec3(0, -0.02f, -0.06f));
                        gunpos1.Rotate(PI, new Vec3(0, 0, 1));
                        body.SetLocalFrame(gunpos1);
                        gunpos2 = new MatrixFrame(Mat3.Identity, new Vec3(0, -0.04f, -0.65f));
                        gunpos2.Rotate(PI, new Vec3(0, 0, 1));
                    }
                    else
                    {
                        // Same assembly as the 步枪 branch, plus two mace_handle_5 meshes side by
                        // side at x ±0.010605.
                        baseOffset = new Vec3(0, 0, 1.15f);
                        light_pos_onfoot = new Vec3(0, 2.15f, 1.55f);
                        light_pos_mount = new Vec3(0, 0, 1.55f);
                        pin = TaleWorlds.Engine.Mesh.GetFromResource("spear_guard_14").CreateCopy();
                        body = TaleWorlds.Engine.Mesh.GetFromResource("mace_handle_4").CreateCopy();
                        Mesh a = TaleWorlds.Engine.Mesh.GetFromResource("aserai_grip_10").CreateCopy();
                        Mesh a2 = TaleWorlds.Engine.Mesh.GetFromResource("axe_craft_10_handle").CreateCopy();
                        Mesh a3 = TaleWorlds.Engine.Mesh.GetFromResource("khuzait_pommel_1").CreateCopy();
                        Mesh a4 = TaleWorlds.Engine.Mesh.GetFromResource("aserai_pommel_3").CreateCopy();
                        Mesh a5 = TaleWorlds.Engine.Mesh.GetFromResource("mace_handle_5").CreateCopy();
                        Mesh a6 = TaleWorlds.Engine.Mesh.GetFromResource("mace_handle_5").CreateCopy();
                        MatrixFrame l5 = new MatrixFrame(Mat3.Identity, new Vec3(0.010605f, 0, 0.025f));
                        MatrixFrame l6 = new MatrixFrame(Mat3.Identity, new Vec3(-0.010605f, 0, 0.025f));
                        pinpos1 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0));
                        pinpos1.Rotate(PI, new Vec3(1, 0, 0));
                        pinpos2 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0));
                        pinpos2.Rotate(PI / 180f * 45f + PI, new Vec3(1, 0, 0));
                        pin.SetLocalFrame(pinpos1);
                        body.SetLocalFrame(new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 1.15f)));
                        gunpos1 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 1.15f));
                        gunpos2 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, -0.15f));
                        pinpos3 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, -1.23f));
                        pinpos1.Rotate(PI, new Vec3(1, 0, 0));
                        MatrixFrame l = new MatrixFrame(Mat3.Identity, new Vec3(0, -0.028f, -1.24f));
                        MatrixFrame l2 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0.035f, 0.25f));
                        MatrixFrame l3 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0.032f, -0.99f));
                        l2.Rotate(PI / 180f * 90f, new Vec3(1, 0, 0));
                        l2.Rotate(PI / 180f * 90f, new Vec3(0, 0, 1));
                        l3.Rotate(PI / 180f * 90f, new Vec3(1, 0, 0));
                        l.Rotate(-PI / 180 * 12, new Vec3(1, 0, 0));
                        body.AddMesh(a, l);
                        body.AddMesh(a2, new MatrixFrame(Mat3.Identity, new Vec3(0, 0, -0.42f)));
                        body.AddMesh(a3, l3);
                        body.AddMesh(a4, l2);
                        body.AddMesh(a5, l5);
                        body.AddMesh(a6, l6);
                    }
                }
                else if (gunType == GunType.三眼神铳)
                {
                    // Three extra mace_handle_5 meshes sit at height 0.55 around the body: one at
                    // y −0.0075 and two at x ±0.01275, y 0.015.
                    baseOffset = new Vec3(0, 0, 1.1f);
                    light_pos_onfoot = new Vec3(0, 1.7f, 1.55f);
                    light_pos_mount = new Vec3(0, 0, 1.55f);
                    body = TaleWorlds.Engine.Mesh.GetFromResource("mace_handle_8").CreateCopy();
                    Mesh a5 = TaleWorlds.Engine.Mesh.GetFromResource("mace_handle_5").CreateCopy();
                    Mesh a6 = TaleWorlds.Engine.Mesh.GetFromResource("mace_handle_5").CreateCopy();
                    Mesh a7 = TaleWorlds.Engine.Mesh.GetFromResource("mace_handle_5").CreateCopy();
                    gunpos1 = new MatrixFrame(Mat3.Identity, new Vec3(0, -0.02f, 0.3f));
                    body.SetLocalFrame(new MatrixFrame(Mat3.Identity, new Vec3(0, -0.02f, 0.3f)));
                    gunpos2 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, -0.74f));
                    MatrixFrame l5 = new MatrixFrame(Mat3.Identity, new Vec3(0, -0.0075f, 0.55f));
                    MatrixFrame l6 = new MatrixFrame(Mat3.Identity, new Vec3(0.01275f, 0.015f, 0.55f));
                    MatrixFrame l7 = new MatrixFrame(Mat3.Identity, new Vec3(-0.01275f, 0.015f, 0.55f));
                    body.AddMesh(a5, l5);
                    body.AddMesh(a6, l6);
                    body.AddMesh(a7, l7);
                }
                else if (gunType == GunType.简易火铳)
                {
                    // Like 三眼神铳, but with a single extra mesh centred at height 0.55.
                    baseOffset = new Vec3(0, 0, 1.1f);
                    light_pos_onfoot = new Vec3(0, 1.7f, 1.55f);
                    light_pos_mount = new Vec3(0, 0, 1.55f);
                    body = TaleWorlds.Engine.Mesh.GetFromResource("mace_handle_8").CreateCopy();
                    Mesh a5 = TaleWorlds.Engine.Mesh.GetFromResource("mace_handle_5").CreateCopy();
                    gunpos1 = new MatrixFrame(Mat3.Identity, new Vec3(0, -0.02f, 0.3f));
                    body.SetLocalFrame(new MatrixFrame(Mat3.Identity, new Vec3(0, -0.02f, 0.3f)));
                    gunpos2 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, -0.74f));
                    MatrixFrame l5 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.55f));
                    body.AddMesh(a5, l5);
                }

                // Particle frames sit at fixed heights above baseOffset. For example, on 步枪 the
                // smoke trail is at 1.15 + 0.45 = 1.6.
                MatrixFrame particle   = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.30f) + baseOffset);
                MatrixFrame particle2 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.55f) + baseOffset);
                MatrixFrame particle3  = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.45f) + baseOffset);

                MatrixFrame particle6 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0f) + baseOffset);
                MatrixFrame particle7 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.05f) + baseOffset);

                // Every system hangs on this agent's main-hand item bone, so it follows the hand.
                // spark sits at baseOffset itself and gunfire2 is highest at +0.55.
                gunfire = ParticleSystem.CreateParticleSystemAttachedToBone("psys_game_burning_agent", agent.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref particle);
                spark   = ParticleSystem.CreateParticleSystemAttachedToBone("psys_game_sparkle_a", agent.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref particle6);
                gunfire2 = ParticleSystem.CreateParticleSystemAttachedToBone("psys_game_burning_agent", agent.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref particle2);
                smoke = ParticleSystem.CreateParticleSystemAttachedToBone("psys_game_burning_jar_trail", agent.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref particle3);
                    spark2  = ParticleSystem.CreateParticleSystemAttachedToBone("psys_game_sparkle_a", agent.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref particle7);

                // Each run of start or setsmokeRestart makes a new list, so emitters from earlier
                // runs are no longer referenced here.
                smokes = new List<ParticleSystem>();
                // Multiplier 10 is set at creation, but preload and openfire override it through
                // setFxsize before enabling the systems.
                gunfire.SetRuntimeEmissionRateMultiplier(10);
                spark.SetRuntimeEmissionRateMultiplier(10);
                gunfire2.SetRuntimeEmissionRateMultiplier(10);
                smoke.SetRuntimeEmissionRateMultiplier(10);
                spark2.SetRuntimeEmissionRateMultiplier(10);
                // For offset 0 the two emitters sit at 0 and 180 degrees, with radius 0.01 and
                // height 0.5 above baseOffset. Each later ring is 0.5 higher and 10% of the base
                // radius wider.
                for (int offset =0;offset<scaleSmoke;offset++)
                
                {
                    // Example: for offset 2 there are 4 emitters, 90 degrees apart, with radius
                    // 0.012 and height 1.5 above baseOffset.
                    for (int i = 0; i < 2+ offset; i++)
                    {
                        MatrixFrame ringFrame = new MatrixFrame(Mat3.Identity, new Vec3((float)Math.Sin(PI * 2 / (2 + offset) * i) * 0.01f*(1+ offset* 0.1f), (float)Math.Cos(PI * 2 / (2 + offset)* i) * 0.01f * (1 + offset * 0.1f), 0.5f*(1+ offset)) + baseOffset);
                        ParticleSystem ringSmoke = ParticleSystem.CreateParticleSystemAttachedToBone("smoke_4", agent.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref ringFrame);
                        ringSmoke.SetRuntimeEmissionRateMultiplier(5);
                        smokes.Add(ringSmoke);
                    }
                }

                // The light starts dark at intensity 0; openfire sets it to 100 and update fades
                // it.
                light = Light.CreatePointLight(1.8f);
                light.Intensity = 0;
                light.ShadowEnabled = true;
                light.LightColor = new Vec3(128, 83, 0);
                // body goes on the hand bone of the agent entity; the separate pin is added there
                // only when the rifle is assembled from parts.
                agent.AgentVisuals.GetEntity().AddMeshToBone(Game.Current.HumanMonster.MainHandItemBoneIndex, body);
                if (gunType == GunType.步枪 || gunType == GunType.双管步枪)
                {
                    if (!usingmesh)
                    {
                        agent.AgentVisuals.GetEntity().AddMeshToBone(Game.Current.HumanMonster.MainHandItemBoneIndex, pin);
                    }
                }
                agent.AgentVisuals.GetEntity().AddLight(light);
                firetimer = 0;
                // all combines a pommel mesh with copies of body and pin made at this moment, and
                // goes on bone 0 of the weapon entity.
                all = TaleWorlds.Engine.Mesh.GetFromResource("battania_pommel_9").CreateCopy();
                all.AddMesh(body.CreateCopy(), new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0)));
                if (gunType == GunType.步枪 || gunType == GunType.双管步枪)
                {
                    if (!usingmesh)
                    {
                        all.AddMesh(pin.CreateCopy(), new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0)));
                    }
                }
                gunmesh.AddMeshToBone(0, all);
                // The gun starts hidden and idle: hidegun sets the masks, every muzzle system is
                // off and the rings are hidden. LazyUpdateAgentRendererData then refreshes the
                // agent's render data after the meshes and light were added.
                hidegun();
                gunfire.SetEnable(false);
                spark.SetEnable(false);
                smoke.SetEnable(false);
                spark2.SetEnable(false);
                gunfire2.SetEnable(false);
                gunhelper.hide(smokes);
                shooter.AgentVisuals.LazyUpdateAgentRendererData();
            }

        }
        /// <summary>
        /// Sets one emission multiplier on all five muzzle systems; preload passes 0 and openfire
        /// passes 2.
        /// </summary>
        void setFxsize(float f)
        {
            gunfire.SetRuntimeEmissionRateMultiplier(f);
            spark.SetRuntimeEmissionRateMultiplier(f);
            gunfire2.SetRuntimeEmissionRateMultiplier(f);
            smoke.SetRuntimeEmissionRateMultiplier(f);
            spark2.SetRuntimeEmissionRateMultiplier(f);
        }
        /// <summary>
        /// Removes all particle systems on the agent entity, not only this gun's, so
        /// setsmokeRestart must follow to give the fields new systems, as update does.
        /// </summary>
        void cleanfx()
        {
            shooter.AgentVisuals.GetEntity().RemoveAllParticleSystems();
            shooter.AgentVisuals.LazyUpdateAgentRendererData();
        }
        /// <summary>
        /// Recreates all the effect systems after cleanfx, disabled, using the same baseOffset as
        /// start. The smoke rings here use a wider radius of 0.2 × (1 + 0.1 × offset) and a height
        /// of 0.2 + 0.5 × offset, and they are left shown.
        /// </summary>
        void setsmokeRestart()
        {
           
            float PI = 3.1415926f;

            Vec3 baseOffset=new Vec3();
            // 步枪 and 双管步枪 get 1.15 whether or not usingmesh is set; every other type gets 1.1, the
            // height used for 三眼神铳 and 简易火铳.
            if (gunType == GunType.步枪)
            {
                if (usingmesh)
                {
                    baseOffset = new Vec3(0, 0, 1.15f);
                }
                else
                {
                    baseOffset = new Vec3(0, 0, 1.15f);
                }
            }
            else if (gunType == GunType.双管步枪)
            {
                if (usingmesh)
                {
                    baseOffset = new Vec3(0, 0, 1.15f);
                }
                else
                {
                    baseOffset = new Vec3(0, 0, 1.15f);
                }
            }
            else if (gunType == GunType.三眼神铳)
            {
                baseOffset = new Vec3(0, 0, 1.1f);
            }
            else if (gunType == GunType.简易火铳)
            {
                baseOffset = new Vec3(0, 0, 1.1f);
            }
            else
            {

                baseOffset = new Vec3(0, 0, 1.1f);
            }

            MatrixFrame particle = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.3f) + baseOffset);
            MatrixFrame particle2 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.55f) + baseOffset);
            MatrixFrame particle3 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.45f) + baseOffset);

            MatrixFrame particle6 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0f) + baseOffset);
            MatrixFrame particle7 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.05f) + baseOffset);

            gunfire = ParticleSystem.CreateParticleSystemAttachedToBone("psys_game_burning_agent", shooter.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref particle);
            spark = ParticleSystem.CreateParticleSystemAttachedToBone("psys_game_sparkle_a", shooter.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref particle6);
            gunfire2 = ParticleSystem.CreateParticleSystemAttachedToBone("psys_game_burning_agent", shooter.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref particle2);
            smoke = ParticleSystem.CreateParticleSystemAttachedToBone("psys_game_burning_jar_trail", shooter.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref particle3);
            spark2 = ParticleSystem.CreateParticleSystemAttachedToBone("psys_game_sparkle_a", shooter.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref particle7);
            smokes = new List<ParticleSystem>();
            
            gunfire.SetEnable(false);
            spark.SetEnable(false);
            gunfire2.SetEnable(false);
            smoke.SetEnable(false);
            spark2.SetEnable(false);
            gunfire.SetRuntimeEmissionRateMultiplier(10);
            spark.SetRuntimeEmissionRateMultiplier(10);
            gunfire2.SetRuntimeEmissionRateMultiplier(10);
            smoke.SetRuntimeEmissionRateMultiplier(10);
            spark2.SetRuntimeEmissionRateMultiplier(10);
            // For offset 0, two emitters sit at radius 0.2 and height 0.2. For offset 3, five
            // emitters sit at radius 0.26 and height 1.7 above baseOffset.
            for (int offset = 0; offset < scaleSmoke; offset++)

            {
                for (int i = 0; i < 2 + offset; i++)
                {
                    MatrixFrame ringFrame = new MatrixFrame(Mat3.Identity, new Vec3((float)Math.Sin(PI * 2 / (2 + offset) * i) * 0.2f * (1 + offset * 0.1f), (float)Math.Cos(PI * 2 / (2 + offset) * i) * 0.2f * (1 + offset * 0.1f), 0.2f + 0.5f * (offset)) + baseOffset);
                    ParticleSystem ringSmoke = ParticleSystem.CreateParticleSystemAttachedToBone("smoke_4", shooter.AgentVisuals.GetSkeleton(), Game.Current.HumanMonster.MainHandItemBoneIndex, ref ringFrame);
                    ringSmoke.SetRuntimeEmissionRateMultiplier(3);
                    smokes.Add(ringSmoke);
                }
            }

            gunhelper.show(smokes);

        }
        /// <summary>
        /// Moves the existing systems back to the layout start uses, without creating new ones, and
        /// sets the ring multipliers to 2. smokes must hold at least as many emitters as the
        /// current scaleSmoke gives (27 for 6), or the indexing goes out of range. Emitters beyond
        /// that count keep their frames.
        /// </summary>
        void fxposRestart()
        {

            Vec3 baseOffset = new Vec3();
            if (gunType == GunType.步枪)
            {
                if (usingmesh)
                {
                    baseOffset = new Vec3(0, 0, 1.15f);
                }
                else
                {
                    baseOffset = new Vec3(0, 0, 1.15f);
                }
            }
            else if (gunType == GunType.双管步枪)
            {
                if (usingmesh)
                {
                    baseOffset = new Vec3(0, 0, 1.15f);
                }
                else
                {
                    baseOffset = new Vec3(0, 0, 1.15f);
                }
            }
            else if (gunType == GunType.三眼神铳)
            {
                baseOffset = new Vec3(0, 0, 1.1f);
            }
            else if (gunType == GunType.简易火铳)
            {
                baseOffset = new Vec3(0, 0, 1.1f);
            }
            else
            {

                baseOffset = new Vec3(0, 0, 1.1f);
            }

            float PI = 3.1415926f;
            MatrixFrame particle = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.30f) + baseOffset);
            MatrixFrame particle2 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.55f) + baseOffset);
            MatrixFrame particle3 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.45f) + baseOffset);

            MatrixFrame particle6 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0f) + baseOffset);
            MatrixFrame particle7 = new MatrixFrame(Mat3.Identity, new Vec3(0, 0, 0.05f) + baseOffset);

            gunfire.SetLocalFrame(ref particle);
            spark.SetLocalFrame(ref particle6);
            gunfire2.SetLocalFrame(ref particle2);
            smoke.SetLocalFrame(ref particle3);
            spark2.SetLocalFrame(ref particle7);

            gunfire.SetRuntimeEmissionRateMultiplier(10);
            spark.SetRuntimeEmissionRateMultiplier(10);
            gunfire2.SetRuntimeEmissionRateMultiplier(10);
            smoke.SetRuntimeEmissionRateMultiplier(10);
            spark2.SetRuntimeEmissionRateMultiplier(10);
            // smokeIndex walks smokes ring by ring, in the same order the creation loops added
            // them.
            int smokeIndex = 0;
            for (int offset = 0; offset < scaleSmoke; offset++)

            {
                for (int i = 0; i < 2 + offset; i++)
                {
                    MatrixFrame ringFrame = new MatrixFrame(Mat3.Identity, new Vec3((float)Math.Sin(PI * 2 / (2 + offset) * i) * 0.01f * (1 + offset * 0.1f), (float)Math.Cos(PI * 2 / (2 + offset) * i) * 0.01f * (1 + offset * 0.1f), 0.5f * (1 + offset)) + baseOffset);

                    smokes[smokeIndex].SetLocalFrame(ref ringFrame);
                    smokes[smokeIndex].SetRuntimeEmissionRateMultiplier(2);
                    smokeIndex++;
                }
            }
        }
        /// <summary>
        /// Applies one emission multiplier to every ring emitter: 0 in preload, 2 in openfire.
        /// </summary>
        void setsmokeFxsize(float f)
        {
            foreach (ParticleSystem a in smokes)
            {
                a.SetRuntimeEmissionRateMultiplier(f);
            }
        }
        /// <summary>
        /// True when this gun's shooter is the player's agent.
        /// </summary>
        public bool isshooterplayer()
        {
            return shooter == Agent.Main;
        }
        /// <summary>
        /// Stretches the crossbow reload while reloadtimer is positive. Each tick of a reload
        /// action on channel 1 subtracts dt, plays the action at speed 2 and swaps a non-horseback
        /// reload for act_reload_crossbow_horseback. Near the animation's end (progress above 0.95,
        /// or the mid-reload stage) it restarts that animation, so reloading loops until the timer
        /// runs out. For example, a 步枪 with the default 11 s loops through 11 s of reload time; dt
        /// spent outside a reload action does not count.
        /// </summary>
        public void ontick(float dt)
        {
            if (reloadtimer > 0)
            {
                if (shooter != null && shooter.IsActive())
                {

                    // The action on channel 1 picks the branch; a null action or any other action
                    // falls through to the loaded check below.
                    ActionIndexCache action = shooter.GetCurrentAction(1);
                    if (action != null && action.Name.Contains("act_reload_crossbow"))
                    {
                        reloadtimer -= dt;
                        shooter.SetCurrentActionSpeed(1, 2);
                        // Forcing the horseback variant means the next ticks take the branch
                        // below, where the loop is driven.
                        if (!action.Name.Contains("horseback"))
                        {

                            shooter.SetActionChannel(1, ActionIndexCache.Create("act_reload_crossbow_horseback"), false, 0UL, 0.0f, 0.2f, -0.2f, 0.4f, 0f, false, -0.2f, 0, true);
                        }
                        else
                        {
                            // After the first 10% of the animation, the pin of an assembled rifle
                            // returns to pinpos1.
                            if (shooter.GetCurrentActionProgress(1) > 0.1f)
                            {
                                if (gunType == GunType.步枪 || gunType == GunType.双管步枪)
                                {
                                    if (!usingmesh)
                                    {
                                        pin.SetLocalFrame(pinpos1);
                                    }
                                }
                            }


                            // body moves to its reload frame gunpos2 and the animation restarts;
                            // the pin of an assembled rifle moves to pinpos3.
                            if (shooter.GetCurrentActionProgress(1) > 0.95f || shooter.GetCurrentActionStage(1) == Agent.ActionStage.ReloadMidPhase)
                            {
                                body.SetLocalFrame(gunpos2);
                                shooter.SetActionChannel(1, ActionIndexCache.Create("act_reload_crossbow_horseback"), false, 0UL, 0.0f, 0.2f, -0.2f, 0.4f, 0f, false, -0.2f, 0, true);

                                if ((gunType == GunType.步枪 || gunType == GunType.双管步枪) && !usingmesh)
                                {

                                    pin.SetLocalFrame(pinpos3);
                                }
                            }


                        }
                    }
                    else if (gunhelper.isCrossbow(getRifle()) && gunhelper.getGunType(getRifle()) == gunType)
                    {
                        // Reached when no reload action is playing. If the matching rifle has ammo
                        // loaded, the gun returns to its ready frames and reloadtimer is cleared,
                        // which ends the reload early. With no ammo the timer is kept and waits
                        // for the next reload action.
                        MissionWeapon ammo = getRifle().AmmoWeapon;

                        if (!ammo.IsEmpty)
                        {
                            body.SetLocalFrame(gunpos1);
                            
                            if (gunType == GunType.步枪 || gunType == GunType.双管步枪)
                            {
                                if (!usingmesh)
                                {
                                   pin.SetLocalFrame(pinpos1);
                                }
                            }
                            reloadtimer = 0;
                        }
                    }

                }
            }
            else
            {
                // Once no reload is pending, body is put back in its ready frame on every tick.
                body.SetLocalFrame(gunpos1);
            }
        }
        /// <summary>
        /// Syncs the gun's visibility with what the agent holds. A wielded weapon of this gunType
        /// shows the gun and, when loaded, resets the pin; anything else, including empty hands,
        /// hides it. Does nothing for a null or inactive shooter.
        /// </summary>
        public void checkgun()
        {
            if (shooter != null && shooter.IsActive())
            {
                MissionWeapon wielded = shooter.WieldedWeapon;
            if (!wielded.IsEmpty && gunhelper.getGunType(shooter.WieldedWeapon) == gunType)
            {
                showgun();
                    MissionWeapon ammo = shooter.WieldedWeapon.AmmoWeapon;
                    if (!ammo.IsEmpty)
                    {

                        if (gunType == GunType.步枪 || gunType == GunType.双管步枪)
                        {
                            if (!usingmesh)
                            {
                                pin.SetLocalFrame(pinpos1);
                            }
                        }
                    }

            }
            else
            {

                hidegun();
            }
        }
        }
        /// <summary>
        /// Gives body and pin ShadowOnly|Final and gives all the mask All; hidegun applies the
        /// opposite pair, so each call leaves the two copies with opposite masks.
        /// </summary>
        public void showgun()
        {
            body.SetVisibilityMask(VisibilityMaskFlags.ShadowOnly | VisibilityMaskFlags.Final);
            if (gunType == GunType.步枪 || gunType == GunType.双管步枪)
            {
                if (!usingmesh)
                {
                    pin.SetVisibilityMask(VisibilityMaskFlags.ShadowOnly | VisibilityMaskFlags.Final);
                }
            }
            all.SetVisibilityMask(VisibilityMaskFlags.All);
        }
        public void hidegun()
        {
            body.SetVisibilityMask(VisibilityMaskFlags.All);
            if (gunType == GunType.步枪 || gunType == GunType.双管步枪)
            {
                if (!usingmesh)
                {
                    pin.SetVisibilityMask(VisibilityMaskFlags.All);
                }
            }
            all.SetVisibilityMask(VisibilityMaskFlags.ShadowOnly | VisibilityMaskFlags.Final);
        }
        /// <summary>
        /// Starts a shot. Picks the reload time for gunType (any other type leaves reloadtimer as
        /// it was), tilts the pin of an assembled rifle to pinpos2, and arms smoketimer (0.35 s)
        /// and firetimer (0.04 s). The muzzle systems and rings switch on at multiplier 2, and the
        /// light jumps to 100 at the on-foot or mounted position.
        /// </summary>
        public void openfire()
        {
            fired = true;
            if (gunType == GunType.步枪)
            {
                reloadtimer = Greloadtime;
                if (!usingmesh)
                {
                    pin.SetLocalFrame(pinpos2);
                }
            }
            else if (gunType == GunType.双管步枪)
            {
                reloadtimer = Breloadtime;
                if (!usingmesh)
                {
                    pin.SetLocalFrame(pinpos2);
                }
            }
            else if (gunType == GunType.三眼神铳)
            {
                reloadtimer = Hreloadtime;
            }
            else if (gunType == GunType.简易火铳)
            {
                reloadtimer = Sreloadtime;
            }

            smoketimer = 0.35f;
            firetimer = 0.04f;
            setFxsize(2);
            setsmokeFxsize(2);
            gunfire.SetEnable(true);
            spark.SetEnable(true);
            smoke.SetEnable(true);
            spark2.SetEnable(true);
            gunfire2.SetEnable(true);
            gunhelper.show(smokes);
            isfiring = true;
            light.Intensity = 100;
            if (shooter.MountAgent == null)
            {
                light.Frame = new MatrixFrame(Mat3.Identity, light_pos_onfoot);
            }
            else
            {
                light.Frame = new MatrixFrame(Mat3.Identity, light_pos_mount);
            }
            // For the player with dvMissionLogic.usingSlowmotion on, the reload becomes
            // reloadtimer / 12 + 1. The default 11 s of a 步枪 gives about 1.92 s, and the 2 s floor
            // gives about 1.17 s.
            if (shooter == Agent.Main&&dvMissionLogic.usingSlowmotion)
            {
                reloadtimer = reloadtimer /12+1;
            }
        }

        /// <summary>
        /// Per-frame effect timing; start must have run. For an active shooter it counts down
        /// smoketimer and, while isfiring, fades the light and counts down firetimer. For a missing
        /// or inactive shooter it turns every effect and the light off at once.
        /// </summary>
        public void update(float dt)
        {
            if (shooter != null && shooter.IsActive())
            {

                // The first two branches both subtract dt; the rings are hidden and fired cleared
                // on the frame where subtracting dt would reach zero or below. For example,
                // smoketimer 0.35 with dt 0.016 is decremented 21 times to 0.014 and hidden on the
                // 22nd frame.
                if (smoketimer - dt > 0.01f)
                {
                    smoketimer -= dt;

                }
                else if (smoketimer - dt <= 0.01f && smoketimer - dt > 0f)
                {
                    smoketimer -= dt;
                }
                else
                {
                    smoketimer = 0f;
                    gunhelper.hide(smokes);
                    if (fired)
                    {
                        fired = false;

                    }
                }
                if (isfiring)
                {
                    // The fade is per frame, not per second: 100 drops to 75, 50, 25 and then 0,
                    // so the flash lasts four updates whatever dt is.
                    if (light.Intensity > 25)
                    {
                        light.Intensity -= 25;
                    }
                    else
                    {
                        light.Intensity = 0;
                    }
                    // With firetimer 0.04 and dt 0.016, the systems run for two frames (0.024,
                    // then 0.008) and switch off on the third.
                    if (firetimer - dt > 0f)
                    {
                        firetimer -= dt;
                    }
                    else
                    {
                        firetimer = 0;
                        gunfire.SetEnable(false);
                        spark.SetEnable(false);
                        smoke.SetEnable(false);
                        gunfire2.SetEnable(false);
                        spark2.SetEnable(false);
                        isfiring = false;
                        light.Intensity = 0;
                        // cleanfx removes the systems and setsmokeRestart builds a disabled set
                        // with the rings shown, so the rings stay up until smoketimer expires on a
                        // later frame.
                        cleanfx();
                        setsmokeRestart();
                    }
                }
            }
            else
            {
                gunfire.SetEnable(false);
                spark.SetEnable(false);
                smoke.SetEnable(false);
                gunfire2.SetEnable(false);
                spark2.SetEnable(false);
                isfiring = false;
                gunhelper.hide(smokes);
                light.Intensity = 0;
            }
        }
        /// <summary>
        /// True when entity is this gun's shooter and the given type matches; the parameter gunType
        /// hides the field, hence this.gunType.
        /// </summary>
        public bool isgun(Agent entity,GunType gunType)
        {
            return entity == shooter&&gunType==this.gunType;
        }
        /// <summary>
        /// Matches on the agent alone, without checking the gun type.
        /// </summary>
        public bool hasgun(Agent entity)
        {
            return entity == shooter;
        }
    }

}
