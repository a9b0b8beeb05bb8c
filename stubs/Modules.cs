// Stand-in for the Unity engine's UI, audio, events and scene modules, which these machines lack:
// only the members that the game's scripts in src/ and the example host call.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class InputField : Component
    {
        public string text = "";

        /// <summary>
        /// The field that typed text goes into.
        /// </summary>
        public static InputField selected { get; private set; }

        public void Select() => selected = this;
    }

    public class Button : Component
    {
        public bool interactable = true;
    }

    public class Slider : Component
    {
        float current;

        /// <summary>
        /// Told of each change of the value; a scene may wire it.
        /// </summary>
        public UnityAction onValueChanged;

        public float value
        {
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                onValueChanged?.Invoke();
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal static string pending;

        /// <summary>
        /// Replaces, once the frame ends, every object of the scene that is not kept on load with
        /// the named scene's.
        /// </summary>
        public static void LoadScene(string sceneName) => pending = sceneName;
    }
}
