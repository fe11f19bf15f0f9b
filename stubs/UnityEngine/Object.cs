// Stands in for UnityEngine.Object: names, a destroyed object compares equal to null, destruction, copies, finding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int id = ++lastId;
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return id; }
		public override bool Equals(object o) { return o == null ? IsNull(this) : o is Object && this == (Object)o; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Player.MarkDestroyed(obj, t); }
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		/// <summary>
		/// Given a child object, this keeps its root instead; Unity accepts only root objects or
		/// their components and warns otherwise.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) {
			var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go != null) Player.keep.Add(go.transform.root.gameObject);
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		// A copy of a GameObject copies its children and components; references to objects inside
		// the copied hierarchy point at their copies. Awake runs once the whole copy exists.
		public static Object Instantiate(Object original) {
			var comp = original as Component;
			var go = comp != null ? comp.gameObject : original as GameObject;
			if (go == null) { var o = (Object)original.MemberwiseClone(); o.id = ++lastId; o.name = original.name + "(Clone)"; return o; }
			var map = new Dictionary<Object, Object>();
			Player.Building(true);
			GameObject copy;
			try {
				copy = CopyTree(go, null, map);
				copy.name = go.name + "(Clone)";
				foreach (var kv in map) {
					var src = kv.Key as Component;
					if (src == null || src is Transform) continue;
					// Every instance field is copied, private and unserialized ones too, except
					// dictionaries and delegates; Unity's Instantiate copies only serialized
					// fields and leaves the rest at their initial values.
					for (var t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
						foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							if (!typeof(IDictionary).IsAssignableFrom(f.FieldType) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(kv.Value, Remap(f.GetValue(src), map));
					if (src is Behaviour) ((Behaviour)kv.Value).enabled = ((Behaviour)src).enabled;
				}
			} finally { Player.Building(false); }
			Player.Refresh(copy.transform);
			return map[original];
		}
		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map) {
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			go.active = src.active;
			map[src] = go;
			var st = src.transform;
			map[st] = go.transform;
			if (parent != null) go.transform.SetParent(parent, false);
			go.transform.localPosition = st.localPosition; go.transform.localRotation = st.localRotation; go.transform.localScale = st.localScale;
			foreach (var c in src.components) {
				if (c is Transform) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = go;
				go.components.Add(n);
				map[c] = n;
				Player.Added(n);
			}
			foreach (var ch in st.children) CopyTree(ch.gameObject, go.transform, map);
			return go;
		}
		static object Remap(object v, Dictionary<Object, Object> map) {
			Object mapped;
			if (v is Object) return map.TryGetValue((Object)v, out mapped) ? mapped : v;
			var a = v as Array;
			if (a != null) { var r = (Array)a.Clone(); for (int i = 0; i < r.Length; i++) r.SetValue(Remap(r.GetValue(i), map), i); return r; }
			var l = v as IList;
			if (l != null && v.GetType().IsGenericType) { var r = (IList)Activator.CreateInstance(v.GetType()); foreach (var e in l) r.Add(Remap(e, map)); return r; }
			return v;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
		static Object[] FindObjectsOfType(Type type) {
			var found = new List<Object>();
			foreach (var go in Player.objects.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
	}
}
