// The start: plays the engine's part for the game's scripts. It loads the first scene, runs the
// frames in real time and takes the user's taps as typed commands, one a line.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using EngineHost;
using UnityEngine;
using UnityEngine.UI;

namespace DalnolinPlayer
{
    /// <summary>
    /// Main sends every engine change report into a queue, reads typed lines on a background
    /// thread, and loops until quit. Each pass runs one pending command and then Settle, or else
    /// one real-time frame when no line is waiting. Flush prints the queued reports after every
    /// pass.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Engine.Changed handlers only enqueue here, and Flush alone drains it, so reports raised
        /// inside a frame are printed between frames rather than in the middle of one.
        /// </summary>
        private static readonly ConcurrentQueue<string> changes = new ConcurrentQueue<string>();

        public static int Main()
        {
            Engine.Changed += what => changes.Enqueue(what);
            var lines = new BlockingCollection<string>();
            // Console.ReadLine blocks, so it runs on its own thread; that lets the main loop keep
            // stepping frames while nothing is typed. IsBackground lets the process exit while
            // this thread is still blocked in ReadLine.
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                // End of input (ReadLine gives null) marks the collection complete, which is what
                // lets the main loop's IsCompleted branch end the run.
                lines.CompleteAdding();
            }) { IsBackground = true };

            Console.WriteLine("Dalnolin player. Commands: show, tap METHOD [ARG], click PATH, type PATH TEXT, slide PATH VALUE, key KEY, wait SECONDS, buy PRODUCT, quit");
            PlayerPrefs.Open(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dalnolin", "PlayerPrefs.json"));
            // The first scene is opened and settled, with its reports flushed, before any typed
            // line is taken, so the first command sees a loaded scene.
            Host.Open(SceneTable.FirstScene);
            Host.Settle(true);
            Flush();
            reader.Start();

            while (!Engine.QuitRequested)
            {
                // A zero timeout never blocks: with no line ready the loop falls through to the
                // idle frame below.
                if (lines.TryTake(out string line, 0))
                {
                    // With piped input the terminal shows no command, so it is echoed to keep the
                    // transcript readable.
                    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                    string error = Commands.Run(line, true);
                    if (error != null) Console.WriteLine("error: " + error);
                    // Settle runs frames until no web request is pending for 10 frames in a row,
                    // or 20 seconds pass. The next command therefore starts only after this one's
                    // effects have played out.
                    Host.Settle(true);
                }
                else if (lines.IsCompleted)
                {
                    // The loop reaches this only after every line has been taken, so a piped
                    // script ends once its last command has settled.
                    break;
                }
                else
                {
                    // Host.Frame sleeps 15 ms in real time, which keeps this idle branch from
                    // spinning the processor.
                    Host.Frame(true);
                }
                Flush();
            }
            Flush();
            return 0;
        }

        /// <summary>
        /// Consecutive identical reports collapse into one: "a, a, b, a" prints a, b, a. previous
        /// starts at null on each call, so a report repeated across two flushes prints twice.
        /// </summary>
        private static void Flush()
        {
            string previous = null;
            while (changes.TryDequeue(out string what))
            {
                if (what != previous) Console.WriteLine("  " + what);
                previous = what;
            }
        }
    }

    /// <summary>The typed commands: a user's taps, keys and typing, as the scene's buttons would pass them on.</summary>
    public static class Commands
    {
        /// <summary>Runs one command line; gives a one-line error, or null.</summary>
        public static string Run(string line, bool realTime)
        {
            // The line splits into at most two parts, the command word and the untouched rest.
            // "type Panel/Name Bob Smith" keeps "Panel/Name Bob Smith" as rest. A blank line gives
            // no words and is ignored.
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return null;
            string rest = words.Length > 1 ? words[1] : "";
            try
            {
                switch (words[0])
                {
                    case "show": Show(); return null;
                    case "tap": return Tap(rest);
                    case "click": return Click(rest);
                    case "type": return Type(rest);
                    case "slide": return Slide(rest);
                    case "key": return Key(rest, realTime);
                    case "wait":
                        // Invariant culture makes "0.5" parse the same whatever the machine's
                        // locale is.
                        if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) return "wait takes a number of seconds";
                        Host.Wait(seconds, realTime);
                        return null;
                    case "buy": SIS.IAPManager.PurchaseProduct(rest.Trim()); return null;
                    // Setting the flag ends Settle, Wait and the main loop at their next check.
                    case "quit": Engine.QuitRequested = true; return null;
                    default: return "unknown command '" + words[0] + "'";
                }
            }
            catch (TargetInvocationException e)
            {
                // Script code invoked through reflection (Tap, or a click's listeners if they go
                // through reflection) throws wrapped in TargetInvocationException. That exception
                // is reported as a log line and the command counts as done. Other exceptions, such
                // as a bad argument format in Tap's conversion, are not caught here.
                Engine.LogException(e.InnerException);
                return null;
            }
        }

        private static bool OnScreen(GameObject go)
        {
            Vector3 p = go.transform.position;
            // The world position is compared, so an object parked at x = 3000, or one whose parent
            // is, counts as off screen and is left out of show.
            return Math.Abs(p.x) < 2000 && Math.Abs(p.y) < 2000;
        }

        /// <summary>A path as `show` prints it: a child's name, or its index where siblings share it.</summary>
        public static string PathOf(GameObject go)
        {
            var parts = new List<string>();
            // The loop walks from the object up to its root and inserts each part at the front. A
            // name shared by siblings becomes that child's index, so two children "Item" under
            // "List" print as "List/0" and "List/1". The root has no parent and always prints by
            // name.
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                Transform parent = t.parent;
                bool shared = parent != null && parent.Cast<Transform>().Count(c => c.name == t.name) > 1;
                parts.Insert(0, shared ? parent.Cast<Transform>().ToList().IndexOf(t).ToString() : t.name);
            }
            return string.Join("/", parts);
        }

        /// <summary>Every active object on screen with its text, by path.</summary>
        public static void Show()
        {
            Console.WriteLine("scene " + Engine.ActiveScene);
            foreach (GameObject go in Engine.Live.Where(g => g.activeInHierarchy && OnScreen(g)))
            {
                // Each object prints its first enabled non-empty Text, else an input field's text
                // in brackets. A button adds its state: a button with no text prints just
                // "(button)" after trimming. Objects with none of these are skipped.
                var text = go.GetComponents<Text>().FirstOrDefault(t => t.enabled && t.text != "");
                var input = go.GetComponents<InputField>().FirstOrDefault();
                var button = go.GetComponents<Button>().FirstOrDefault();
                string line = text != null ? text.text : input != null ? "[" + input.text + "]" : null;
                if (button != null) line = (line ?? "") + (button.interactable ? " (button)" : " (button, disabled)");
                if (line != null) Console.WriteLine("  " + PathOf(go) + ": " + line.Trim());
            }
        }

        /// <summary>The object at a path, without making one: names, or a number for that child.</summary>
        public static GameObject Resolve(string path)
        {
            string[] parts = path.Trim().Split('/');
            // The first part may match any live object, not only a root. Roots are preferred, then
            // active ones, so "Panel" picks a root Panel over a nested one.
            GameObject current = Engine.Live.Where(g => g.name == parts[0]).OrderBy(g => g.transform.parent == null ? 0 : 1).ThenByDescending(g => g.activeInHierarchy).FirstOrDefault();
            foreach (string part in parts.Skip(1))
            {
                if (current == null) break;
                var children = current.transform.Cast<Transform>().ToList();
                // A numeric part is taken as an index only when no child is literally named that.
                // An index out of range gives null, and the path then resolves to null; unlike
                // GameObject.Find, nothing is created here.
                Transform next = int.TryParse(part, out int index) && !children.Any(c => c.name == part)
                    ? (index >= 0 && index < children.Count ? children[index] : null)
                    : children.FirstOrDefault(c => c.name == part);
                current = next?.gameObject;
            }
            return current;
        }

        private static string Tap(string rest)
        {
            string[] words = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "tap takes a method name";
            // Active objects are searched in the engine's creation order. Only the first public
            // method whose name and parameter count (one with an argument, none without) match is
            // called, even if several scripts have one.
            foreach (var behaviour in Engine.Live.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<MonoBehaviour>()))
            {
                MethodInfo method = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == words[0] && m.GetParameters().Length == (words.Length > 1 ? 1 : 0));
                if (method == null) continue;
                object[] args = words.Length > 1
                    ? new[] { Convert.ChangeType(words[1], method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) }
                    : new object[0];
                object result = method.Invoke(behaviour, args);
                // Invoking an iterator method runs none of its body, so the returned routine is
                // started as a coroutine on the same behaviour.
                if (result is IEnumerator routine) behaviour.StartCoroutine(routine);
                return null;
            }
            return "no script in scene " + Engine.ActiveScene + " has a public method '" + words[0] + "'";
        }

        private static string Click(string path)
        {
            GameObject go = Resolve(path);
            if (go == null || !go.activeInHierarchy) return "no object at '" + path + "'";
            Button button = go.GetComponents<Button>().FirstOrDefault();
            if (button == null) return "'" + path + "' is not a button";
            // Both flags are checked, since either one blocks a real tap. onClick is then invoked
            // directly.
            if (!button.interactable || !button.enabled) return "'" + path + "' is disabled";
            button.onClick.Invoke();
            return null;
        }

        private static string Type(string rest)
        {
            string[] words = rest.Split(' ', 2);
            GameObject go = Resolve(words[0]);
            InputField field = go?.GetComponents<InputField>().FirstOrDefault();
            // An input field shows what is typed in its Text child, which a script may read by name
            // (Clans: NameInput_Text, SearchInput_Text); the scene holds that child from the start.
            if (field == null && words[0].EndsWith("Input_Text"))
            {
                // GameObject.Find creates any missing part of the path, so this branch does not
                // fail on an absent object. No text after the path clears the Text.
                GameObject.Find(words[0]).GetComponent<Text>().text = words.Length > 1 ? words[1] : "";
                return null;
            }
            if (field == null) return "no input field at '" + words[0] + "'";
            field.Select();
            field.text = words.Length > 1 ? words[1] : "";
            return null;
        }

        private static string Slide(string rest)
        {
            string[] words = rest.Split(' ', 2);
            Slider slider = Resolve(words[0])?.GetComponents<Slider>().FirstOrDefault();
            if (slider == null) return "no slider at '" + words[0] + "'";
            if (words.Length < 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) return "slide takes a value";
            slider.value = value;
            return null;
        }

        private static string Key(string rest, bool realTime)
        {
            var keys = new List<KeyCode>();
            foreach (string name in rest.Split('+'))
            {
                // "key LeftControl+S": each name must match a KeyCode exactly, case included. An
                // empty rest gives one empty name and the error "unknown key ''".
                if (!Enum.TryParse(name.Trim(), out KeyCode key)) return "unknown key '" + name + "'";
                keys.Add(key);
            }
            // All keys but the last are held and the last is pressed, for one frame only. A
            // script's Update therefore sees the combination exactly once before both sets are
            // cleared.
            foreach (var key in keys.Take(keys.Count - 1)) Input.Held.Add(key);
            Input.Down.Add(keys.Last());
            Host.Frame(realTime);
            Input.Down.Clear();
            Input.Held.Clear();
            return null;
        }
    }
}
