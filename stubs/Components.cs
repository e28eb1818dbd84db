// Stand-in for the Unity engine, not Unity itself: renderers, animator, audio, URP's 2D light, video and the
// application, keeping the state that the scripts set; nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public int sortingOrder;
        public Material sharedMaterial;
        Material instance;

        // The renderer's own copy of its shared material, made at first use; from then on it is the shared one.
        public Material material =>
            sharedMaterial == instance ? instance : (sharedMaterial = instance = new Material(sharedMaterial));
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = new Color(1, 1, 1, 1);
        public bool flipX;
    }

    public class Material
    {
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public Material() { }
        public Material(Material source) => ints = new Dictionary<string, int>(source.ints);
        public void SetInt(string name, int value) => ints[name] = value;
        public int GetInt(string name) => ints.GetValueOrDefault(name);
    }

    // Keeps the parameters it is given; clips are not played (the host stands in where a clip calls a method).
    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public float speed = 1;
        /// <summary>
        /// Does nothing here; in Unity it puts the animator into playback mode.
        /// </summary>
        public void StartPlayback() { }
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value ? 1 : 0;
        public void SetTrigger(string name) => SetBool(name, true);
        public float GetFloat(string name) => parameters.GetValueOrDefault(name);
        public bool GetBool(string name) => GetFloat(name) != 0;
    }

    public class AudioSource : Behaviour
    {
        float m_volume = 1;
        public float volume { get => m_volume; set => m_volume = Mathf.Clamp01(value); }
        // Set by Play; the host clears it when it has shown the sound.
        public bool isPlaying;
        public void Play() => isPlaying = true;
    }

    public enum TransparencySortMode { Default, CustomAxis }

    public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// A fixed path in this stub, where Unity's depends on the platform and on where the game
        /// is installed.
        /// </summary>
        public static string streamingAssetsPath => "Assets/StreamingAssets";
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
    }
}

namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
        public static TransparencySortMode transparencySortMode;
        public static Vector3 transparencySortAxis = new Vector3(0, 0, 1);
    }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    public class Light2D : Behaviour
    {
        public Color color = new Color(1, 1, 1, 1);
        public float intensity = 1;
    }
}

// Namespaces that the scripts import and use nothing of.
namespace UnityEngine.Rendering.Universal { public static class UniversalRenderPipeline { } }
namespace UnityEngine.Events { public delegate void UnityAction(); }

namespace UnityEngine.Video
{
    // Plays on awake (as the game's players are set to), or on Play(), for the host-set length of its clip, then
    // raises loopPointReached.
    public class VideoPlayer : Behaviour
    {
        public string url;
        public double length, time;
        public bool isPlaying;
        public event Action<VideoPlayer> loopPointReached;

        public void Play() => isPlaying = true;

        void Awake() => Play();

        void Update()
        {
            if (isPlaying && (time += Time.deltaTime) >= length)
            {
                isPlaying = false;
                loopPointReached?.Invoke(this);
            }
        }
    }
}
