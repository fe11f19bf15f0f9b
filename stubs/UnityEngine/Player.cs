// Stands in for the Unity player: scenes, the life cycle of behaviours, coroutines, destruction,
// the frame loop and the typed commands read from standard input.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Player
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly HashSet<GameObject> keep = new HashSet<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<Tuple<Type, string, int>, MethodInfo> methods = new Dictionary<Tuple<Type, string, int>, MethodInfo>();
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static int building, phase, runFrames;
		static bool running, inFrame;
		static string programName;
		internal static MonoBehaviour drawing;

		public static string ProgramName {
			get { return programName ?? (Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().GetName().Name : "Syrevex"); }
			set { programName = value; }
		}
		public static bool HasQuit { get; private set; }

		// ---- scenes
		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		/// <summary>
		/// The old scene is torn down and the new one built at once, inside this call, whereas
		/// Unity's LoadScene loads the scene in the next frame.
		/// </summary>
		public static void LoadScene(string name) {
			Action build;
			if (!scenes.TryGetValue(name, out build)) {
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (var go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !keep.Contains(go)) DestroyNow(go);
			building++;
			try { build(); }
			finally { building--; }
			foreach (var go in objects.ToArray()) if (go.transform.parent == null) Refresh(go.transform);
		}

		// ---- messages
		internal static MethodInfo FindMethod(Type type, string name, int argc) {
			var key = Tuple.Create(type, name, argc);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var m in t.GetMethods(Any)) {
					int n = m.GetParameters().Length;
					if (m.Name == name && !m.IsGenericMethodDefinition && (argc < 0 ? n <= 1 : n == argc)) { found = m; break; }
				}
			methods[key] = found;
			return found;
		}
		static void Call(MonoBehaviour mb, string name) {
			var m = FindMethod(mb.GetType(), name, 0);
			if (m == null) return;
			var r = Invoke(mb, m, null);
			if (r is IEnumerator) StartCoroutine(mb, (IEnumerator)r, null);
		}
		static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args) {
			try { return m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogError(m.Name + ": " + e.Message); }
			return null;
		}
		internal static bool Send(GameObject go, string name, object value) {
			if (!go.activeInHierarchy) return false;
			bool any = false;
			foreach (var c in go.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				var m = (value != null ? FindMethod(mb.GetType(), name, 1) : null) ?? FindMethod(mb.GetType(), name, -1);
				if (m == null) continue;
				any = true;
				var ps = m.GetParameters();
				object[] args = null;
				if (ps.Length == 1) {
					args = new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
					if (value != null && !ps[0].ParameterType.IsInstanceOfType(value)) {
						Debug.LogError("Failed to call function " + name + " of class " + mb.GetType().Name + " with an argument of type " + value.GetType().Name);
						continue;
					}
				}
				var r = Invoke(mb, m, args);
				if (r is IEnumerator) StartCoroutine(mb, (IEnumerator)r, null);
			}
			return any;
		}

		// ---- life cycle
		internal static void Added(Component c) {
			var mb = c as MonoBehaviour;
			if (mb == null) return;
			behaviours.Add(mb);
			if (building == 0) Wake(mb);
		}
		static void Wake(MonoBehaviour mb) {
			if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			Enable(mb);
		}
		internal static void Enable(MonoBehaviour mb) {
			if (mb.live || !mb.awoken || !mb.enabled || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			mb.live = true;
			Call(mb, "OnEnable");
		}
		internal static void Disable(MonoBehaviour mb) {
			if (!mb.live) return;
			mb.live = false;
			Call(mb, "OnDisable");
		}
		internal static void ChangeActive(GameObject go, Action change) {
			change();
			if (building == 0) Refresh(go.transform);
		}
		internal static void Building(bool on) { building += on ? 1 : -1; }
		internal static void Refresh(Transform t) {
			var go = t.gameObject;
			if (go.destroyed || building > 0) return;
			bool on = go.activeInHierarchy;
			foreach (var c in go.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb == null) continue;
				if (on) Wake(mb);
				else { Disable(mb); StopCoroutines(mb, x => true); }
			}
			foreach (var ch in t.children.ToArray()) Refresh(ch);
		}

		// ---- destruction
		internal static void MarkDestroyed(Object o, float t) { doomed.Add(new KeyValuePair<Object, float>(o, Time.now + t)); }
		internal static void DestroyNow(Object o) {
			if (o.destroyed) return;
			var go = o as GameObject;
			if (go != null) {
				var all = new List<GameObject>();
				Subtree(go.transform, all);
				foreach (var g in all) foreach (var c in g.components.ToArray()) if (c is MonoBehaviour) Disable((MonoBehaviour)c);
				foreach (var g in all)
					foreach (var c in g.components.ToArray()) {
						var mb = c as MonoBehaviour;
						if (mb == null) continue;
						StopCoroutines(mb, x => true);
						if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
					}
				go.transform.Detach();
				foreach (var g in all) {
					g.destroyed = true;
					foreach (var c in g.components) { c.destroyed = true; if (c is MonoBehaviour) behaviours.Remove((MonoBehaviour)c); }
					objects.Remove(g);
					keep.Remove(g);
				}
			} else if (o is Transform) {
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			} else if (o is Component) {
				var c = (Component)o;
				var mb = c as MonoBehaviour;
				if (mb != null) {
					Disable(mb);
					StopCoroutines(mb, x => true);
					if (mb.awoken) Call(mb, "OnDestroy");
					behaviours.Remove(mb);
				}
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			} else o.destroyed = true;
		}
		static void Subtree(Transform t, List<GameObject> all) { all.Add(t.gameObject); foreach (var c in t.children) Subtree(c, all); }

		// ---- coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!mb.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = mb, routine = routine, method = method };
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}
		static void Step(Coroutine c) {
			c.wait = null;
			c.frame = inFrame ? Time.frames : Time.frames - 1;
			c.phase = phase;
			while (!c.done) {
				var top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.done = true; return; }
				if (c.done) return;
				if (!more) { c.stack.Pop(); if (c.stack.Count == 0) c.done = true; continue; }
				var y = top.Current;
				if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
				c.wait = y;
				if (y is WaitForSeconds) c.resumeAt = Time.now + ((WaitForSeconds)y).seconds;
				return;
			}
		}
		static bool Ready(Coroutine c, bool endOfFrame) {
			var w = c.wait;
			if (w is WaitForEndOfFrame) return endOfFrame && c.phase < phase;
			if (endOfFrame || c.frame >= Time.frames) return false;
			if (w is WaitForSeconds) return Time.now + 1e-4f >= c.resumeAt;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is WWW) return ((WWW)w).isDone;
			return true;
		}
		static void RunCoroutines(bool endOfFrame) {
			phase++;
			foreach (var c in coroutines.ToArray())
				if (!c.done && !c.owner.destroyed && Ready(c, endOfFrame)) Step(c);
			coroutines.RemoveAll(c => c.done);
		}
		internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> which) {
			foreach (var c in coroutines) if (c.owner == (object)mb && !c.done && which(c)) c.done = true;
		}

		// ---- frames
		static void Each(string message, bool needStarted) {
			phase++;
			foreach (var mb in behaviours.ToArray())
				if (mb.live && (mb.started || !needStarted)) { drawing = mb; Call(mb, message); }
			drawing = null;
		}
		static void Frame() {
			inFrame = true;
			try { FrameSteps(); }
			finally { inFrame = false; }
		}
		static void FrameSteps() {
			Input.BeginFrame();
			phase++;
			foreach (var mb in behaviours.ToArray())
				if (mb.live && !mb.started) { mb.started = true; Call(mb, "Start"); }
			// FixedUpdate runs exactly once per frame here, while Unity runs it zero or more times
			// a frame to keep a fixed timestep.
			Each("FixedUpdate", true);
			Each("Update", true);
			RunCoroutines(false);
			Each("LateUpdate", true);
			phase++;
			foreach (var go in objects.ToArray()) {
				var cam = go.GetComponent<Camera>();
				if (cam == null || !cam.isActiveAndEnabled) continue;
				foreach (var c in go.components.ToArray()) if (c is MonoBehaviour && ((MonoBehaviour)c).live) Call((MonoBehaviour)c, "OnPreRender");
				foreach (var c in go.components.ToArray()) if (c is MonoBehaviour && ((MonoBehaviour)c).live) Call((MonoBehaviour)c, "OnPostRender");
			}
			var evs = new List<Event>(Input.events);
			evs.Add(new Event { type = EventType.Repaint, mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) });
			GUI.labels.Clear();
			foreach (var e in evs) {
				Event.current = new Event { type = EventType.Layout, mousePosition = e.mousePosition };
				Each("OnGUI", true);
				Event.current = e;
				Each("OnGUI", true);
			}
			Event.current = null;
			RunCoroutines(true);
			// Due destructions happen only here, after OnGUI and the end-of-frame coroutines;
			// Unity completes destruction after the current Update loop and before rendering.
			for (bool again = true; again; ) {
				again = false;
				foreach (var d in doomed.ToArray())
					if (d.Value <= Time.now + 1e-4f) { doomed.Remove(d); DestroyNow(d.Key); again = true; }
			}
			if (Application.quitRequested) Quit(false);
			Time.now += Time.deltaTime;
			Time.frames++;
		}
		static void Quit(bool force) {
			Application.quitRequested = false;
			Application.quitCancelled = false;
			foreach (var mb in behaviours.ToArray()) if (mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnApplicationQuit");
			if (Application.quitCancelled && !force) return;
			HasQuit = true;
			foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
		}

		public static void Frames(int n) { for (int i = 0; i < n && !HasQuit; i++) Frame(); }
		public static bool RunUntil(Func<bool> done, float seconds) {
			var clock = Stopwatch.StartNew();
			double next = 0;
			while (!done()) {
				if (HasQuit || clock.Elapsed.TotalSeconds > seconds) return false;
				PacedFrame(clock, ref next);
			}
			return true;
		}
		static void PacedFrame(Stopwatch clock, ref double next) {
			Frame();
			next += Time.deltaTime;
			var wait = next - clock.Elapsed.TotalSeconds;
			if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait)); else next = clock.Elapsed.TotalSeconds;
		}
		public static int Run(TextReader input) {
			var lines = new BlockingCollection<string>();
			var reader = new Thread(() => {
				try { string l; while ((l = input.ReadLine()) != null) lines.Add(l); }
				finally { lines.CompleteAdding(); }
			}) { IsBackground = true };
			reader.Start();
			running = true;
			var clock = Stopwatch.StartNew();
			double next = 0;
			try {
				while (!HasQuit) {
					string line;
					if (runFrames == 0) {
						if (lines.TryTake(out line)) Command(line);
						else if (lines.IsCompleted) { Quit(true); break; }
					}
					if (HasQuit) break;
					PacedFrame(clock, ref next);
					if (runFrames > 0) runFrames--;
				}
			} finally { running = false; runFrames = 0; }
			return 0;
		}

		public static void Reset() {
			foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
			objects.Clear(); keep.Clear(); behaviours.Clear(); coroutines.Clear(); doomed.Clear(); scenes.Clear();
			Input.Reset(); Resources.Reset();
			Time.now = 0; Time.frames = 0;
			Application.quitRequested = Application.quitCancelled = false;
			Application.targetFrameRate = -1;
			HasQuit = false;
			runFrames = building = 0;
		}

		// ---- typed commands
		public static void Command(string line) {
			line = line.Trim();
			if (line.Length == 0) return;
			Console.WriteLine("> " + line);
			var words = Split(line);
			try {
				switch (words[0]) {
				case "quit": Application.quitRequested = false; Quit(false); break;
				case "frames":
					int n = int.Parse(words[1], CultureInfo.InvariantCulture);
					if (running) runFrames = n; else Frames(n);
					break;
				case "key": Input.QueueKey(ParseKey(words[1])); break;
				case "mouse":
					Input.QueueMouse(words[1], F(words[2]), F(words[3]), words.Count > 4 ? int.Parse(words[4]) : 0);
					break;
				case "send": SendCommand(words); break;
				case "type": TypeCommand(words); break;
				case "look": LookCommand(words); break;
				default: Console.WriteLine("unknown command: " + line); break;
				}
			} catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) {
				Console.WriteLine("bad command: " + line);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
		static KeyCode ParseKey(string s) {
			KeyCode k;
			if (s.Length == 1) return Input.KeyByName(s);
			if (Enum.TryParse(s, true, out k)) return k;
			return Input.KeyByName(s);
		}
		static List<string> Split(string line) {
			var words = new List<string>();
			for (int i = 0; i < line.Length; ) {
				if (line[i] == ' ') { i++; continue; }
				if (line[i] == '"') {
					int end = line.IndexOf('"', i + 1);
					if (end < 0) end = line.Length;
					words.Add("\"" + line.Substring(i + 1, end - i - 1));
					i = end + 1;
				} else {
					int end = line.IndexOf(' ', i);
					if (end < 0) end = line.Length;
					words.Add(line.Substring(i, end - i));
					i = end;
				}
			}
			return words;
		}
		static string Unquote(string w) { return w.StartsWith("\"") ? w.Substring(1) : w; }
		// The object is the longest run of words after the command that GameObject.Find resolves
		// (names may hold spaces); a quoted word is taken as it is.
		static GameObject FindTarget(List<string> words, int minRest, bool inactive, out int next) {
			next = 2;
			if (words.Count < 2) throw new ArgumentException();
			if (words[1].StartsWith("\"")) return GameObject.Find(Unquote(words[1]), inactive);
			for (int end = words.Count - minRest; end >= 2; end--) {
				var go = GameObject.Find(string.Join(" ", words.GetRange(1, end - 1)), inactive);
				if (go != null) { next = end; return go; }
			}
			return null;
		}
		static string Rest(List<string> words, int from) {
			if (from >= words.Count) return null;
			if (from == words.Count - 1) return Unquote(words[from]);
			return string.Join(" ", words.GetRange(from, words.Count - from).ConvertAll(Unquote));
		}
		static void SendCommand(List<string> words) {
			int next;
			var go = FindTarget(words, 1, false, out next);
			if (go == null) { Console.WriteLine("not found: " + Rest(words.GetRange(0, words.Count - 1), 1)); return; }
			var method = words[next];
			var text = Rest(words, next + 1);
			if (text == null) { go.SendMessage(method); return; }
			object arg = text;
			foreach (var c in go.components) {
				var m = c is MonoBehaviour ? FindMethod(c.GetType(), method, 1) : null;
				if (m != null) { arg = Convert(text, m.GetParameters()[0].ParameterType); break; }
			}
			go.SendMessage(method, arg);
		}
		static object Convert(string text, Type t) {
			if (t == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
			if (t == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
			if (t == typeof(double)) return double.Parse(text, CultureInfo.InvariantCulture);
			if (t == typeof(bool)) return bool.Parse(text);
			if (t.IsEnum) return Enum.Parse(t, text, true);
			if (t == typeof(GameObject)) return GameObject.Find(text);
			if (typeof(Component).IsAssignableFrom(t)) { var g = GameObject.Find(text); return g != null ? g.GetComponent(t) : null; }
			return text;
		}
		static void TypeCommand(List<string> words) {
			int next;
			var go = FindTarget(words, 1, false, out next);
			if (go == null) { Console.WriteLine("not found: " + Unquote(words[1])); return; }
			var text = Rest(words, next) ?? "";
			foreach (var name in new[] { "value", "text" })
				foreach (var c in go.components) {
					var p = c.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
					if (p != null && p.CanWrite && (p.PropertyType == typeof(string) || p.PropertyType == typeof(float))) { p.SetValue(c, Convert(text, p.PropertyType), null); return; }
				}
			Console.WriteLine("no text to type into: " + Unquote(words[1]));
		}
		static void LookCommand(List<string> words) {
			int next;
			var go = FindTarget(words, 0, true, out next);
			if (go == null) { Console.WriteLine("not found: " + Rest(words, 1)); return; }
			var path = go.name;
			for (var t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
			Console.WriteLine(path + (go.activeInHierarchy ? " (active)" : " (inactive)"));
			Look(go, "  ");
		}
		static void Look(GameObject go, string indent) {
			foreach (var c in go.components)
				foreach (var name in new[] { "text", "value" }) {
					var p = c.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
					if (p == null || !p.CanRead || p.GetIndexParameters().Length > 0) continue;
					object v;
					try { v = p.GetValue(c, null); } catch (Exception) { continue; }
					Console.WriteLine(indent + c.GetType().Name + "." + name + ": " + v);
				}
			foreach (var l in GUI.labels) if (l.Key == go) Console.WriteLine(indent + "GUI.Label: " + l.Value);
			var mf = go.GetComponent<MeshFilter>();
			if (mf != null && mf.sharedMesh != null) {
				var b = mf.sharedMesh.bounds;
				Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}MeshFilter: {1} vertices, bounds ({2:F3}, {3:F3}, {4:F3}) to ({5:F3}, {6:F3}, {7:F3})",
					indent, mf.sharedMesh.vertices.Length, b.min.x, b.min.y, b.min.z, b.max.x, b.max.y, b.max.z));
			}
			foreach (var ch in go.transform.children)
				if (ch.gameObject.activeSelf) {
					Console.WriteLine(indent + ch.name);
					Look(ch.gameObject, indent + "  ");
				}
		}
	}
}
