// Stand-in for the Unity engine (UnityEngine.Application, Input, KeyCode, Camera, Animator).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Frames per second of the player loop; -1 (unset) means 60.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
    }

    public enum KeyCode
    {
        Tab = 9,
        F1 = 282,
        RightShift = 303,
        LeftShift = 304,
    }

    /// <summary>
    /// Keys that the player presses stay down for one frame.
    /// </summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return _down.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return _down.Contains(key);
        }
    }

    public class Camera : Behaviour
    {
        [SerializeField] private Color _backgroundColor;

        public Color backgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }

        /// <summary>
        /// The first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
        }
    }

    /// <summary>
    /// No animation here: parameters are taken and dropped.
    /// </summary>
    public class Animator : Behaviour
    {
        public void SetBool(string name, bool value)
        {
        }
    }
}
