/*
 * Drives the native surface operation as a three-step sequence: Start with a mesh handle, poll
 * IsCompleted until it returns true, then Finish to receive the result. The finished handle is
 * wrapped in a new ADPMesh that takes ownership of it.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Syrevex
{
    public class ADPSurface
    {
        [DllImport("UnityADP", EntryPoint = "ADP_Surface_Start", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Surface_Start(uint handle);

        [DllImport("UnityADP", EntryPoint = "ADP_Surface_IsCompleted", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Surface_IsCompleted();

        [DllImport("UnityADP", EntryPoint = "ADP_Surface_Finish", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Surface_Finish();


        /// <summary>
        /// Returns the native status value cast to int.
        /// </summary>
        public int Start(ADPMesh mesh)
        {
			int result = (int)ADP_Surface_Start(mesh.Handle);
			return result;
        }

        public bool IsCompleted()
        {
			bool result = 0 != ADP_Surface_IsCompleted();
			return result;
        }

        /// <summary>
        /// Finish takes no handle; the result belongs to the operation begun by the last Start.
        /// </summary>
        public ADPMesh Finish()
        {
			uint handle = ADP_Surface_Finish();

			ADPMesh completedMesh = new ADPMesh(handle);

			return completedMesh;
        }

    }

}
