/*
 * Runs one ADPSolidify job on the application's mesh as soon as the component starts, then polls
 * it each frame. When the job finishes, it swaps in the result, marks the mesh changed and raises
 * Completed. SetApplication must be called before Start. Apply and Cancel do nothing, and
 * UsesApplyButton returns false.
 */
using System;
using UnityEngine;

namespace Syrevex
{
   public class SolidifyMeshEditor : MonoBehaviour, MeshEditor
   {
      private ScanApplication scanApplication = null;
      private ADPSolidify mADPSolidifyHelper = null;
      private bool mSolidifying = false;

      public event EventHandler Completed;

      public bool IsActive
      {
         get { return this.mSolidifying; }
      }

      public bool UsesApplyButton
      {
         get { return false; }
      }

      public virtual void Start()
      {
         this.mADPSolidifyHelper = new ADPSolidify();
         OnSolidify();
      }

      public void SetApplication(ScanApplication app)
      {
         this.scanApplication = app;
      }

      public virtual void SetModalWaitPanel(GameObject waitPanel)
      {
      }

      protected void UpdateSolidify()
      {
         // A null result leaves the mesh untouched, but OnEndSolidify still raises Completed.
         if( this.mADPSolidifyHelper.IsCompleted() )
         {
            this.mSolidifying = false;

            ADPMesh adpMesh = this.mADPSolidifyHelper.Finish();
            if ( adpMesh != null )
            {
               this.scanApplication.CreateUnityMeshFromADPMesh(adpMesh);
               this.scanApplication.SetMeshDirty(true);
            }

            OnEndSolidify();
         }
      }

      private void Update()
      {
         if ( this.mSolidifying )
         {
            UpdateSolidify();
         }
      }

      public virtual void OnSolidify()
      {
         // Setting mSolidifying after starting the job makes Update begin polling from the next
         // frame.
         this.mADPSolidifyHelper.Start(this.scanApplication.GetADPMesh());

         this.mSolidifying = true;
      }

      public virtual void OnEndSolidify()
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
