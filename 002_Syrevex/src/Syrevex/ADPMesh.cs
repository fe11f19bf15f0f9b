/*
 * Wraps a native mesh handle from the UnityADP library and exposes queries, geometry export,
 * transforms and editing operations on it. Each public method passes the stored handle to a
 * matching native entry point. Array arguments are pinned for the duration of the call so native
 * code can read or write them through a raw pointer. Operations that yield a new mesh (duplicate,
 * create) return a fresh ADPMesh around the new handle. The finalizer releases the handle, so an
 * ADPMesh owns exactly the handle it was built with.
 */
using UnityEngine;
using System; 
using System.IO;
using System.Runtime.InteropServices;

namespace Syrevex
{
    public class ADPMesh
    {
        private ADPMesh mesh;
        /// <summary>
        /// Native handle for this mesh; it is set only by the constructor and passed to every
        /// native call.
        /// </summary>
        private uint _Handle;

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_GetNumVertices", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Mesh_GetNumVertices(uint handle);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_GetNumTriangles", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Mesh_GetNumTriangles(uint handle);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_HasVertexColors", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Mesh_HasVertexColors(uint handle);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_HasTexture", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Mesh_HasTexture(uint handle);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_GetNumTextures", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Mesh_GetNumTextures(uint handle);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_GetTextureDimensions", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_Mesh_GetTextureDimensions(uint handle, Int32 textureIndex, IntPtr dimensions);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_GetTextureData", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_Mesh_GetTextureData(uint handle, Int32 textureIndex, IntPtr texels);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_GetGeometry", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_Mesh_GetGeometry(uint handle, IntPtr vertices, IntPtr triangles, IntPtr colors);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_GetGeometryWithTexCoords", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_Mesh_GetGeometryWithTexCoords(uint handle, Int32 textureIndex, IntPtr vertices, IntPtr uvs, IntPtr triangles, ref uint numVertices, ref uint numTriangles);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_GetBoundingBox", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_Mesh_GetBoundingBox(uint handle, IntPtr bbox);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_Release", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_Mesh_Release(uint handle);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_Duplicate", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_Mesh_Duplicate(uint handle);

        /// <summary>
        /// Exported as a save entry point taking a Unicode path and no units argument, unlike
        /// ADP_MeshSave below.
        /// </summary>
        [DllImport("UnityADP", EntryPoint = "ADP_SaveMesh",  CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_SaveMesh(uint Mesh, string Path);

        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_Rotate", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_Mesh_Rotate(uint handle, IntPtr rotationAngles);
        
        [DllImport("UnityADP", EntryPoint = "ADP_Mesh_Transform", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_Mesh_Transform(uint handle, IntPtr translation, IntPtr rotationQuat, IntPtr scale);

        [DllImport("UnityADP", EntryPoint = "ADP_MeshCreate", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_MeshCreate();

        [DllImport("UnityADP", EntryPoint = "ADP_MeshRefine", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_MeshRefine (uint handle);

        [DllImport("UnityADP", EntryPoint = "ADP_MeshDecimate", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_MeshDecimate(uint handle, Int32 numTriangles);

        [DllImport("UnityADP", EntryPoint = "ADP_MeshDecimateForPrint", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_MeshDecimateForPrint(uint handle);

        [DllImport("UnityADP", EntryPoint = "ADP_MeshSave", CharSet=CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void ADP_MeshSave(uint handle, string path, Int32 units);

        [DllImport("UnityADP", EntryPoint = "ADP_MeshDuplicate", CharSet=CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_MeshDuplicate(uint handle);

        [DllImport("UnityADP", EntryPoint = "ADP_MeshPack", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ADP_MeshPack(uint handle);

        /// <summary>
        /// Takes ownership of the handle: the finalizer releases it, so a handle must not be given
        /// to more than one ADPMesh.
        /// </summary>
        public ADPMesh(uint handle)
        {
            Handle = handle;
        }

        public uint GetNumVertices()
        {
            return ADP_Mesh_GetNumVertices(Handle);
        }

        public uint GetNumTriangles()
        {
            return ADP_Mesh_GetNumTriangles(Handle);
        }

        public bool HasVertexColors()
        {
            // The native flag is an unsigned integer; any nonzero value counts as true.
            return 0 != ADP_Mesh_HasVertexColors(Handle);
        }

        public bool HasTexture()
        {
            return 0 != ADP_Mesh_HasTexture(Handle);
        }

        public uint GetNumTextures()
        {
            return ADP_Mesh_GetNumTextures(Handle);
        }

        /// <summary>
        /// No length is passed, so the dimensions array must already be large enough for what the
        /// native side writes for this texture index.
        /// </summary>
        public void GetTextureDimensions(Int32 textureIndex, Int32[] dimensions)
        {
            // Pinning keeps the garbage collector from moving the array while native code writes
            // through its address; the pin is freed right after the call.
            GCHandle dimensions_handle = GCHandle.Alloc(dimensions, GCHandleType.Pinned);
            ADP_Mesh_GetTextureDimensions(Handle, textureIndex, dimensions_handle.AddrOfPinnedObject());
            if (dimensions_handle.IsAllocated)
                dimensions_handle.Free();
        }

        /// <summary>
        /// The caller allocates texels; its size has to match the texture, which can be read
        /// beforehand with GetTextureDimensions.
        /// </summary>
        public void GetTextureData(Int32 textureIndex, float[] texels)
        {
            GCHandle texels_handle = GCHandle.Alloc(texels, GCHandleType.Pinned);
            ADP_Mesh_GetTextureData(Handle, textureIndex, texels_handle.AddrOfPinnedObject());
            if (texels_handle.IsAllocated)
                texels_handle.Free();
        }

        /// <summary>
        /// Note the argument order differs from the native call, which takes vertices, triangles,
        /// colors; all three arrays are pinned and handed over in that native order.
        /// </summary>
        public void GetGeometry(float[] vertices, float[] colors, uint[] triangles)
        {
            // No sizes are passed, so each buffer must already be large enough, e.g. sized from
            // GetNumVertices and GetNumTriangles before this call.
            GCHandle vertices_handle = GCHandle.Alloc(vertices, GCHandleType.Pinned);
            GCHandle triangles_handle = GCHandle.Alloc(triangles, GCHandleType.Pinned);
            GCHandle colors_handle = GCHandle.Alloc(colors, GCHandleType.Pinned);
            ADP_Mesh_GetGeometry(Handle, vertices_handle.AddrOfPinnedObject(), triangles_handle.AddrOfPinnedObject(), colors_handle.AddrOfPinnedObject());
            if (vertices_handle.IsAllocated)
                vertices_handle.Free();
            if (triangles_handle.IsAllocated)
                triangles_handle.Free();
            if (colors_handle.IsAllocated)
                colors_handle.Free();
        }

        /// <summary>
        /// numVertices and numTriangles are passed by reference, so the native call can report
        /// counts back into the caller's variables.
        /// </summary>
        public void GetGeometryWithTexCoords(Int32 textureIndex, float[] vertices, float[] uvs, uint[] triangles, ref uint numVertices, ref uint numTriangles)
        {
            GCHandle vertices_handle = GCHandle.Alloc(vertices, GCHandleType.Pinned);
            GCHandle uvs_handle = GCHandle.Alloc(uvs, GCHandleType.Pinned);
            GCHandle triangles_handle = GCHandle.Alloc(triangles, GCHandleType.Pinned);
            ADP_Mesh_GetGeometryWithTexCoords(Handle, textureIndex, vertices_handle.AddrOfPinnedObject(), uvs_handle.AddrOfPinnedObject(), triangles_handle.AddrOfPinnedObject(),
                ref numVertices, ref numTriangles);
            if (vertices_handle.IsAllocated)
                vertices_handle.Free();
            if (uvs_handle.IsAllocated)
                uvs_handle.Free();
            if (triangles_handle.IsAllocated)
                triangles_handle.Free();
        }

        /// <summary>
        /// The native side writes the bounds into the pinned bbox array, which must be big enough
        /// for its output.
        /// </summary>
        public void GetBoundingBox(float[] bbox)
        {
            GCHandle bbox_handle = GCHandle.Alloc(bbox, GCHandleType.Pinned);
            ADP_Mesh_GetBoundingBox(Handle, bbox_handle.AddrOfPinnedObject());
            if (bbox_handle.IsAllocated)
                bbox_handle.Free();
        }

        /// <summary>
        /// Wraps whatever handle ADP_Mesh_Duplicate returns without checking it; DuplicateMesh uses
        /// a different entry point and throws on a zero handle.
        /// </summary>
        public ADPMesh Duplicate()
        {
            uint handle = ADP_Mesh_Duplicate(Handle);
            return new ADPMesh(handle);
        }

		/// <summary>
		/// Uses ADP_SaveMesh with only the file name; SaveMesh below uses ADP_MeshSave and also
		/// passes a units value.
		/// </summary>
		public void Save(string filename)
		{
			ADP_SaveMesh(Handle, filename);
		}

        /// <summary>
        /// The angles array is pinned only for the call, so the native side reads it during the
        /// call.
        /// </summary>
        public void Rotate(float[] rotationAngles)
	    {
            GCHandle rotationAngles_handle = GCHandle.Alloc(rotationAngles, GCHandleType.Pinned);
            ADP_Mesh_Rotate(Handle, rotationAngles_handle.AddrOfPinnedObject());
            if (rotationAngles_handle.IsAllocated)
                rotationAngles_handle.Free();
	    }

        /// <summary>
        /// Translation, rotation quaternion and scale are each pinned and passed as separate
        /// pointers in one native call.
        /// </summary>
        public void Transform(float[] translation, float[] rotationQuat, float[] scale)
        {
            GCHandle translation_handle = GCHandle.Alloc(translation, GCHandleType.Pinned);
            GCHandle rotationQuat_handle = GCHandle.Alloc(rotationQuat, GCHandleType.Pinned);
            GCHandle scale_handle = GCHandle.Alloc(scale, GCHandleType.Pinned);
            ADP_Mesh_Transform(Handle, translation_handle.AddrOfPinnedObject(), rotationQuat_handle.AddrOfPinnedObject(), scale_handle.AddrOfPinnedObject());
            if (translation_handle.IsAllocated)
                translation_handle.Free();
            if (rotationQuat_handle.IsAllocated)
                rotationQuat_handle.Free();
            if (scale_handle.IsAllocated)
                scale_handle.Free();
        }

	    /// <summary>
	    /// Runs when the garbage collector finalizes the wrapper and hands the handle back to the
	    /// native library.
	    /// </summary>
	    ~ADPMesh()
        {
            ADP_Mesh_Release(Handle);
        }

        public UInt32 Handle
        {
            get { return _Handle; }
            private set { _Handle = value; }
        }

        public class MeshOperationException : Exception
        {
            public MeshOperationException() { }
            public MeshOperationException(string message) : base(message) { }
            public MeshOperationException(string message, Exception inner) : base(message, inner) { }
        }

        /// <summary>
        /// Works through a static native call, so the current instance's handle is not used; a zero
        /// handle becomes a MeshOperationException.
        /// </summary>
        public ADPMesh CreateMesh()
        {
            uint handle = ADP_MeshCreate();
            if(0 != handle)
            {
                return new ADPMesh(handle);
            }

            throw new MeshOperationException("unable to create mesh");
        }

        /// <summary>
        /// ADP_MeshRefine reports failure with zero, which is turned into an exception so callers
        /// cannot continue silently.
        /// </summary>
        public void RefineMesh()
        {
           if(0 == ADP_MeshRefine(Handle))
            {
                throw new MeshOperationException("unable to decimate mesh");
            }
        }

       
        /// <summary>
        /// numTriangles is passed straight to the native decimator; a zero return raises
        /// MeshOperationException.
        /// </summary>
        public void DecimateMesh(Int32 numTriangles)
        {
            if(0 == ADP_MeshDecimate(Handle, numTriangles))
            {
                throw new MeshOperationException("unable to decimate mesh");
            }
        }

        public void DecimateMeshForPrint()
        {
            if(0 == ADP_MeshDecimateForPrint(Handle))
            {
                throw new MeshOperationException("unable to decimate mesh for print");
            }
        }

        /// <summary>
        /// units is forwarded unchanged to the native save routine.
        /// </summary>
        public void SaveMesh(string path, Int32 units)
        {
            ADP_MeshSave(Handle, path, units);
        }

        /// <summary>
        /// Returns a new ADPMesh owning the duplicate's handle; a zero handle throws.
        /// </summary>
        public ADPMesh DuplicateMesh()
        {
            uint handle = ADP_MeshDuplicate(Handle);
            if(0 != handle)
            {
                return new ADPMesh(handle);
            }

            throw new MeshOperationException("could not load mesh");
        }

        /// <summary>
        /// A zero result from ADP_MeshPack raises MeshOperationException.
        /// </summary>
        public void PackMesh()
        {
            if(0 == ADP_MeshPack(Handle))
            {
                throw new MeshOperationException("unable to pack mesh");
            }
        }

    }

}
