// Stands in for UnityEngine.Mesh, MeshFilter, Renderer, MeshRenderer, Material and
// Shader: data holders, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		Color[] cols = new Color[0];
		readonly List<int[]> subMeshes = new List<int[]> { new int[0] };
		Bounds box;

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = (Color[])value.Clone(); } }
		public Color32[] colors32 {
			get { return System.Array.ConvertAll(cols, c => (Color32)c); }
			set { cols = System.Array.ConvertAll(value, c => (Color)c); }
		}
		public int[] triangles {
			get { var all = new List<int>(); foreach (var s in subMeshes) all.AddRange(s); return all.ToArray(); }
			// Neither the indices nor the array length are checked here, unlike Unity, which
			// reports an error when an index passes the vertex count or the length is not a
			// multiple of three.
			set { subMeshes.Clear(); subMeshes.Add((int[])value.Clone()); RecalculateBounds(); }
		}
		public int subMeshCount {
			get { return subMeshes.Count; }
			set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (value > 0 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value); }
		}
		public void SetTriangles(int[] tris, int submesh) { subMeshes[submesh] = (int[])tris.Clone(); RecalculateBounds(); }
		public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }
		public Bounds bounds { get { return box; } set { box = value; } }
		public void Clear() {
			verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0]; cols = new Color[0];
			subMeshes.Clear(); subMeshes.Add(new int[0]); box = new Bounds();
		}
		public void RecalculateBounds() {
			if (verts.Length == 0) { box = new Bounds(); return; }
			var b = new Bounds(verts[0], Vector3.zero);
			foreach (var v in verts) b.Encapsulate(v);
			box = b;
		}
		public void RecalculateNormals() {
			var n = new Vector3[verts.Length];
			foreach (var s in subMeshes)
				for (int i = 0; i + 2 < s.Length; i += 3) {
					var f = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]).normalized;
					n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			norms = n;
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// Hands back the shared mesh itself and creates one only when none is set; Unity's mesh
		/// getter duplicates an assigned shared mesh on first use and returns that copy.
		/// </summary>
		public Mesh mesh { get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		bool copied;
		public bool enabled { get; set; } = true;
		public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); copied = false; } }
		public Material sharedMaterial { get { return mats.Length > 0 ? mats[0] : null; } set { sharedMaterials = new[] { value }; } }
		public Material[] materials {
			get { if (!copied) { mats = System.Array.ConvertAll(mats, m => m != null ? new Material(m) : null); copied = true; } return (Material[])mats.Clone(); }
			set { sharedMaterials = value; copied = true; }
		}
		public Material material {
			get { var m = materials; return m.Length > 0 ? m[0] : null; }
			set { materials = new[] { value }; }
		}
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }
		public Bounds bounds {
			get {
				var f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				var mb = f.sharedMesh.bounds;
				var m = transform.localToWorldMatrix;
				var b = new Bounds(m.MultiplyPoint3x4(mb.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(m.MultiplyPoint3x4(mb.center + Vector3.Scale(mb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
				return b;
			}
		}
	}

	public sealed class MeshRenderer : Renderer { }

	public class Material : Object
	{
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) {
			shader = source.shader; name = source.name;
			foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
			foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
		}
		public Shader shader { get; set; }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetTexture(string name, Texture t) { textures[name] = t; }
		public Texture GetTexture(string name) { Texture t; return textures.TryGetValue(name, out t) ? t : null; }
		public void SetColor(string name, Color c) { colors[name] = c; }
		public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : Color.white; }
		public bool SetPass(int pass) { return true; }
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Always gives a new shader with the asked name, unlike Unity, which returns null when no
		/// shader of that name exists.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
}
