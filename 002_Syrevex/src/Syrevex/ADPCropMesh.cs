/*
 * Crops a mesh to a screen rectangle in native code. Start turns the camera projection and the
 * converted object transform into two pinned 16-float arrays, flips the vertical crop bounds, and
 * passes them with the mesh handle to the native call. IsCompleted reports the native status as a
 * bool, and Finish wraps the handle that native code returns in a new ADPMesh. Only Start receives
 * the mesh handle, so the later calls rely on state held by the native library.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Syrevex
{
    public class ADPCropMesh
    {
        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 ADP_CropMesh_Start(UInt32 handle,
                                                IntPtr projection,
                                                IntPtr transform,
                                                UInt32 screenWidth,
                                                UInt32 screenHeight,
                                                UInt32 cropLeft,
                                                UInt32 cropRight,
                                                UInt32 cropTop,
                                                UInt32 cropBottom);

        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 ADP_CropMesh_IsCompleted();

        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 ADP_CropMesh_Finish();

        public ADPCropMesh()
        {
        }

        /// <summary>
        /// Returns the native status cast to int, so a value above int.MaxValue comes back
        /// negative. Sizes and crop bounds are cast to UInt32 without a check, so a negative value
        /// wraps to a large unsigned one.
        /// </summary>
        public int Start(ADPMesh mesh,
                         Matrix4x4 projection,
                         Matrix4x4 transform,
                         int screenWidth, int screenHeight,
                         int cropLeft, int cropRight, int cropTop, int cropBottom)
        {
            float[] projectionData = new float[16];
            float[] transformData = new float[16];

            // Elements are copied row by row, so index 4*row+column holds the element in that row
            // and column; for example, index 6 is m12.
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
            // The conversion has no translation, turns 90 degrees about X and mirrors Z. SetTRS
            // fills every element, so the all-zero starting matrix does not matter. Because it
            // sits on the right of the product, the conversion acts on a point before transform
            // does.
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

            // Pinning keeps the arrays at fixed addresses while native code reads them. The pins
            // are released right after the call, so the pointers are valid only during it.
            GCHandle projectionHandle = GCHandle.Alloc(projectionData, GCHandleType.Pinned);
            GCHandle transformHandle = GCHandle.Alloc(transformData, GCHandleType.Pinned);

            // Top and bottom are measured back from screenHeight, which also swaps them: with
            // screenHeight 1080, cropTop 100 and cropBottom 900, the native side gets top 180 and
            // bottom 980. Left and right pass through unchanged.
            int result = (int)ADP_CropMesh_Start(handle: mesh.Handle, projection: projectionHandle.AddrOfPinnedObject(), transform: transformHandle.AddrOfPinnedObject(), screenWidth: (UInt32)screenWidth, screenHeight: (UInt32)screenHeight, cropLeft: (uint)cropLeft, cropRight: (uint)cropRight, cropTop: (uint)(screenHeight - cropBottom), cropBottom: (uint)(screenHeight - cropTop));

            if (projectionHandle.IsAllocated) { projectionHandle.Free(); }
            if (transformHandle.IsAllocated) { transformHandle.Free(); }

            return result;
        }

        public bool IsCompleted()
        {
            UInt32 result = ADP_CropMesh_IsCompleted();
            return (result != 0);
        }

        public ADPMesh Finish()
        {
            UInt32 meshHandle = ADP_CropMesh_Finish();
            return new ADPMesh(meshHandle);
        }
    }
}
