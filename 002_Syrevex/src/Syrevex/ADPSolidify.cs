/*
 * Runs the native solidify operation on a mesh as a start, poll, finish sequence. Start passes the
 * mesh handle, IsCompleted is polled until it reports nonzero, and Finish then wraps the result
 * handle in a new ADPMesh that owns it.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace Syrevex
{
    public class ADPSolidify
    {
        [DllImport("UnityADP", EntryPoint = "ADP_Solidify_Start", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Solidify_Start(uint handle);

        [DllImport("UnityADP", EntryPoint = "ADP_Solidify_IsCompleted", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Solidify_IsCompleted();

        [DllImport("UnityADP", EntryPoint = "ADP_Solidify_Finish", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Solidify_Finish();


        /// <summary>
        /// The native unsigned result is cast to int and returned as is.
        /// </summary>
        public int Start(ADPMesh mesh)
        {
			int result = (int)ADP_Solidify_Start(mesh.Handle);
			return result;
        }

        public bool IsCompleted()
        {
			bool result = 0 != ADP_Solidify_IsCompleted();
			return result;
        }

        /// <summary>
        /// The completion and finish calls take no handle, so the native side keeps track of the
        /// running operation itself.
        /// </summary>
        public ADPMesh Finish()
        {
			uint handle = ADP_Solidify_Finish();

			ADPMesh completedMesh = new ADPMesh(handle);

			return completedMesh;
        }

    }

}
