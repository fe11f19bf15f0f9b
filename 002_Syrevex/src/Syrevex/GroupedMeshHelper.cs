using UnityEngine;

namespace Syrevex
{
	/// <summary>
	/// The world centre of the renderers under this object, which MaxCamera orbits around.
	/// </summary>
	public class GroupedMeshHelper : MonoBehaviour
	{
		public Vector3 center;
		private bool centerUpdateRequested = true;

		public void RequestCenterUpdate()
		{
			centerUpdateRequested = true;
		}

		void Update()
		{
			if (centerUpdateRequested)
			{
				Renderer[] renderers = GetComponentsInChildren<Renderer>();
				if (renderers.Length > 0)
				{
					Bounds bounds = renderers[0].bounds;
					foreach (Renderer renderer in renderers)
					{
						bounds.Encapsulate(renderer.bounds);
					}
					center = bounds.center;
				}
				else
				{
					center = transform.position;
				}
				centerUpdateRequested = false;
			}
		}
	}
}
