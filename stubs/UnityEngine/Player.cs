// Stand-in for the Unity engine: the player loop that runs the scenes, frames and the input script,
// plain for this project (not Unity's code).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        internal const int FramesPerSecond = 30;
        private const float FrameTime = 1f / FramesPerSecond;

        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static Action<string> defaultScene;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> startPending = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroyQueue = new List<Object>();

        internal static List<DrawCall> frameDraws = new List<DrawCall>();
        private static List<DrawCall> lastDraws = new List<DrawCall>();
        internal static bool rendering;
        internal static bool quitRequested;
        internal static string pendingLevel;

        private static readonly Stopwatch clock = new Stopwatch();
        private static bool fast;
        private static float fixedAccumulator;

        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        // Input that the script gives one frame.
        private struct InputAction
        {
            internal EventType type;
            internal Vector2 guiPos;
            internal KeyCode key;
            internal char character;
        }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        public static void RegisterDefaultScene(Action<string> build) { defaultScene = build; }

        // Runs the scene `firstScene`, then the script (see DESIGN.md) line by line, then quits. Frames run at
        // 30 per second of real time unless UNITY_STANDIN_FAST=1.
        public static int Run(string firstScene, TextReader script)
        {
            Reset();
            LoadScene(firstScene);
            EndOfFrame();

            int lineNo = 0;
            string line;
            while (!quitRequested && script != null && (line = script.ReadLine()) != null)
            {
                lineNo++;
                string trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
                if (!RunCommand(trimmed))
                    Console.Error.WriteLine("script line " + lineNo + ": cannot read '" + line + "'");
            }
            Quit();
            return 0;
        }

        private static bool RunCommand(string line)
        {
            string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int a, b;
            float x, y;
            switch (p[0])
            {
                case "size":
                    if (p.Length != 3 || !int.TryParse(p[1], out a) || !int.TryParse(p[2], out b) || a <= 0 || b <= 0) return false;
                    Screen.w = a;
                    Screen.h = b;
                    return true;
                case "frames":
                    if (p.Length != 2 || !int.TryParse(p[1], out a) || a < 0) return false;
                    for (int i = 0; i < a && !quitRequested; i++) Frame(null);
                    return true;
                case "click":
                    if (p.Length != 3 || !float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                        || !float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) return false;
                    Frame(new List<InputAction> { new InputAction { type = EventType.MouseDown, guiPos = new Vector2(x, y) } });
                    if (!quitRequested) Frame(new List<InputAction> { new InputAction { type = EventType.MouseUp, guiPos = new Vector2(x, y) } });
                    return true;
                case "key":
                    KeyCode k;
                    if (p.Length != 2 || !Enum.TryParse(p[1], true, out k) || !Enum.IsDefined(typeof(KeyCode), k) || char.IsDigit(p[1][0])) return false;
                    Frame(new List<InputAction> { new InputAction { type = EventType.KeyDown, key = k } });
                    if (!quitRequested) Frame(new List<InputAction> { new InputAction { type = EventType.KeyUp, key = k } });
                    return true;
                case "type":
                    if (line.Length <= 5 || line[4] != ' ') return false;
                    string text = line.Substring(5);
                    var downs = new List<InputAction>();
                    var ups = new List<InputAction>();
                    foreach (char c in text)
                    {
                        KeyCode kc = KeyFor(c);
                        downs.Add(new InputAction { type = EventType.KeyDown, key = kc, character = c });
                        ups.Add(new InputAction { type = EventType.KeyUp, key = kc });
                    }
                    Frame(downs);
                    if (!quitRequested) Frame(ups);
                    return true;
                case "screen":
                    if (p.Length != 1) return false;
                    PrintScreen();
                    return true;
                case "quit":
                    if (p.Length != 1) return false;
                    quitRequested = true;
                    return true;
                default:
                    return false;
            }
        }

        private static KeyCode KeyFor(char c)
        {
            if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
            if (c >= 'A' && c <= 'Z') return KeyCode.A + (c - 'A');
            if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
            if (c == ' ') return KeyCode.Space;
            if (c == '.') return KeyCode.Period;
            if (c == ',') return KeyCode.Comma;
            if (c == '-') return KeyCode.Minus;
            return KeyCode.None;
        }

        private static void PrintScreen()
        {
            foreach (DrawCall d in lastDraws)
            {
                string text = d.text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
                Console.Out.WriteLine(d.kind + " " + FormatNumber(d.rect.x) + "," + FormatNumber(d.rect.y) + "," + FormatNumber(d.rect.width) + "," + FormatNumber(d.rect.height) + " " + text);
            }
            Console.Out.Flush();
        }

        private static string FormatNumber(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }

        private static void Reset()
        {
            foreach (GameObject go in objects) go.destroyed = true;
            objects.Clear();
            startPending.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            frameDraws = new List<DrawCall>();
            lastDraws = new List<DrawCall>();
            rendering = false;
            quitRequested = false;
            pendingLevel = null;
            fixedAccumulator = 0;
            fast = Environment.GetEnvironmentVariable("UNITY_STANDIN_FAST") == "1";
            Screen.w = 1280;
            Screen.h = 720;
            Time.Reset();
            Input.Reset();
            Event.current = null;
            GUIState.Reset();
            GL.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            clock.Restart();
        }

        internal static float Realtime()
        {
            // Without the real-time pacing the clock follows the frames.
            return fast ? Time.m_frameCount * FrameTime : (float)clock.Elapsed.TotalSeconds;
        }

        private static void LoadScene(string name)
        {
            Action build;
            if (name != null && scenes.TryGetValue(name, out build)) build();
            else if (defaultScene != null) defaultScene(name);
            else Debug.LogError("Level '" + name + "' couldn't be loaded: no scene is registered under that name");
        }

        // ---- one frame ----

        private static void Frame(List<InputAction> input)
        {
            TimeSpan frameStart = clock.Elapsed;
            Time.m_frameCount++;
            // Game time moves on by a fixed 1/30 second per frame, scaled by timeScale, however
            // long the frame really took. Unity's Time.deltaTime measures the real time of the
            // previous frame.
            Time.m_deltaTime = FrameTime * Time.timeScale;
            Time.m_time += Time.m_deltaTime;

            List<Event> events = ApplyInput(input);

            RunStarts();

            fixedAccumulator += Time.m_deltaTime;
            // This stub runs at most 10 FixedUpdate steps per frame and then drops any leftover
            // larger than one step. Unity bounds this catch-up with Time.maximumDeltaTime instead
            // of a step count.
            for (int steps = 0; Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime && steps < 10; steps++)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedUpdate = true;
                try { Broadcast("FixedUpdate"); }
                finally { Time.inFixedUpdate = false; }
            }
            if (fixedAccumulator > Time.fixedDeltaTime) fixedAccumulator = 0;

            Broadcast("Update");
            StepCoroutines();
            foreach (AudioSource src in AllComponents().OfType<AudioSource>()) src.Advance(Time.m_deltaTime);
            Broadcast("LateUpdate");

            Render(events);
            EndOfFrame();

            if (!fast)
            {
                TimeSpan wait = frameStart + TimeSpan.FromSeconds(FrameTime) - clock.Elapsed;
                if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            }
        }

        // Sets the Input state of the frame and makes the GUI events that agree with it.
        private static List<Event> ApplyInput(List<InputAction> input)
        {
            Input.ClearFrame();
            List<Event> events = new List<Event>();
            if (input == null) return events;
            foreach (InputAction a in input)
            {
                Event e = new Event { type = a.type, keyCode = a.key, character = a.character };
                if (a.type == EventType.MouseDown || a.type == EventType.MouseUp)
                {
                    Input.mouse = new Vector3(a.guiPos.x, Screen.height - a.guiPos.y, 0);
                    if (a.type == EventType.MouseDown) Input.mouseDown.Add(0);
                    else Input.mouseUp.Add(0);
                    // Each scripted mouse press or release also adds a touch for finger 0. Unity's
                    // desktop player does not turn mouse clicks into Input.touches.
                    Input.touches.Add(new Touch
                    {
                        fingerId = 0,
                        position = new Vector2(Input.mouse.x, Input.mouse.y),
                        phase = a.type == EventType.MouseDown ? TouchPhase.Began : TouchPhase.Ended
                    });
                    e.button = 0;
                }
                else if (a.type == EventType.KeyDown) Input.keyDown.Add(a.key);
                else if (a.type == EventType.KeyUp) Input.keyUp.Add(a.key);
                events.Add(e);
            }
            return events;
        }

        private static Vector2 GuiMouse() { return new Vector2(Input.mouse.x, Screen.height - Input.mouse.y); }

        private static void RunStarts()
        {
            while (startPending.Count > 0)
            {
                MonoBehaviour[] batch = startPending.ToArray();
                startPending.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.started || !Alive(mb)) continue;
                    if (!mb.enabled)
                    {
                        // Start waits until the behaviour is enabled.
                        deferredStarts.Add(mb);
                        continue;
                    }
                    mb.started = true;
                    SendMessage(mb, "Start");
                }
            }
            startPending.AddRange(deferredStarts);
            deferredStarts.Clear();
        }

        private static readonly List<MonoBehaviour> deferredStarts = new List<MonoBehaviour>();

        internal static bool Alive(Component c)
        {
            return !c.destroyed && !c.destroyQueued && c.gameObject != null && !c.gameObject.destroyed && !c.gameObject.destroyQueued;
        }

        private static List<Component> AllComponents()
        {
            List<Component> list = new List<Component>();
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components.ToArray())
                    if (Alive(c)) list.Add(c);
            return list;
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (Component c in AllComponents())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.enabled && mb.started) list.Add(mb);
            }
            return list;
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in ActiveBehaviours())
                if (mb.enabled && Alive(mb)) SendMessage(mb, message);
        }

        // ---- coroutines ----

        internal static void StepCoroutine(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                c.done = true;
                return;
            }
            object y = c.routine.Current;
            c.resumeFrame = Time.m_frameCount + 1;
            c.waitUntil = -1;
            c.waitFor = null;
            WaitForSeconds w = y as WaitForSeconds;
            if (w != null) c.waitUntil = Time.m_time + w.seconds;
            // Only WaitForSeconds and WWW make the routine wait longer. Any other yielded value,
            // including a Coroutine, resumes it on the next frame, whereas Unity waits for a
            // yielded Coroutine to finish.
            c.waitFor = y as WWW;
        }

        private static void StepCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner == null || c.owner.destroyed) { c.done = true; continue; }
                if (Time.m_frameCount < c.resumeFrame) continue;
                if (c.waitUntil >= 0 && Time.m_time < c.waitUntil) continue;
                if (c.waitFor != null && !c.waitFor.isDone) continue;
                StepCoroutine(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- rendering and GUI ----

        private static void Render(List<Event> input)
        {
            frameDraws = new List<DrawCall>();
            rendering = true;
            try
            {
                List<Camera> cams = AllComponents().OfType<Camera>().Where(c => c.enabled).ToList();
                foreach (Camera cam in cams.OrderBy(c => c.depth))
                {
                    if (!Alive(cam) || !cam.enabled) continue;
                    foreach (Component c in cam.gameObject.components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb.enabled && mb.started && Alive(mb)) SendMessage(mb, "OnPostRender");
                    }
                }
            }
            finally { rendering = false; }

            List<Event> events = new List<Event>();
            events.Add(new Event { type = EventType.Layout });
            events.AddRange(input);
            events.Add(new Event { type = EventType.Repaint });
            foreach (Event e in events)
            {
                bool repaint = e.type == EventType.Repaint;
                bool mouseUp = e.type == EventType.MouseUp;
                e.screenMouse = GuiMouse();
                List<MonoBehaviour> guis = ActiveBehaviours().Where(mb => HasMessage(mb.GetType(), "OnGUI")).ToList();
                // Lower depth is on top: drawn last, and first to get the input.
                guis = repaint ? guis.OrderByDescending(mb => mb.guiDepth).ToList() : guis.OrderBy(mb => mb.guiDepth).ToList();
                rendering = repaint;
                try
                {
                    foreach (MonoBehaviour mb in guis)
                    {
                        if (!mb.enabled || !Alive(mb)) continue;
                        Event.current = e;
                        GUIState.BeginCall(mb);
                        try { SendMessage(mb, "OnGUI"); }
                        finally { GUIState.EndCall(mb); }
                    }
                }
                finally
                {
                    rendering = false;
                    Event.current = null;
                }
                if (mouseUp) GUIState.pressPos = null;
            }
            lastDraws = frameDraws;
        }

        // ---- messages ----

        internal static bool HasMessage(Type type, string name) { return FindMessage(type, name) != null; }

        private static MethodInfo FindMessage(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!messageCache.TryGetValue(type, out byName)) messageCache[type] = byName = new Dictionary<string, MethodInfo>();
            MethodInfo found;
            if (byName.TryGetValue(name, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    bool takesBool = name == "OnApplicationPause" || name == "OnApplicationFocus";
                    if (takesBool ? ps.Length == 1 && ps[0].ParameterType == typeof(bool) : ps.Length == 0)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            byName[name] = found;
            return found;
        }

        // Calls the message method if the behaviour has one; an exception is logged and the frame goes on.
        internal static void SendMessage(MonoBehaviour mb, string name, bool arg = false)
        {
            MethodInfo m = FindMessage(mb.GetType(), name);
            if (m == null) return;
            try
            {
                m.Invoke(mb, m.GetParameters().Length == 1 ? new object[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static Type FindComponentType(string name)
        {
            Type t;
            if (typeCache.TryGetValue(name, out t) && t != null) return t;
            t = typeof(Player).Assembly.GetType("UnityEngine." + name);
            if (t == null || !typeof(Component).IsAssignableFrom(t))
            {
                t = null;
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    foreach (Type c in types)
                    {
                        if (!typeof(Component).IsAssignableFrom(c) || c.IsAbstract || c.IsGenericTypeDefinition) continue;
                        if (c.FullName == name) { t = c; break; }
                        if (c.Name == name && t == null) t = c;
                    }
                    if (t != null && t.FullName == name) break;
                }
            }
            typeCache[name] = t;
            return t;
        }

        // ---- destroying, levels, quitting ----

        internal static void QueueDestroy(Object obj)
        {
            if (obj.destroyQueued || obj.destroyed) return;
            obj.destroyQueued = true;
            destroyQueue.Add(obj);
        }

        private static void EndOfFrame()
        {
            ProcessDestroys();
            if (pendingLevel != null && !quitRequested)
            {
                string level = pendingLevel;
                pendingLevel = null;
                foreach (GameObject go in objects.ToArray())
                    if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
                ProcessDestroys();
                LoadScene(level);
                ProcessDestroys();
            }
            if (quitRequested) Quit();
        }

        private static void ProcessDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                go.destroyQueued = true;
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.destroyed = true;
                go.transform.parent = null;
                objects.Remove(go);
            }
            else if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    comp.destroyQueued = false;
                    return;
                }
                DestroyComponent(comp);
                if (comp.gameObject != null) comp.gameObject.components.Remove(comp);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            c.destroyQueued = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && mb.awoken)
            {
                mb.SetActive(false);
                SendMessage(mb, "OnDestroy");
            }
            c.destroyed = true;
            foreach (Coroutine co in coroutines) if (co.owner == c) co.done = true;
        }

        private static bool quitting;

        private static void Quit()
        {
            if (quitting) return;
            quitting = true;
            try
            {
                quitRequested = true;
                foreach (Component c in AllComponents())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.awoken) SendMessage(mb, "OnApplicationQuit");
                }
                foreach (GameObject go in objects.ToArray())
                    if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
                ProcessDestroys();
                PlayerPrefs.Save();
                Console.Out.Flush();
            }
            finally { quitting = false; }
        }
    }
}
