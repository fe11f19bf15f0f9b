/*
 * On Android, copies a fixed list of sample model, material and texture files from the packaged
 * app assets into persistent storage at startup, skipping any file already there.
 */
using UnityEngine;
using System.IO;

namespace Syrevex
{
	public class AndroidInstall : MonoBehaviour
	{
		// Use this for initialization
		void Awake ()
		{
			string[] filesNeeded = new string[] { "colgate.obj","colgate.mtl","colgate_tex_image_1.jpg","colgate_tex_image_2.jpg",
						"teapot.obj","teapot.mtl",
						"sphereR10.obj","sphereR10.mtl",
						"Pyramid10.obj","Pyramid10.mtl"};
			
			if(Application.platform == RuntimePlatform.Android) {
				InstallStreamingAssets(filesNeeded);
			}

		}
		
		private void InstallStreamingAssets(string[] filesNeeded)
		{
			string persistPath = Application.persistentDataPath + "/";
			
			foreach(string basename in filesNeeded) {
				Debug.Log("basename = " + basename);
				if(!File.Exists(persistPath + basename)) {
					WWW wwwFile = new WWW("jar:file://" + Application.dataPath + "!/assets/" + basename);
					// Busy-waits on the main thread until the read finishes, so Awake blocks for
					// the whole copy.
					while(!wwwFile.isDone) { }			
					if(!string.IsNullOrEmpty(wwwFile.error)) {
						// A failed read clears the path and stops the loop, leaving later files
						// uncopied.
						persistPath = string.Empty;
						break;
					}
					File.WriteAllBytes(persistPath + basename, wwwFile.bytes);	
				}
			}
		}
		
		
	}
}
