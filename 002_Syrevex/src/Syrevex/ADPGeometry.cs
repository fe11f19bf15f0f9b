/*
 * Loads a mesh file through the native UnityADP library and wraps the returned handle in an
 * ADPMesh, which from then on owns the handle and releases it when finalized. A zero handle from
 * the native loader is treated as failure.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

namespace Syrevex
{
    public class ADPGeometry
    {

        [DllImport("UnityADP", EntryPoint = "ADP_MeshLoad", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_MeshLoad(string path, Int32 vertexLimit, Int32 units);

        public class MeshCreationException : Exception 
        {
            public MeshCreationException() { }
            public MeshCreationException(string message) : base(message) { }
            public MeshCreationException(string message, Exception inner) : base(message, inner) { }

        }

	    public static ADPMesh LoadMesh(string fileName, string filePath, Int32 vertexLimit, Int32 units)
	    {
            // The folder and file name are joined with a forward slash, so "Scans" and "a.ply"
            // become "Scans/a.ply".
            string fullPath = filePath + "/" + fileName;
            uint handle = ADP_MeshLoad(fullPath, vertexLimit, units);
            // A zero handle means the native load failed, so it is logged and turned into a
            // MeshCreationException instead of an unusable mesh.
            if(0 != handle)
            {
                return new ADPMesh(handle);
            }

            Debug.Log("could not load mesh");
            throw new MeshCreationException("could not load mesh");
    	}

    }

}
