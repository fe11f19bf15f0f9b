/*
 * Trims a mesh through the native library using a start-poll-finish pattern. Start converts the
 * two points and the camera direction from Unity vectors into float arrays, pins them and passes
 * them with the mesh handle. The caller then polls IsCompleted and, once it is true, calls Finish
 * to get the trimmed mesh as a new ADPMesh owning the result handle.
 */
using UnityEngine;
using System; 
using System.Runtime.InteropServices;

namespace Syrevex
{

    public class ADPTrimMesh
    {
        [DllImport("UnityADP", EntryPoint = "ADP_TrimMesh_Start", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_TrimMesh_Start(uint handle, IntPtr startPoint, IntPtr endPoint, IntPtr camDirection);

        [DllImport("UnityADP", EntryPoint = "ADP_TrimMesh_IsCompleted", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_TrimMesh_IsCompleted();

        [DllImport("UnityADP", EntryPoint = "ADP_TrimMesh_Finish", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_TrimMesh_Finish();


        public int Start(ADPMesh mesh, Vector3 startPoint, Vector3 endPoint, Vector3 camDirection)
        {
            // Each Vector3 is copied into a three-float array in x, y, z order so the native side
            // can read it as a plain float pointer.
            float[] start = new float[3];
            float[] end = new float[3];
            float[] camDir = new float[3];

            start[0] = startPoint.x;
            start[1] = startPoint.y;
            start[2] = startPoint.z;
            
            end[0] = endPoint.x;
            end[1] = endPoint.y;
            end[2] = endPoint.z;
            
            camDir[0] = camDirection.x;
            camDir[1] = camDirection.y;
            camDir[2] = camDirection.z;

            // The arrays are pinned only until the native call returns; all three pins are freed
            // before returning the status.
            GCHandle startPoint_handle = GCHandle.Alloc(start, GCHandleType.Pinned);
            GCHandle endPoint_handle = GCHandle.Alloc(end, GCHandleType.Pinned);
            GCHandle camDirection_handle = GCHandle.Alloc(camDir, GCHandleType.Pinned);
			int result = (int)ADP_TrimMesh_Start(mesh.Handle, startPoint_handle.AddrOfPinnedObject(),
			                                                  endPoint_handle.AddrOfPinnedObject(),
														      camDirection_handle.AddrOfPinnedObject());
            if (startPoint_handle.IsAllocated)
                startPoint_handle.Free();
            if (endPoint_handle.IsAllocated)
                endPoint_handle.Free();
            if (camDirection_handle.IsAllocated)
                camDirection_handle.Free();
			return result;
        }

        public bool IsCompleted()
        {
			return(0 != ADP_TrimMesh_IsCompleted());
        }

        public ADPMesh Finish()
        {
			// Returns a new wrapper without checking the handle; it owns the result from then on.
			uint handle = ADP_TrimMesh_Finish();

			ADPMesh trimmedMesh = new ADPMesh(handle);

			return trimmedMesh;
        }

    }

}
