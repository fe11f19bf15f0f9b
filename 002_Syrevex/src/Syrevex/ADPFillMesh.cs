/*
 * Fills the part of a mesh that a screen mask selects, in native code. StartSession opens a
 * session on a mesh handle, and CompleteSession or CancelSession closes it; neither takes a
 * handle, so the open session is native state. Start and Test each pack the projection and the
 * converted object transform into pinned row-major float arrays, shrink the Color32 mask to its
 * alpha bytes, and hand them with the mesh handle to native code. Start returns the native status,
 * IsCompleted turns the native flag into a bool, Finish wraps the returned handle in a new
 * ADPMesh, and Test reports whether the native mask test returned nonzero.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Syrevex
{
    public class ADPFillMesh
    {
        // Session
        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern void ADP_FillMesh_StartSession(UInt32 handle);

        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern void ADP_FillMesh_CompleteSession();

        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern void ADP_FillMesh_CancelSession();

        //fill
        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 ADP_FillMesh_Start(UInt32 handle,
                                                IntPtr projection,
                                                IntPtr transform,
                                                UInt32 screenWidth,
                                                UInt32 screenHeight,
                                                IntPtr maskData);

        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 ADP_FillMesh_IsCompleted();


        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 ADP_FillMesh_Finish();

        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 ADP_FillMesh_TestMask(UInt32 handle,
                                                  IntPtr projection,
                                                  IntPtr transform,
                                                  UInt32 screenWidth,
                                                  UInt32 screenHeight,
                                                  IntPtr maskData);

        /// <summary>
        /// Keeps no fields; all work is done by the native calls.
        /// </summary>
        public ADPFillMesh()
        {
        }

        /// <summary>
        /// Start a fill session.
        /// Executes the process: Fill.
        /// Requires a ADPMesh to fill.
        /// </summary>
        public void StartSession(ADPMesh mesh)
        {
            ADP_FillMesh_StartSession(mesh.Handle);
        }

        /// <summary>
        /// Completes a fill session.
        /// Freezes updated mesh data.
        /// </summary>
        public void CompleteSession()
        {
            ADP_FillMesh_CompleteSession();
        }

        /// <summary>
        /// Cancels a fill session.
        /// Reverts mesh to original state.
        /// </summary>
        public void CancelSession()
        {
            ADP_FillMesh_CancelSession();
        }

        /// <summary>
        /// The native status is cast to int, so a value above int.MaxValue is returned as a
        /// negative number. mask is read as screenHeight rows of screenWidth pixels and must be at
        /// least that long, or the copy loop throws IndexOutOfRangeException.
        /// </summary>
        public int Start(ADPMesh mesh,
                        Matrix4x4 projection,
                        Matrix4x4 transform,
                        int screenWidth, int screenHeight, Color32[] mask)
        {
            float[] projectionData = new float[16];
            float[] transformData = new float[16];

            // Row-major copy: index 4*row+column takes the element in that row and column, so
            // index 14 is m32.
            projectionData[0] = projection.m00;
            projectionData[1] = projection.m01;
            projectionData[2] = projection.m02;
            projectionData[3] = projection.m03;
            projectionData[4] = projection.m10;
            projectionData[5] = projection.m11;
            projectionData[6] = projection.m12;
            projectionData[7] = projection.m13;
            projectionData[8] = projection.m20;
            projectionData[9] = projection.m21;
            // Only this element changes: a Unity m22 of -1.5 is sent as 1.5. Test below sends it
            // as is.
            projectionData[10] = -projection.m22; //inverse sign
            projectionData[11] = projection.m23;
            projectionData[12] = projection.m30;
            projectionData[13] = projection.m31;
            projectionData[14] = projection.m32;
            projectionData[15] = projection.m33;

            // Unity to syrevex matrix conversion
            Matrix4x4 unityToSyrevex = new Matrix4x4();
            // Zero translation, a 90 degree rotation about X and scale -1 on Z. SetTRS overwrites
            // the whole matrix, and with the conversion on the right of the product, a point is
            // converted first and then moved by transform.
            unityToSyrevex.SetTRS(new Vector3(0, 0, 0), Quaternion.Euler(90, 0, 0), new Vector3(1, 1, -1));
            Matrix4x4 modifiedTransform = transform * unityToSyrevex;
            transformData[0] = modifiedTransform.m00;
            transformData[1] = modifiedTransform.m01;
            transformData[2] = modifiedTransform.m02;
            transformData[3] = modifiedTransform.m03;
            transformData[4] = modifiedTransform.m10;
            transformData[5] = modifiedTransform.m11;
            transformData[6] = modifiedTransform.m12;
            transformData[7] = modifiedTransform.m13;
            transformData[8] = modifiedTransform.m20;
            transformData[9] = modifiedTransform.m21;
            transformData[10] = modifiedTransform.m22;
            transformData[11] = modifiedTransform.m23;
            transformData[12] = modifiedTransform.m30;
            transformData[13] = modifiedTransform.m31;
            transformData[14] = modifiedTransform.m32;
            transformData[15] = modifiedTransform.m33;

            // The arrays stay pinned only until the native call returns, so native code receives
            // addresses that hold still for the duration of that call.
            GCHandle projectionHandle = GCHandle.Alloc(projectionData, GCHandleType.Pinned);
            GCHandle transformHandle = GCHandle.Alloc(transformData, GCHandleType.Pinned);

            // Keeps just the alpha channel, one byte per pixel. A zero width or height gives an
            // empty array, and no pixel is read.
            byte[] maskData = new byte[screenWidth * screenHeight];
            int index = 0;
            for (int y = 0; y < screenHeight; ++y)
            {
                int yPos = y * screenWidth;
                for (int x = 0; x < screenWidth; ++x)
                {
                    // index always equals yPos + x, so on a 3-wide screen pixel x=2, y=1 is read
                    // from mask[5] and stored at maskData[5].
                    maskData[index] = mask[yPos + x].a;
                    ++index;
                }
            }
            GCHandle maskHandle = GCHandle.Alloc(maskData, GCHandleType.Pinned);

            int result = (int)ADP_FillMesh_Start(handle: mesh.Handle, projection: projectionHandle.AddrOfPinnedObject(), transform: transformHandle.AddrOfPinnedObject(), screenWidth: (UInt32)screenWidth, screenHeight: (UInt32)screenHeight, maskData: maskHandle.AddrOfPinnedObject());

            if (projectionHandle.IsAllocated) { projectionHandle.Free(); }
            if (transformHandle.IsAllocated) { transformHandle.Free(); }
            if (maskHandle.IsAllocated) { maskHandle.Free(); }

            return result;
        }

        /// <summary>
        /// Any nonzero value from native code means completed.
        /// </summary>
        public bool IsCompleted()
        {
            UInt32 result = ADP_FillMesh_IsCompleted();
            return (result != 0);
        }

        /// <summary>
        /// A new ADPMesh object is created on every call around the handle native code returns.
        /// </summary>
        public ADPMesh Finish()
        {
            UInt32 meshHandle = ADP_FillMesh_Finish();
            return new ADPMesh(meshHandle);
        }

        /// <summary>
        /// Builds the same arrays and mask bytes as Start but calls the native mask test, returning
        /// true for a nonzero result. Unlike Start, it passes projection element 10 with its sign
        /// unchanged.
        /// </summary>
        public bool Test(ADPMesh mesh,
                          Matrix4x4 projection,
                          Matrix4x4 transform,
                          int screenWidth, int screenHeight, Color32[] mask)
        {
            float[] projectionData = new float[16];
            float[] transformData = new float[16];

            projectionData[0] = projection.m00;
            projectionData[1] = projection.m01;
            projectionData[2] = projection.m02;
            projectionData[3] = projection.m03;
            projectionData[4] = projection.m10;
            projectionData[5] = projection.m11;
            projectionData[6] = projection.m12;
            projectionData[7] = projection.m13;
            projectionData[8] = projection.m20;
            projectionData[9] = projection.m21;
            projectionData[10] = projection.m22;
            projectionData[11] = projection.m23;
            projectionData[12] = projection.m30;
            projectionData[13] = projection.m31;
            projectionData[14] = projection.m32;
            projectionData[15] = projection.m33;

            // Unity to syrevex matrix conversion
            Matrix4x4 unityToSyrevex = new Matrix4x4();
            unityToSyrevex.SetTRS(new Vector3(0, 0, 0), Quaternion.Euler(90, 0, 0), new Vector3(1, 1, -1));
            Matrix4x4 modifiedTransform = transform * unityToSyrevex;
            transformData[0] = modifiedTransform.m00;
            transformData[1] = modifiedTransform.m01;
            transformData[2] = modifiedTransform.m02;
            transformData[3] = modifiedTransform.m03;
            transformData[4] = modifiedTransform.m10;
            transformData[5] = modifiedTransform.m11;
            transformData[6] = modifiedTransform.m12;
            transformData[7] = modifiedTransform.m13;
            transformData[8] = modifiedTransform.m20;
            transformData[9] = modifiedTransform.m21;
            transformData[10] = modifiedTransform.m22;
            transformData[11] = modifiedTransform.m23;
            transformData[12] = modifiedTransform.m30;
            transformData[13] = modifiedTransform.m31;
            transformData[14] = modifiedTransform.m32;
            transformData[15] = modifiedTransform.m33;
 
            // As in Start, these pins and the mask pin below are freed right after the native
            // call.
            GCHandle projectionHandle = GCHandle.Alloc(projectionData, GCHandleType.Pinned);
            GCHandle transformHandle = GCHandle.Alloc(transformData, GCHandleType.Pinned);

            // Same alpha-only copy as Start, so mask must again hold screenWidth*screenHeight
            // entries in row order.
            byte[] maskData = new byte[screenWidth * screenHeight];
            int index = 0;
            for (int y = 0; y < screenHeight; ++y)
            {
                int yPos = y * screenWidth;
                for (int x = 0; x < screenWidth; ++x)
                {
                    maskData[index] = mask[yPos + x].a;
                    ++index;
                }
            }
            GCHandle maskHandle = GCHandle.Alloc(maskData, GCHandleType.Pinned);

            int result = (int)ADP_FillMesh_TestMask(handle: mesh.Handle, projection: projectionHandle.AddrOfPinnedObject(), transform: transformHandle.AddrOfPinnedObject(), screenWidth: (UInt32)screenWidth, screenHeight: (UInt32)screenHeight, maskData: maskHandle.AddrOfPinnedObject());

            if (projectionHandle.IsAllocated) { projectionHandle.Free(); }
            if (transformHandle.IsAllocated) { transformHandle.Free(); }
            if (maskHandle.IsAllocated) { maskHandle.Free(); }

            return (0 != result);
        }
    }
}
