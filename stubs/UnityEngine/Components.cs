// Stand-in for the engine's plain components, assets and services (UnityEngine, UnityEngine.Audio,
// UnityEngine.SceneManagement): animation states, sound, light, camera, meshes, sprites, text assets,
// render and quality settings, the application and keyboard input. It draws and plays nothing; it
// keeps the values the game reads. Not the engine; written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Mesh : Object { }
    public class Sprite : Object { }
    public class AnimationClip : Object { public float length; }
    public class AudioClip : Object { public float length; }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class MeshFilter : Component { public Mesh mesh; }
    public class Camera : Behaviour { }
    public class Light : Behaviour { public Color color = Color.white; }

    [Serializable]
    public class AnimationState
    {
        public string name;
        public float speed = 1, time, length;
        internal bool exists;
        /// <summary>A state the animation lacks converts to false.</summary>
        public static implicit operator bool(AnimationState state) => state != null && state.exists;
    }

    public class Animation : Behaviour
    {
        public List<AnimationState> states = new List<AnimationState>();
        public string playing;

        /// <summary>
        /// A missing state gives a new non-existent state here, where Unity gives null.
        /// </summary>
        public AnimationState this[string name] => states.Find(s => s.name == name) ?? new AnimationState { name = name };

        public void AddClip(AnimationClip clip, string newName)
        {
            states.Add(new AnimationState { name = newName, length = clip.length, exists = true });
        }

        public bool Play() => states.Count > 0 && Play(states[0].name);
        public bool Play(string name)
        {
            if (!this[name]) return false;
            playing = name;
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        /// <summary>
        /// Plays nothing in this stub, unlike Unity, which starts the clip.
        /// </summary>
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
    }

    public static class RenderSettings
    {
        public static Color ambientLight = Color.black;
        public static float ambientIntensity = 1;
    }

    public static class QualitySettings
    {
        static int level;
        /// <summary>
        /// The second argument is ignored here; Unity uses it to decide whether expensive changes
        /// apply at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
        public static int GetQualityLevel() => level;
    }

    public static class Application
    {
        /// <summary>The folder of the built game.</summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>
        /// Always false in this stub; Unity gives true inside the Editor.
        /// </summary>
        public static bool isEditor => false;
        public static void OpenURL(string url) { Console.WriteLine(url); }
        public static void Quit() { Engine.quit = true; }
    }

    /// <summary>Keys the host presses, each held for one frame.</summary>
    public static class Input
    {
        static HashSet<string> next = new HashSet<string>(), held = new HashSet<string>();

        public static void Press(string key) { next.Add(key); }
        internal static void BeginFrame() { held = next; next = new HashSet<string>(); }
        internal static void EndFrame() { held.Clear(); }
        internal static void Clear() { next.Clear(); held.Clear(); }

        public static bool GetKeyDown(string name) => held.Contains(name);

        public static float GetAxisRaw(string axisName)
        {
            bool vertical = axisName == "Vertical";
            float value = 0;
            if (held.Contains(vertical ? "w" : "d") || held.Contains(vertical ? "up" : "right")) value += 1;
            if (held.Contains(vertical ? "s" : "a") || held.Contains(vertical ? "down" : "left")) value -= 1;
            return value;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Any name is stored and true returned here, unlike Unity, which returns false for a
        /// parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
        /// <summary>Takes effect at the end of the frame, through the builder the host registered.</summary>
        public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }
    }
}
