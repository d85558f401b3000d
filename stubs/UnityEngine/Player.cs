// Stand-in for the Unity engine's player: loads the scene that the code built, runs frames at
// Application.targetFrameRate (60 when unset) and takes user input a line at a time between frames:
//   <GameObject> <value>   sets the control on that object: toggle on/off, slider number,
//                          dropdown index, input field text; a button is clicked
//   key <KeyCode> ...      these keys are down together for one frame
//   drag <GameObject> <dx> <dy>, press <GameObject>   pointer events, as a mouse sends them
//   wait <seconds>         frames go on meanwhile
//   show                   prints every active UI control with its state: the screen; an
//                          image also with its position, size and a vertical scale other than 1
//   quit                   also at the end of input
// `await` in a script comes back on the main thread between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        private static MainThreadContext _context;
        private static SynchronizationContext _previousContext;
        private static readonly Stopwatch _clock = new Stopwatch();
        private static double _nextFrame;

        /// <summary>
        /// Awake and OnEnable for the scene built so far.
        /// </summary>
        public static void Load()
        {
            _previousContext = SynchronizationContext.Current;
            _context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(_context);
            _clock.Restart();
            _nextFrame = 0;
            Engine.Load();
        }

        /// <summary>
        /// Runs the awaited continuations that came back, then one frame.
        /// </summary>
        public static void Frame()
        {
            _context.RunPending();
            Engine.Frame();
            Input._down.Clear();
        }

        /// <summary>
        /// Quits the scene and resets the engine for the next one.
        /// </summary>
        public static void Quit()
        {
            Engine.Quit();
            Microphone.End(null);
            PlayerPrefs.Close();
            AudioSettings.Reset(AudioSettings.Default);
            Application.targetFrameRate = -1;
            EventSystem.current = null;
            SynchronizationContext.SetSynchronizationContext(_previousContext);
        }

        /// <summary>
        /// Loads the scene, runs its first frame, then runs it with the input's lines and quits at `quit` or the input's end.
        /// </summary>
        public static void Run(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.Add(null);
            }) { IsBackground = true };

            Load();
            Step();
            reader.Start();
            while (!lines.TryTake(out string line) || (line != null && Execute(line)))
            {
                Step();
            }
            Quit();
        }

        /// <summary>
        /// Carries out one input line, then runs a frame; false for quit.
        /// </summary>
        public static bool Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            string rest = words.Length > 1 ? words[1] : "";
            if (words[0] == "quit") return false;
            if (words[0] == "wait")
            {
                double until = _clock.Elapsed.TotalSeconds + double.Parse(rest, CultureInfo.InvariantCulture);
                while (_clock.Elapsed.TotalSeconds < until) Step();
                return true;
            }
            try
            {
                Perform(words[0], rest);
            }
            catch (Exception e)
            {
                // As in Unity, a script's exception in an event is logged and the frames go on.
                Debug.LogException(e);
            }
            Step();
            return true;
        }

        private static void Perform(string command, string rest)
        {
            switch (command)
            {
                case "show":
                    Show(Console.Out);
                    break;
                case "key":
                    foreach (string key in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        Input._down.Add(Enum.Parse<KeyCode>(key));
                    }
                    break;
                case "drag":
                    string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var delta = new Vector2(float.Parse(args[1], CultureInfo.InvariantCulture), float.Parse(args[2], CultureInfo.InvariantCulture));
                    Send<IDragHandler>(args[0], h => h.OnDrag(new PointerEventData(EventSystem.current) { delta = delta }));
                    break;
                case "press":
                    Send<IPointerDownHandler>(rest, h => h.OnPointerDown(new PointerEventData(EventSystem.current)));
                    break;
                default:
                    SetControl(command, rest);
                    break;
            }
        }

        private static void Step()
        {
            Frame();
            _nextFrame += 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            double wait = _nextFrame - _clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            else _nextFrame = _clock.Elapsed.TotalSeconds;
        }

        private static GameObject Find(string name)
        {
            var found = Engine.FindObjects(typeof(Transform)).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
            if (found == null) Console.WriteLine("No active object named " + name);
            return found;
        }

        /// <summary>
        /// Sends a pointer event to the first object from this one up its parents that takes it.
        /// </summary>
        private static void Send<T>(string name, Action<T> send)
        {
            for (Transform t = Find(name)?.transform; t != null; t = t.parent)
            {
                var handlers = t.gameObject.GetComponents<T>().Where(h => ((Behaviour)(object)h).enabled).ToArray();
                if (handlers.Length == 0) continue;
                foreach (T h in handlers) send(h);
                return;
            }
        }

        private static void SetControl(string name, string value)
        {
            GameObject go = Find(name);
            Selectable control = go?.GetComponent<Selectable>();
            if (go == null) return;
            if (control == null || !control.isActiveAndEnabled || !control.IsInteractable())
            {
                Console.WriteLine(name + " does not take input");
                return;
            }
            switch (control)
            {
                case Toggle toggle:
                    toggle.isOn = value == "on" || value == "true" || value == "1";
                    break;
                case Slider slider:
                    slider.value = float.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case Scrollbar scrollbar:
                    scrollbar.value = float.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case Dropdown dropdown:
                    dropdown.value = int.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case InputField field:
                    field.text = value;
                    break;
                case Button button:
                    button.onClick.Invoke();
                    break;
            }
        }

        /// <summary>
        /// One line per active control and label, in hierarchy order.
        /// </summary>
        public static void Show(TextWriter output)
        {
            foreach (Component c in Engine.FindObjects(typeof(Behaviour)).OrderBy(c => c.transform, HierarchyOrder.Instance))
            {
                string state = c switch
                {
                    Toggle t => t.isOn ? "on" : "off",
                    Slider s => string.Format(CultureInfo.InvariantCulture, "{0:F2} ({1:G}..{2:G})", s.value, s.minValue, s.maxValue),
                    Scrollbar s => s.value.ToString("F2", CultureInfo.InvariantCulture),
                    Dropdown d => d.value + " \"" + (d.value < d.options.Count ? d.options[d.value].text : "") + "\" of ["
                        + string.Join(", ", d.options.Select(o => o.text)) + "]",
                    InputField f => quote(f.text),
                    Button _ => "",
                    Text t => quote(t.text) + " " + t.color,
                    TextMeshProUGUI t => quote(t.text) + " " + t.color,
                    Image i => i.color + " at " + (Vector2)i.transform.position + " size " + i.rectTransform.sizeDelta
                        + (i.transform.localScale.y != 1 ? " scale " + i.transform.localScale.y.ToString("F2", CultureInfo.InvariantCulture) : ""),
                    _ => null,
                };
                if (state == null) continue;
                bool locked = c is Selectable sel && (!sel.IsInteractable() || !sel.enabled);
                bool selected = c is Selectable && c.gameObject == EventSystem.current?.currentSelectedGameObject;
                output.WriteLine(c.GetType().Name + " " + c.name + ": " + state + (locked ? " (locked)" : "") + (selected ? " (selected)" : ""));
            }
        }

        /// <summary>
        /// Quoted on one line: a line break shows as \n.
        /// </summary>
        private static string quote(string text)
        {
            return "\"" + text.Replace("\n", "\\n") + "\"";
        }

        private sealed class HierarchyOrder : System.Collections.Generic.IComparer<Transform>
        {
            internal static readonly HierarchyOrder Instance = new HierarchyOrder();

            public int Compare(Transform x, Transform y)
            {
                var px = path(x);
                var py = path(y);
                for (int i = 0; i < Math.Min(px.Length, py.Length); i++)
                {
                    if (px[i] != py[i]) return px[i].CompareTo(py[i]);
                }
                return px.Length.CompareTo(py.Length);
            }

            private static int[] path(Transform t)
            {
                return t == null ? new int[0] : path(t.parent).Append(t.GetSiblingIndex()).ToArray();
            }
        }

        /// <summary>
        /// Continuations posted from other threads wait here until the next frame.
        /// </summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Enqueue((d, state));
            }

            internal void RunPending()
            {
                int count = _queue.Count;
                while (count-- > 0 && _queue.TryDequeue(out var item))
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
