/*
 * Wraps a native color adjustment of a mesh: the constructor opens it for one mesh handle,
 * contrast and brightness are then set, and the adjustment is then completed or cancelled. None of
 * the native setters or the end calls take a handle, so the native library keeps track of which
 * mesh is being adjusted, and these calls act on the adjustment opened most recently.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Syrevex
{
    public class ADPColorMesh
    {
        // Session
        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern void ADP_Fusion_StartColorAdjustment(UInt32 handle);

        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern void ADP_Fusion_SetContrast(float contrast);

        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern void ADP_Fusion_SetBrightness(float brightness);

        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern void ADP_Fusion_CompleteColorAdjustment();

        [DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
        static extern void ADP_Fusion_CancelColorAdjustment();

        /// <summary>
        /// The adjustment is opened here, so each new instance starts a new adjustment on the given
        /// mesh.
        /// </summary>
        public ADPColorMesh(ADPMesh mesh)
        {
            ADP_Fusion_StartColorAdjustment(mesh.Handle);
        }

        /// <summary>
        /// Sets the contrast of the mesh colors.
        /// </summary>
        /// <param name="contrast">Contrast value.</param>
        public void SetContrast(float contrast)
        {
            ADP_Fusion_SetContrast(contrast);
        }

        public void SetBrightness(float brightness)
        {
            ADP_Fusion_SetBrightness(brightness);
        }


        public void CompleteAdjustment()
        {
            ADP_Fusion_CompleteColorAdjustment();
        }

        public void CancelAdjustment()
        {
            ADP_Fusion_CancelColorAdjustment();
        }
    }
}
