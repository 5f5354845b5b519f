// Stand-in for the game's API (TaleWorlds.Engine): a renderer can't be had here, so meshes,
// particle systems, lights and entities only keep what is set on them, for a run to read. Every
// resource name gives a blank placeholder.
using System.Collections.Generic;
using TaleWorlds.Library;

namespace TaleWorlds.Engine
{
    [System.Flags]
    public enum VisibilityMaskFlags : uint
    {
        Final = 1,
        ShadowOnly = 2,
        All = 0xFFFFFFFF
    }

    public class Scene
    {
        public bool SlowMotionMode { get; set; }
        public float SlowMotionFactor { get; set; } = 1f;
    }

    public class Mesh
    {
        public string Name { get; }
        public MatrixFrame LocalFrame { get; private set; } = new MatrixFrame(Mat3.Identity, new Vec3());
        public VisibilityMaskFlags VisibilityMask { get; private set; } = VisibilityMaskFlags.All;
        public List<Mesh> Children { get; } = new List<Mesh>();

        Mesh(string name)
        {
            Name = name;
        }

        public static Mesh GetFromResource(string meshName) => new Mesh(meshName);

        public Mesh CreateCopy()
        {
            Mesh copy = new Mesh(Name) { LocalFrame = LocalFrame, VisibilityMask = VisibilityMask };
            foreach (Mesh child in Children)
            {
                copy.Children.Add(child.CreateCopy());
            }
            return copy;
        }

        public void SetLocalFrame(MatrixFrame frame)
        {
            LocalFrame = frame;
        }

        public void AddMesh(Mesh mesh, MatrixFrame frame)
        {
            mesh.LocalFrame = frame;
            Children.Add(mesh);
        }

        public void SetVisibilityMask(VisibilityMaskFlags mask)
        {
            VisibilityMask = mask;
        }
    }

    public class Skeleton
    {
        internal GameEntity Entity { get; }

        internal Skeleton(GameEntity entity)
        {
            Entity = entity;
        }
    }

    public class ParticleSystem
    {
        public string Name { get; }
        public bool Enabled { get; private set; } = true;
        public float EmissionRateMultiplier { get; private set; } = 1f;
        public MatrixFrame LocalFrame { get; private set; }

        ParticleSystem(string name, MatrixFrame frame)
        {
            Name = name;
            LocalFrame = frame;
        }

        /// <summary>The system joins the particle systems of the skeleton's entity.</summary>
        public static ParticleSystem CreateParticleSystemAttachedToBone(string systemName, Skeleton skeleton, sbyte boneIndex, ref MatrixFrame boneLocalFrame)
        {
            ParticleSystem system = new ParticleSystem(systemName, boneLocalFrame);
            skeleton.Entity.ParticleSystems.Add(system);
            return system;
        }

        public void SetEnable(bool value)
        {
            Enabled = value;
        }

        public void SetRuntimeEmissionRateMultiplier(float multiplier)
        {
            EmissionRateMultiplier = multiplier;
        }

        public void SetLocalFrame(ref MatrixFrame frame)
        {
            LocalFrame = frame;
        }
    }

    public class Light
    {
        public float Intensity { get; set; }
        public MatrixFrame Frame { get; set; }
        public bool ShadowEnabled { get; set; }
        public Vec3 LightColor { get; set; }
        public bool Disposed { get; private set; }

        /// <summary>
        /// The radius is ignored in this stub, while the game's point light is created with that
        /// radius.
        /// </summary>
        public static Light CreatePointLight(float lightRadius) => new Light();

        public void Dispose()
        {
            Disposed = true;
        }
    }

    public class GameEntity
    {
        /// <summary>Meshes by the bone they hang on.</summary>
        public List<KeyValuePair<sbyte, Mesh>> BoneMeshes { get; } = new List<KeyValuePair<sbyte, Mesh>>();
        public List<Light> Lights { get; } = new List<Light>();
        public List<ParticleSystem> ParticleSystems { get; } = new List<ParticleSystem>();

        public static GameEntity CreateEmpty(Scene scene, bool isModifiableFromEditor = true) => new GameEntity();

        public void AddMeshToBone(sbyte boneIndex, Mesh mesh)
        {
            BoneMeshes.Add(new KeyValuePair<sbyte, Mesh>(boneIndex, mesh));
        }

        public void AddLight(Light light)
        {
            Lights.Add(light);
        }

        public void RemoveAllParticleSystems()
        {
            ParticleSystems.Clear();
        }
    }
}
