/*
 * Stand-in for the Unity engine (UnityEngine): plain objects, transforms and math with only the
 * members that the mod and the example host call. No rendering, physics or scene loading.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    /// <summary>Every GameObject made is kept, so that Find can look it up by name.</summary>
    public class GameObject : Object
    {
        private static readonly List<GameObject> _all = new();

        public Transform transform { get; } = new();

        public GameObject(string name)
        {
            this.name = name;
            _all.Add(this);
        }

        /// <summary>
        /// Searches every GameObject ever made for an exact name; Unity's Find returns only active
        /// objects and also accepts a path.
        /// </summary>
        public static GameObject Find(string name) => _all.Find(o => o.name == name);
    }

    public class Component : Object
    {
        private Transform _transform;

        /// <summary>
        /// Each component lazily makes its own Transform; in Unity all components on a GameObject
        /// share that object's one transform.
        /// </summary>
        public Transform transform => _transform ??= this as Transform ?? new Transform();
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Material : Object
    {
        public Material(string name) => this.name = name;
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class CapsuleCollider : Component
    {
        public float height;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator Vector3(Vector4 v) => new(v.x, v.y, v.z);
    }

    /// <summary>Sixteen values held by value, indexed [row, column]; column 3 is the translation.</summary>
    public struct Matrix4x4
    {
        private System.Numerics.Matrix4x4 _m;

        public float this[int row, int column]
        {
            get => _m[row, column];
            set => _m[row, column] = value;
        }

        public Vector4 GetColumn(int column) => new(_m[0, column], _m[1, column], _m[2, column], _m[3, column]);

        public static Matrix4x4 Translate(Vector3 v)
        {
            var m = new Matrix4x4 { _m = System.Numerics.Matrix4x4.Identity };
            m[0, 3] = v.x;
            m[1, 3] = v.y;
            m[2, 3] = v.z;
            return m;
        }
    }

    public static class Mathf
    {
        public const float PI = System.MathF.PI;

        public static float Sin(float f) => System.MathF.Sin(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
    }

    public static class Random
    {
        private static readonly System.Random _random = new();

        /// <summary>
        /// Never returns max, unlike Unity's float Range, which includes it.
        /// </summary>
        public static float Range(float min, float max) => min + (float)_random.NextDouble() * (max - min);
    }
}
