// Stands in for UnityEngine.Resources, TextAsset and Font: assets are files under <dataPath>/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] data = new byte[0];
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
		public override string ToString() { return text; }
	}

	public class Font : Object { }

	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type) {
			var key = path + "|" + type.FullName;
			Object o;
			if (loaded.TryGetValue(key, out o) && o) return o;
			o = Read(path, type);
			if (o != null) loaded[key] = o;
			return o;
		}
		internal static void Reset() { loaded.Clear(); }

		static Object Read(string path, Type type) {
			var full = Application.dataPath + "/Resources/" + path;
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string file = null;
			foreach (var f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
				if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full) && !f.EndsWith(".meta")) { file = f; break; }
			if (file == null) return null;
			var ext = Path.GetExtension(file).ToLowerInvariant();
			Object o;
			// Unity imports other image types as well, but only these three extensions decode
			// here, and a plain Object request turns any other file into a TextAsset.
			if (type.IsAssignableFrom(typeof(Texture2D)) && (ext == ".png" || ext == ".jpg" || ext == ".jpeg")) {
				var t = new Texture2D(2, 2);
				t.LoadImage(File.ReadAllBytes(file));
				o = t;
			} else if (type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset { data = File.ReadAllBytes(file) };
			else if (typeof(Component).IsAssignableFrom(type)) {
				var go = new GameObject(Path.GetFileName(full));
				go.SetActive(false);
				Player.keep.Add(go);
				o = go.AddComponent(type);
			} else if (type == typeof(GameObject)) {
				var go = new GameObject(Path.GetFileName(full));
				go.SetActive(false);
				Player.keep.Add(go);
				o = go;
			} else if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null) o = (Object)Activator.CreateInstance(type);
			else return null;
			o.name = Path.GetFileName(full);
			return o;
		}
	}
}
