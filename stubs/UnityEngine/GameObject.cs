// Stands in for UnityEngine.GameObject: components, active flags, tags and layers, Find, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;
		Transform trans;

		public GameObject(string name) {
			this.name = name;
			trans = (Transform)AddComponent(typeof(Transform));
			Player.objects.Add(this);
		}

		public Transform transform { get { return trans; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted here; Unity throws when the tag is not defined in its tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any value is kept; Unity allows only layers 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !destroyed && (trans.parent == null || trans.parent.gameObject.activeInHierarchy); } }
		public void SetActive(bool value) {
			if (value == active) return;
			Player.ChangeActive(this, () => active = value);
		}

		public Component AddComponent(Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			Player.Added(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
		public T GetComponent<T>() { foreach (var c in components) if (c is T) return (T)(object)c; return default(T); }
		public Component GetComponent(string type) { foreach (var c in components) if (c.GetType().Name == type) return c; return null; }
		public T GetComponentInChildren<T>() { var a = GetComponentsInChildren<T>(); return a.Length > 0 ? a[0] : default(T); }
		public T[] GetComponentsInChildren<T>() {
			var l = new List<T>();
			Collect(this, l);
			return l.ToArray();
		}
		static void Collect<T>(GameObject go, List<T> l) {
			if (!go.activeInHierarchy) return;
			foreach (var c in go.components) if (c is T) l.Add((T)(object)c);
			foreach (var ch in go.trans.children) Collect(ch.gameObject, l);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null); }
		public void SendMessage(string methodName, object value) {
			if (!Player.Send(this, methodName, value)) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object parameter) {
			if (!Broadcast(this, methodName, parameter)) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, SendMessageOptions options) {
			if (!Broadcast(this, methodName, null) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		static bool Broadcast(GameObject go, string method, object value) {
			if (!go.activeInHierarchy) return false;
			bool any = Player.Send(go, method, value);
			foreach (var ch in go.trans.children.ToArray()) any |= Broadcast(ch.gameObject, method, value);
			return any;
		}

		public static GameObject Find(string name) { return Find(name, false); }
		internal static GameObject Find(string name, bool includeInactive) {
			if (name == null) return null;
			bool rooted = name.StartsWith("/");
			var parts = name.Trim('/').Split('/');
			foreach (var go in Player.objects.ToArray()) {
				if (go.destroyed || go.name != parts[parts.Length - 1] || !(includeInactive || go.activeInHierarchy)) continue;
				var t = go.trans;
				int i = parts.Length - 1;
				while (i > 0 && t.parent != null && t.parent.name == parts[i - 1]) { t = t.parent; i--; }
				if (i == 0 && (!rooted || t.parent == null)) return go;
			}
			return null;
		}
	}
}
