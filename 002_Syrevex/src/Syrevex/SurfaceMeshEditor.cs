/*
 * Runs one ADPSurface job on the application's mesh as soon as the component starts, then polls it
 * each frame. When the job finishes, it swaps in the result, marks the mesh changed and raises
 * Completed. SetApplication must be called before Start. Apply and Cancel do nothing, and
 * UsesApplyButton returns false.
 */
using System;
using UnityEngine;

namespace Syrevex
{
   public class SurfaceMeshEditor : MonoBehaviour, MeshEditor
   {
      private ScanApplication scanApplication = null;
      private ADPSurface mADPSurfaceHelper = null;
      private bool mSurfacing = false;

      public event EventHandler Completed;

      public bool IsActive
      {
         get { return this.mSurfacing; }
      }

      public bool UsesApplyButton
      {
         get { return false; }
      }

      public virtual void Start()
      {
         this.mADPSurfaceHelper = new ADPSurface();
         OnSurface();
      }

      public void SetApplication(ScanApplication app)
      {
         this.scanApplication = app;
      }

      public virtual void SetModalWaitPanel(GameObject waitPanel)
      {
      }

      protected void UpdateSurface()
      {
         // A null result leaves the mesh untouched, but OnEndSurface still raises Completed.
         if( this.mADPSurfaceHelper.IsCompleted() )
         {
            this.mSurfacing = false;

            ADPMesh adpMesh = this.mADPSurfaceHelper.Finish();
            if ( adpMesh != null )
            {
               this.scanApplication.CreateUnityMeshFromADPMesh(adpMesh);
               this.scanApplication.SetMeshDirty(true);
            }

            OnEndSurface();
         }
      }

      private void Update()
      {
         if ( this.mSurfacing )
         {
            UpdateSurface();
         }
      }

      public virtual void OnSurface()
      {
         // Setting mSurfacing after starting the job makes Update begin polling from the next
         // frame.
         this.mADPSurfaceHelper.Start(this.scanApplication.GetADPMesh());

         this.mSurfacing = true;
      }

      public virtual void OnEndSurface()
      {
         if ( null != Completed )
         {
            Completed(this, new System.EventArgs());
         }
      }

      public void Apply()
      {
      }

      public void Cancel()
      {
      }
      
   }
}
