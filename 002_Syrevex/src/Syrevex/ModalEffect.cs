using UnityEngine;

namespace Syrevex
{
	public class ModalEffect : MonoBehaviour
	{
		public GameObject mModalPanel;
		public GameObject mCameraObj;

		// The orbit camera on the camera object
		private OrbitCamera mOrbitCamera;

		void Awake()
		{
		}

		void Start()
		{
			mOrbitCamera = mCameraObj.GetComponent<OrbitCamera>();
		}

		void OnEnable()
		{
			if(mOrbitCamera == null)
			{
				Start();
			}
			mOrbitCamera.enabled = false;

		}

		void OnDisable()
		{
			//we need to reenable this if this module is parented to something else
			if(mOrbitCamera == null)
			{
				Start();
			}
			mOrbitCamera.enabled = true;
		}
	}
}
