/*
 * Owns the scene object that shows a scanned mesh and turns native ADPMesh data into Unity meshes,
 * materials and textures. The constructor builds the object with a filter and renderer and applies
 * its fixed pose through Update. CreateUnityMeshFromADPMesh must run before any save, since it
 * records the source mesh that the save methods read. The dirty flag is only stored and returned
 * here, and every save method except SaveADPMesh works on a duplicate.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Syrevex
{
	/// <summary>
	/// Holds the current native mesh and the object that shows it. The native mesh is Z-up: the
	/// object keeps rotation Euler(90,0,0) and scale (1,1,-1), which the editors rely on.
	/// </summary>
	public class GeometryService
	{
		private ADPMesh mADPMesh;
		private GameObject mScannedMeshObject;
		private bool mMeshIsDirty = false;

		private static readonly Quaternion meshRotation = Quaternion.Euler(90, 0, 0);
		private static readonly Vector3 meshScale = new Vector3(1, 1, -1);

		public GeometryService()
		{
			mScannedMeshObject = new GameObject("ScannedMesh");
			mScannedMeshObject.AddComponent<MeshFilter>();
			mScannedMeshObject.AddComponent<MeshRenderer>();
			// Applies the pose at once, so the object is in place before any mesh is assigned.
			Update();
		}

		public GameObject GetScannedMeshObject()
		{
			return mScannedMeshObject;
		}

		public bool MeshIsDirty()
		{
			return mMeshIsDirty;
		}

		public void SetMeshDirty(bool dirty)
		{
			mMeshIsDirty = dirty;
		}

		public void Update()
		{
			// Keep the pose that the screen-space editors assume.
			mScannedMeshObject.transform.position = Vector3.zero;
			mScannedMeshObject.transform.rotation = meshRotation;
			mScannedMeshObject.transform.localScale = meshScale;
		}

		public void ClearMeshData()
		{
			// An empty mesh and no materials leave the object drawing nothing.
			mScannedMeshObject.GetComponent<MeshFilter>().mesh = new Mesh();
			mScannedMeshObject.GetComponent<MeshRenderer>().materials = new Material[0];
		}

		/// <summary>
		/// Builds the Unity mesh from the native one: vertices verbatim (capped at 50 000, within
		/// 16-bit indices), one sub-mesh and material per texture, else vertex colours; normals
		/// are computed here.
		/// </summary>
		public void CreateUnityMeshFromADPMesh(ADPMesh adpMesh, GameObject meshObject)
		{
			// Recorded for the save methods even when meshObject is not the object this class
			// owns.
			mADPMesh = adpMesh;

			Mesh mesh = new Mesh();
			List<Material> materials = new List<Material>();

			if (adpMesh.HasTexture())
			{
				// Each texture index yields its own block of vertices with UVs, and that block
				// becomes one sub-mesh.
				int numTextures = (int)adpMesh.GetNumTextures();
				uint maxVertices = adpMesh.GetNumVertices();
				uint maxTriangles = adpMesh.GetNumTriangles();
				List<Vector3> vertices = new List<Vector3>();
				List<Vector2> uvs = new List<Vector2>();
				List<int[]> subMeshes = new List<int[]>();

				for (int i = 0; i < numTextures; i++)
				{
					// Reset on every pass because the counts go in as buffer capacities and are
					// read back by ref. Only that many entries are copied.
					uint numVertices = maxVertices;
					uint numTriangles = maxTriangles;
					float[] xyz = new float[3 * numVertices];
					float[] uv = new float[2 * numVertices];
					uint[] triangles = new uint[3 * numTriangles];
					adpMesh.GetGeometryWithTexCoords(i, xyz, uv, triangles, ref numVertices, ref numTriangles);

					// The native indices are local to this texture's block, so they are shifted by
					// the vertices already collected. For example, if texture 0 added 1200
					// vertices, index 5 of texture 1 becomes 1205.
					int baseIndex = vertices.Count;
					for (int v = 0; v < numVertices; v++)
					{
						vertices.Add(new Vector3(xyz[3 * v], xyz[3 * v + 1], xyz[3 * v + 2]));
						uvs.Add(new Vector2(uv[2 * v], uv[2 * v + 1]));
					}
					int[] subMesh = new int[3 * numTriangles];
					for (int t = 0; t < subMesh.Length; t++)
					{
						subMesh[t] = baseIndex + (int)triangles[t];
					}
					subMeshes.Add(subMesh);

					// Adding one material per texture keeps sub-mesh s paired with material s on
					// the renderer.
					Material material = new Material(Shader.Find("Standard"));
					material.mainTexture = CreateTexture(adpMesh, i);
					materials.Add(material);
				}

				mesh.vertices = vertices.ToArray();
				mesh.uv = uvs.ToArray();
				// The count must be set before SetTriangles, because Unity rejects sub-mesh
				// indices at or beyond subMeshCount.
				mesh.subMeshCount = subMeshes.Count;
				for (int s = 0; s < subMeshes.Count; s++)
				{
					mesh.SetTriangles(subMeshes[s], s);
				}
			}
			else
			{
				int numVertices = (int)adpMesh.GetNumVertices();
				int numTriangles = (int)adpMesh.GetNumTriangles();
				float[] xyz = new float[3 * numVertices];
				float[] rgba = new float[4 * numVertices];
				uint[] triangles = new uint[3 * numTriangles];
				// The colours come back as RGBA quadruples from the same call, but they are used
				// only when HasVertexColors is true.
				adpMesh.GetGeometry(xyz, rgba, triangles);

				Vector3[] vertices = new Vector3[numVertices];
				for (int v = 0; v < numVertices; v++)
				{
					vertices[v] = new Vector3(xyz[3 * v], xyz[3 * v + 1], xyz[3 * v + 2]);
				}
				int[] indices = new int[triangles.Length];
				for (int t = 0; t < indices.Length; t++)
				{
					indices[t] = (int)triangles[t];
				}
				mesh.vertices = vertices;
				mesh.triangles = indices;

				if (adpMesh.HasVertexColors())
				{
					Color[] colors = new Color[numVertices];
					for (int v = 0; v < numVertices; v++)
					{
						colors[v] = new Color(rgba[4 * v], rgba[4 * v + 1], rgba[4 * v + 2], rgba[4 * v + 3]);
					}
					mesh.colors = colors;
				}
				// One plain material covers the single sub-mesh.
				materials.Add(new Material(Shader.Find("Standard")));
			}

			// Normals and bounds are computed after every vertex and triangle is set, since both
			// depend on the final geometry.
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			meshObject.GetComponent<MeshFilter>().mesh = mesh;
			meshObject.GetComponent<MeshRenderer>().materials = materials.ToArray();
		}

		// The texels are RGBA floats, bottom row first.
		private Texture2D CreateTexture(ADPMesh adpMesh, int textureIndex)
		{
			int[] dimensions = new int[2];
			adpMesh.GetTextureDimensions(textureIndex, dimensions);
			int width = dimensions[0];
			int height = dimensions[1];
			float[] texels = new float[4 * width * height];
			adpMesh.GetTextureData(textureIndex, texels);

			// Row order is kept as given; Unity's SetPixels also starts at the bottom row, so no
			// flip is needed.
			Color[] pixels = new Color[width * height];
			for (int p = 0; p < pixels.Length; p++)
			{
				pixels[p] = new Color(texels[4 * p], texels[4 * p + 1], texels[4 * p + 2], texels[4 * p + 3]);
			}
			Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			texture.SetPixels(pixels);
			texture.Apply();
			return texture;
		}

		public ADPMesh LoadADPMesh(string fileName, string directory)
		{
			return ADPGeometry.LoadMesh(fileName, directory, 50000, 1);
		}

		public void SaveADPMesh(string path, int units)
		{
			mADPMesh.SaveMesh(path, units);
		}

		/// <summary>
		/// Saves a copy turned so that, shown in the default view, it looks as in the current view.
		/// </summary>
		public void SaveRotatedMesh(string path, int units)
		{
			// The duplicate takes the rotation, so the kept mesh and the shown object stay
			// unchanged.
			ADPMesh rotatedMesh = mADPMesh.DuplicateMesh();

			// Without a main camera the copy is saved unrotated.
			if (Camera.main != null)
			{
				// native p' = S * R90^-1 * C^-1 * R90 * S * p, where S = (1,1,-1) flips z.
				Quaternion q = Quaternion.Inverse(meshRotation) * Quaternion.Inverse(Camera.main.transform.rotation) * meshRotation;
				float[] translation = new float[] { 0, 0, 0 };
				// Conjugating a rotation by the z flip S turns quaternion (x, y, z, w) into (-x,
				// -y, z, w), which gives the rotation in native coordinates.
				float[] rotation = new float[] { -q.x, -q.y, q.z, q.w };
				float[] scale = new float[] { 1, 1, 1 };
				rotatedMesh.Transform(translation, rotation, scale);
			}
			rotatedMesh.SaveMesh(path, units);
		}

		public void SaveMeshForPrinting(string path, int units)
		{
			ADPMesh printMesh = mADPMesh.DuplicateMesh();
			// Decimation runs on the copy and leaves the kept mesh at full detail.
			printMesh.DecimateMeshForPrint();
			printMesh.SaveMesh(path, units);
		}
	}
}
