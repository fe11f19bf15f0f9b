// Stands in for UnityEngine.Camera: projections and point conversions with Unity's formulas; it renders nothing.
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2 }

	public sealed class Camera : Behaviour
	{
		Matrix4x4? customProjection;
		float? customAspect;

		public float fieldOfView { get; set; } = 60;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0);
		public bool useOcclusionCulling { get; set; } = true;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

		public static Camera main {
			get {
				foreach (var go in Player.objects.ToArray()) {
					if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					var c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect {
			get { var r = rect; float w = TargetWidth, h = TargetHeight; return new Rect(r.x * w, r.y * h, r.width * w, r.height * h); }
			set { float w = TargetWidth, h = TargetHeight; rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h); }
		}
		public float aspect {
			get { if (customAspect.HasValue) return customAspect.Value; var r = pixelRect; return r.height > 0 ? r.width / r.height : 1; }
			set { customAspect = value; }
		}

		public Matrix4x4 projectionMatrix {
			get {
				if (customProjection.HasValue) return customProjection.Value;
				if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
				float h = orthographicSize, w = h * aspect;
				return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
			}
			set { customProjection = value; }
		}
		public Matrix4x4 worldToCameraMatrix {
			get { return Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
		}

		public Vector3 WorldToViewportPoint(Vector3 p) {
			var v = worldToCameraMatrix.MultiplyPoint3x4(p);
			var clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1);
			float w = clip.w == 0 ? 1e-6f : clip.w;
			return new Vector3((clip.x / w + 1) / 2, (clip.y / w + 1) / 2, -v.z);
		}
		public Vector3 ViewportToScreenPoint(Vector3 v) { var r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		public Vector3 ScreenToViewportPoint(Vector3 s) { var r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		public Vector3 ViewportToWorldPoint(Vector3 v) {
			var proj = projectionMatrix;
			float zc = -v.z;
			float ndcZ = (proj.m22 * zc + proj.m23) / (proj.m32 * zc + proj.m33);
			return (proj * worldToCameraMatrix).inverse.MultiplyPoint(new Vector3(2 * v.x - 1, 2 * v.y - 1, ndcZ));
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }

		/// <summary>
		/// Draws nothing, unlike Unity, where Render draws the camera's view into its target.
		/// </summary>
		public void Render() { }
	}
}
