/*
 * Adjusts the brightness and contrast of the scanned mesh's colours through an ADPColorMesh helper
 * bound to the application's ADP mesh. SetApplication must run before any other call, because it
 * creates that helper. Each adjustment, and Cancel, rebuilds the Unity mesh from the ADP mesh so
 * the view matches it. Apply finalises the adjustment and raises Completed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevex
{
    public class ColorMeshEditor : MonoBehaviour, MeshEditor
    {
        private ScanApplication scanApplication;

        private ADPColorMesh mADPColorMeshHelper;

        public event EventHandler Completed;

        /// <summary>
        /// Always false, so a host never treats this editor as busy.
        /// </summary>
        public bool IsActive
        {
            get { return false; }
        }

        public bool UsesApplyButton
        {
            get { return true; }
        }

        public virtual void Start()
        {
        }

        public void SetApplication(ScanApplication app)
        {
            scanApplication = app;
            mADPColorMeshHelper = new ADPColorMesh(scanApplication.GetADPMesh());
        }

        public virtual void SetModalWaitPanel(GameObject waitPanel)
        {
        }

        public virtual void Apply()
        {
            mADPColorMeshHelper.CompleteAdjustment();
            if (Completed != null)
            {
                Completed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Unlike Apply, Cancel does not raise Completed.
        /// </summary>
        public void Cancel()
        {
            mADPColorMeshHelper.CancelAdjustment();
            scanApplication.CreateUnityMeshFromADPMesh(scanApplication.GetADPMesh());
        }

        /// <summary>
        /// Brightness and contrast are applied at once, so the rebuilt mesh previews the change
        /// before Apply or Cancel.
        /// </summary>
        protected void SetMeshBrightness(float brightness)
        {
            mADPColorMeshHelper.SetBrightness(brightness);
            scanApplication.CreateUnityMeshFromADPMesh(scanApplication.GetADPMesh());
        }

        protected void SetMeshContrast(float contrast)
        {
            mADPColorMeshHelper.SetContrast(contrast);
            scanApplication.CreateUnityMeshFromADPMesh(scanApplication.GetADPMesh());
        }
    }
}
