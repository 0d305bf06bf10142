// Plain stand-in of the Unity engine's meshes, renderers, sound and screen: no renderer and no sound out; no Unity code.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];

        // Normals only serve the renderer, which the stand-in doesn't have.
        public void RecalculateNormals()
        {
        }
    }

    public class Material : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class Camera : Behaviour
    {
    }

    public class AudioClip : Object
    {
        public float length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            Destroy(go, clip.length);
        }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        // A fixed display list: 1920 x 1080 stands at two refresh rates.
        public static Resolution[] resolutions =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 144 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 }
        };
        public static int width = 1920, height = 1080;
        public static bool fullScreen = true;

        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            fullScreen = full;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T>
    {
        System.Action<T> calls;
        public void AddListener(System.Action<T> call) => calls += call;
        public void Invoke(T value) => calls?.Invoke(value);
    }
}
