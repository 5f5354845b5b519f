// Stand-in for the game's API (TaleWorlds.Library): the vector and frame math the mod calls.
using System;

namespace TaleWorlds.Library
{
    public struct Vec2
    {
        public float x;
        public float y;

        public Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vec2 operator +(Vec2 a, Vec2 b) => new Vec2(a.x + b.x, a.y + b.y);
        public static Vec2 operator -(Vec2 a) => new Vec2(-a.x, -a.y);
        public static Vec2 operator *(Vec2 a, float f) => new Vec2(a.x * f, a.y * f);
    }

    public struct Vec3
    {
        public float x;
        public float y;
        public float z;

        public Vec3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.x + b.x, a.y + b.y, a.z + b.z);

        public float Distance(Vec3 v)
        {
            float dx = x - v.x, dy = y - v.y, dz = z - v.z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    /// <summary>Rows s, f and u of a rotation.</summary>
    public struct Mat3
    {
        public Vec3 s;
        public Vec3 f;
        public Vec3 u;

        public Mat3(Vec3 s, Vec3 f, Vec3 u)
        {
            this.s = s;
            this.f = f;
            this.u = u;
        }

        public static Mat3 Identity => new Mat3(new Vec3(1, 0, 0), new Vec3(0, 1, 0), new Vec3(0, 0, 1));
    }

    public struct MatrixFrame
    {
        public Mat3 rotation;
        public Vec3 origin;

        public MatrixFrame(Mat3 rotation, Vec3 origin)
        {
            this.rotation = rotation;
            this.origin = origin;
        }

        /// <summary>Turns the rotation by radians about a unit axis (Rodrigues' formula).</summary>
        public void Rotate(float radians, Vec3 axis)
        {
            rotation = new Mat3(Turn(rotation.s, radians, axis), Turn(rotation.f, radians, axis), Turn(rotation.u, radians, axis));
        }

        static Vec3 Turn(Vec3 v, float a, Vec3 k)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            float dot = k.x * v.x + k.y * v.y + k.z * v.z;
            Vec3 cross = new Vec3(k.y * v.z - k.z * v.y, k.z * v.x - k.x * v.z, k.x * v.y - k.y * v.x);
            return new Vec3(v.x * c + cross.x * s + k.x * dot * (1 - c),
                            v.y * c + cross.y * s + k.y * dot * (1 - c),
                            v.z * c + cross.z * s + k.z * dot * (1 - c));
        }
    }
}
