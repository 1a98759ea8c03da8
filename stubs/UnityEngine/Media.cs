// Stand-in for the Unity engine (not Unity's code): lights, audio, animator, renderers, materials, UI and assets.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float colorTemperature { get; set; } = 6570f;
        public bool useColorTemperature { get; set; }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Animator : Behaviour
    {
        private readonly HashSet<string> triggers = new HashSet<string>();

        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        public bool GetBool(string name) => triggers.Contains(name);
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static Shader Find(string name) => new Shader { name = name };
    }

    // A material holds the colours set on it; HasProperty tells which are set.
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader) { name = shader?.name; }
        public Material(Material source) { name = source.name + " (Instance)"; colors = new Dictionary<string, Color>(source.colors); }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string name) => colors.ContainsKey(name);
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public void Clear() => floats.Clear();
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out var v) ? v : 0f;

        internal void CopyTo(MaterialPropertyBlock dest)
        {
            dest.floats.Clear();
            foreach (var p in floats) dest.floats[p.Key] = p.Value;
        }
    }

    public class Renderer : Component
    {
        private Material instance;
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        public Material sharedMaterial { get; set; }

        // Cloned from the shared material on first use, so changes stay on this renderer.
        public Material material
        {
            get
            {
                if (instance == null && sharedMaterial != null) sharedMaterial = instance = new Material(sharedMaterial);
                return instance;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyTo(block);
        public void GetPropertyBlock(MaterialPropertyBlock dest) => block.CopyTo(dest);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class Sprite : Object { }

    public class Texture2D : Object { }

    // Draws nothing: there is no editor here.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    // Named by Health's using directive; no member of it is called.
    public static class SceneManager { }
}
