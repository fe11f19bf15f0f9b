/*
 * Turns on GL wireframe drawing before this camera renders when the flag is set, and turns it off
 * after every render.
 */
using UnityEngine;

namespace Syrevex
{
	public class WireframeRendering : MonoBehaviour
	{
		public bool useWireframeRendering;
	
		public void OnPreRender()
		{
			if(useWireframeRendering)
			{
				GL.wireframe = true;
			}
		}
	
		public void OnPostRender()
		{
			GL.wireframe = false;
		}
	
		public void  SetWireframeRendering(bool useWireframe)
		{
			useWireframeRendering = useWireframe;
		}
	}
}
