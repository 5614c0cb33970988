// The host: does what the Unity player does for a build. It registers the scenes, mounts the feed
// replacement for the feed's host, boots StartupScene and runs the command loop, one command a
// line, printing what the app logs, each line with its game time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ControllerSelection;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
    /// <summary>
    /// Drives one run of the app from text. Launch resets engine and static state, registers the
    /// scenes and boots StartupScene; RunCommands then feeds each input line to Execute. Resolve
    /// and Tree share one path syntax, so a name printed by the tree command, with its #N suffix,
    /// can be given straight back to click, enter, exit or tree.
    /// </summary>
    public static class Host
    {
        /// <summary>Starts a new run of the app, as a launch of the build does.</summary>
        public static void Launch(string dataDir, bool offline = false, string deeplink = null, bool gaze = false)
        {
            // Engine and statics are reset before any setting below is written, so a static that
            // lives in the scanned assembly is first put back to its launch value and only then
            // set for this run.
            Engine.Reset();
            // Only the assembly that holds HomeSceneController is scanned; statics of other
            // assemblies are left as the previous run left them.
            ResetStatics(typeof(HomeSceneController).Assembly);

            // The path is made absolute, so a relative dataDir such as "run1" becomes "<working
            // dir>/run1/files". CreateDirectory also succeeds when the folder already exists, as
            // it does when a later run reuses the same dataDir.
            Application.persistentDataPath = Path.Combine(Path.GetFullPath(dataDir), "files");
            Directory.CreateDirectory(Application.persistentDataPath);
            // Mounts the "feed" folder beside the host's binaries at FirebaseManager.baseURL.
            WWW.Mount(FirebaseManager.baseURL, Path.Combine(AppContext.BaseDirectory, "feed"));
            // Offline turns off both links; the network command passes Wi-Fi first and mobile data
            // second.
            if (offline) Network.Set(false, false);
            // With gaze no controller is reported as connected; otherwise the right tracked remote
            // is.
            OVRInput.connected = gaze ? OVRInput.Controller.None : OVRInput.Controller.RTrackedRemote;
            // A fresh launch intent each run keeps a previous run's deeplink out of this one; the
            // deeplink is stored as the "contentId" extra.
            StandIn.Android.Intent.launch = new StandIn.Android.Intent();
            if (deeplink != null) StandIn.Android.Intent.launch.extras["contentId"] = deeplink;

            // Scenes must be registered before Boot, which starts the first of them by name.
            Scenes.Register();
            Engine.Boot("StartupScene");
        }

        /// <summary>
        /// Snapshot of every settable static field, keyed by field, taken on the first call and
        /// written back on every call.
        /// </summary>
        static Dictionary<FieldInfo, object> initialStatics;

        /// <summary>A new process starts with every static as its initializer left it.</summary>
        static void ResetStatics(Assembly assembly)
        {
            // Only the first call reads values, so every later run restores the values seen at the
            // first launch.
            if (initialStatics == null)
            {
                initialStatics = new Dictionary<FieldInfo, object>();
                // Generic type definitions are skipped because a static field of an open generic
                // type cannot be read without type arguments.
                foreach (var type in assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
                    foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly) initialStatics[f] = f.GetValue(null);
            }
            // Only references are restored: an object that a static still points to and that was
            // changed in place keeps those changes. On the first call this writes back the values
            // just read.
            foreach (var kv in initialStatics) kv.Key.SetValue(null, kv.Value);
        }

        /// <summary>Runs commands until quit, the end of input or Application.Quit.</summary>
        public static void RunCommands(TextReader input)
        {
            string line;
            // QuitRequested is checked before each read, so a quit raised by the previous command
            // stops the loop without reading another line.
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with '#' are skipped and not echoed.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                // The echo comes first, so the log shows which command produced the lines after
                // it.
                Engine.Log("> " + line);
                if (line == "quit") break;
                // A failing command is logged and the loop goes on with the next line.
                try { Execute(line); }
                catch (Exception ex) { Engine.Log("command failed: " + ex.Message); }
            }
            // Reached on quit, end of input and Application.Quit alike, so preferences are saved
            // on each of these exits.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Runs one command. The line must hold at least one token: a line of only spaces leaves
        /// the array empty and a[0] throws. Arguments are space-separated; "wait 1.5" gives arg
        /// "1.5", and a command alone gives arg null.
        /// </summary>
        public static void Execute(string line)
        {
            string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Names may hold spaces, so an argument is the rest of the line.
            string arg = a.Length > 1 ? line.Substring(a[0].Length).Trim() : null;
            switch (a[0])
            {
                // Runs the engine for that many seconds of game time. A missing number makes Float
                // throw, which RunCommands reports as a failed command.
                case "wait": Engine.Run(Float(arg)); break;
                case "click":
                    float x, y, z;
                    // A click may end in a world position for the pointer tip. "click Canvas/Play
                    // 0 1.5 3" splits into five tokens; the last three parse, so the path is
                    // "Canvas/Play" and the tip moves to (0, 1.5, 3). A name whose last three
                    // words are numbers is read the same way.
                    if (a.Length >= 5 && Try(a[a.Length - 3], out x) && Try(a[a.Length - 2], out y) && Try(a[a.Length - 1], out z))
                    {
                        // Drops the command and the three numbers and rejoins with single spaces,
                        // so runs of spaces inside a name become one.
                        arg = string.Join(" ", a.Skip(1).Take(a.Length - 4));
                        var vis = UnityEngine.Object.FindObjectOfType<OVRPointerVisualizer>();
                        // Child 0 of the visualizer is PointerTip in the camera rig; with no
                        // visualizer in the scene the position is dropped and the click still goes
                        // ahead.
                        if (vis) vis.transform.GetChild(0).position = new Vector3(x, y, z);
                    }
                    Pointer(arg, EventTriggerType.PointerClick);
                    break;
                case "enter": Pointer(arg, EventTriggerType.PointerEnter); break;
                case "exit": Pointer(arg, EventTriggerType.PointerExit); break;
                case "key":
                    // Enum.Parse is case-sensitive here, so "Escape" works and "escape" fails. The
                    // single step that follows lets the engine process the press.
                    Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg));
                    Engine.Step();
                    break;
                case "tap":
                    // A tap is sent both as a touchpad single tap and as a Mouse0 press, so
                    // scripts reading either input see it.
                    OVRTouchpad.Raise(OVRTouchpad.TouchEvent.SingleTap);
                    Engine.PressKey(KeyCode.Mouse0);
                    Engine.Step();
                    break;
                case "swipe":
                    // Any word other than left or right throws before Raise runs, so nothing is
                    // sent. Unlike key and tap, no engine step follows.
                    OVRTouchpad.Raise(arg == "left" ? OVRTouchpad.TouchEvent.Left : arg == "right" ? OVRTouchpad.TouchEvent.Right : throw new ArgumentException("swipe left|right"));
                    break;
                case "look":
                    // Sets the main camera's yaw in degrees and zeroes its pitch and roll.
                    Camera.main.transform.eulerAngles = new Vector3(0, Float(arg), 0);
                    break;
                case "back": Back(); break;
                case "network":
                    switch (arg)
                    {
                        case "wifi": Network.Set(true, false); break;
                        case "data": Network.Set(false, true); break;
                        case "both": Network.Set(true, true); break;
                        case "none": Network.Set(false, false); break;
                        default: throw new ArgumentException("network wifi|data|both|none");
                    }
                    break;
                case "pause": Engine.ApplicationPause(true); break;
                case "resume": Engine.ApplicationPause(false); break;
                // The tree is written as one block to Engine.Out, not through Engine.Log.
                case "tree": Engine.Out.Write(Tree(arg)); break;
                default: throw new ArgumentException("unknown command " + a[0]);
            }
        }

        /// <summary>
        /// Both parse with the invariant culture, so "1.5" reads as one and a half under any system
        /// locale. Float throws on bad input; Try returns false.
        /// </summary>
        static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
        static bool Try(string s, out float f) { return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f); }

        static void Pointer(string path, EventTriggerType type)
        {
            GameObject go = Resolve(path) ?? throw new ArgumentException("no active object at " + path);
            // A dispatch nobody takes is logged, not thrown, so the run does not report it as a
            // failed command.
            if (EventTrigger.Dispatch(go, type, new BaseEventData()) == null)
                Engine.Log("pointer: nothing takes input at " + path);
        }

        /// <summary>The headset's back button: every platform menu hears the short press.</summary>
        static void Back()
        {
            // Every platform menu with a short-press handler is asked; each one returning false
            // logs that a quit dialog was shown. Menus without a handler are skipped.
            foreach (var menu in UnityEngine.Object.FindObjectsOfType<OVRPlatformMenu>())
                if (menu.OnShortPress != null && !menu.OnShortPress())
                    Engine.Log("system: quit dialog shown");
        }

        // ------------------------------------------------------------------ paths and tree

        static List<GameObject> Active(IEnumerable<GameObject> objects) { return objects.Where(o => o.activeSelf).ToList(); }
        /// <summary>
        /// Direct children in transform order, inactive ones included; callers filter with Active
        /// on activeSelf. Since traversal only goes down through active objects, the result matches
        /// what is active in the hierarchy.
        /// </summary>
        static IEnumerable<GameObject> Children(GameObject go) { return go.transform.Cast<Transform>().Select(t => t.gameObject); }

        /// <summary>Names joined by '/' from a root; Name#N is the N-th active sibling of that name.</summary>
        public static GameObject Resolve(string path)
        {
            // Lookup starts among the active root objects.
            List<GameObject> level = Active(Engine.Roots);
            GameObject found = null;
            foreach (string seg in path.Split('/'))
            {
                string name = seg;
                int n = 1, hash = seg.LastIndexOf('#');
                // "Button#2" gives name "Button" and n 2. A '#' at position 0 or a non-number
                // suffix keeps the whole segment as the name; the failed TryParse leaves n at 0,
                // and Skip of a count of zero or less takes the first match, as "#0" does too.
                if (hash > 0 && int.TryParse(seg.Substring(hash + 1), out n)) name = seg.Substring(0, hash);
                // Only active siblings are counted, so a #N index shifts as siblings are shown or
                // hidden.
                found = level.Where(o => o.name == name).Skip(n - 1).FirstOrDefault();
                // Any segment without a match makes the whole path unresolved.
                if (found == null) return null;
                level = Active(Children(found));
            }
            return found;
        }

        /// <summary>
        /// Without a path, the skybox line and every active root are printed; with one, only that
        /// object's subtree, or an exception when it is not found.
        /// </summary>
        public static string Tree(string path = null)
        {
            var sb = new StringBuilder();
            if (path == null)
            {
                sb.AppendLine("skybox: " + Describe(RenderSettings.skybox));
                Level(sb, Active(Engine.Roots), "");
            }
            else
            {
                GameObject go = Resolve(path) ?? throw new ArgumentException("no active object at " + path);
                Level(sb, new List<GameObject> { go }, "");
            }
            return sb.ToString();
        }

        static void Level(StringBuilder sb, List<GameObject> objects, string indent)
        {
            foreach (var go in objects)
            {
                string name = go.name;
                // A #N suffix is added only when the name repeats among the active objects of this
                // level, numbered from 1 in sibling order as Resolve counts them. The top of a
                // subtree is printed alone, so it never gets a suffix.
                if (objects.Count(o => o.name == go.name) > 1) name += "#" + (objects.Where(o => o.name == go.name).ToList().IndexOf(go) + 1);
                sb.Append(indent).Append(name).Append(Details(go)).AppendLine();
                // Each level is indented two more spaces than its parent.
                Level(sb, Active(Children(go)), indent + "  ");
            }
        }

        static string Describe(Material m)
        {
            if (m == null) return "none";
            return m.name + (m.mainTexture != null ? " tex=" + Describe(m.mainTexture) : "");
        }

        static string Describe(Texture t)
        {
            // An unnamed texture is shown by its format when it is a Texture2D, otherwise as
            // "texture"; a blank named "dummy" prints as "dummy 1x1".
            string name = t.name != "" ? t.name : t is Texture2D t2 ? t2.format.ToString() : "texture";
            return name + " " + t.width + "x" + t.height;
        }

        /// <summary>
        /// Each part is added only when it differs from a default, so a plain object prints its
        /// name alone; the leading space lets the result follow the name directly.
        /// </summary>
        static string Details(GameObject go)
        {
            var parts = new List<string>();
            // Component type names in the order GetComponents returns them, Transform left out.
            var names = go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name).ToList();
            if (names.Count > 0) parts.Add("[" + string.Join(",", names) + "]");
            Transform t = go.transform;
            if (t.localPosition != Vector3.zero) parts.Add("pos=" + t.localPosition);
            if (t.localEulerAngles != Vector3.zero) parts.Add("rot=" + t.localEulerAngles);
            if (t.localScale != Vector3.one) parts.Add("scale=" + t.localScale);
            var text = go.GetComponent<TMP_Text>();
            // Newlines are escaped so each object stays on one line.
            if (text != null) parts.Add("text=\"" + text.text.Replace("\n", "\\n") + "\" color=" + text.color);
            var r = go.GetComponent<Renderer>();
            if (r != null && r.sharedMaterial != null)
            {
                Material m = r.sharedMaterial;
                if (m.mainTexture != null) parts.Add("tex=" + Describe(m.mainTexture));
                parts.Add("color=" + m.color);
                // Every float set on the material, at most two decimals: the story panel's
                // _FullFade shows as "_FullFade=1", and 0.333 would show as 0.33.
                foreach (var f in m.Floats) parts.Add(f.Key + "=" + f.Value.ToString("0.##", CultureInfo.InvariantCulture));
                // A disabled renderer is reported only when it has a material.
                if (!r.enabled) parts.Add("hidden");
            }
            var raw = go.GetComponent<UnityEngine.UI.RawImage>();
            if (raw != null && raw.texture != null) parts.Add("tex=" + raw.texture.name);
            var audio = go.GetComponent<AudioSource>();
            if (audio != null) parts.Add((audio.isPlaying ? "playing" : "stopped") + " volume=" + audio.volume.ToString("0.##", CultureInfo.InvariantCulture));
            var img = go.GetComponent<UnityEngine.UI.Image>();
            if (img != null) parts.Add("fill=" + img.fillAmount.ToString("0.##", CultureInfo.InvariantCulture));
            // Only the first disabled Behaviour is named, even when several are disabled.
            var b = go.GetComponents<Behaviour>().FirstOrDefault(c => !c.enabled);
            if (b != null) parts.Add(b.GetType().Name + " disabled");
            return parts.Count == 0 ? "" : " " + string.Join(" ", parts);
        }
    }
}
