// Stand-in for Unity's plain data parts: vectors, random numbers, logging, physics bodies, renderers,
// materials and shaders, lights, animators, scriptable objects and the UI text.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0f, 0f, 0f); }
        }

        public static Vector3 up
        {
            get { return new Vector3(0f, 1f, 0f); }
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static Quaternion identity
        {
            get { return new Quaternion { w = 1f }; }
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            double cx = Math.Cos(x * Math.PI / 360), sx = Math.Sin(x * Math.PI / 360);
            double cy = Math.Cos(y * Math.PI / 360), sy = Math.Sin(y * Math.PI / 360);
            double cz = Math.Cos(z * Math.PI / 360), sz = Math.Sin(z * Math.PI / 360);
            return new Quaternion
            {
                w = (float)(cx * cy * cz + sx * sy * sz),
                x = (float)(sx * cy * cz + cx * sy * sz),
                y = (float)(cx * sy * cz - sx * cy * sz),
                z = (float)(cx * cy * sz - sx * sy * cz)
            };
        }
    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static void InitState(int seed)
        {
            s_random = new System.Random(seed);
        }

        public static int Range(int min, int max)
        {
            return max <= min ? min : s_random.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            return min + (float)s_random.NextDouble() * (max - min);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do
                {
                    v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                }
                while (v.magnitude > 1f);
                return v;
            }
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static float Clamp(float value, float min, float max)
        {
            // Math.Clamp throws when min is greater than max; Unity's Mathf.Clamp does not throw.
            return Math.Clamp(value, min, max);
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 velocity;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
    }

    public class Collider : Component
    {
    }

    public class MeshCollider : Collider
    {
        public bool convex;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        private Material m_instance;

        // Like Unity, the first use of .material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new Material(sharedMaterial);
                    sharedMaterial = m_instance;
                }
                return m_instance;
            }
        }

        public Material[] sharedMaterials
        {
            // This stub gives at most one material, the sharedMaterial; Unity returns every
            // material slot of the renderer.
            get { return sharedMaterial == null ? new Material[0] : new[] { sharedMaterial }; }
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        public Material()
        {
        }

        public Material(Material source)
        {
            if (source != null)
            {
                name = source.name + " (Instance)";
                shader = source.shader;
                mainTexture = source.mainTexture;
            }
        }

        public void SetFloat(string property, float value)
        {
            m_floats[property] = value;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_build = new Dictionary<string, Shader>();

        // The build's shader of that name: one instance a name.
        public static Shader Find(string name)
        {
            // Any name gives a shader here, made on first request; Unity's Shader.Find gives null
            // for a name not in the build.
            if (!s_build.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                s_build[name] = shader;
            }
            return shader;
        }
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Light : Behaviour
    {
        public float range;
        public float intensity;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();

        public void SetBool(string name, bool value)
        {
            m_parameters[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            m_parameters[name] = value;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }
}
