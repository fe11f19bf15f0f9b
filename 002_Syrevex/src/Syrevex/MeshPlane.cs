/*
 * A MonoBehaviour component with no fields and no behaviour of its own.
 */
using UnityEngine;

namespace Syrevex
{
	public class MeshPlane : MonoBehaviour
	{
		public MeshPlane ()
		{
		}
	}
}
