/*
 * Lets the user place a line on screen by dragging either of its two endpoints, then starts a trim
 * of the scan from that line and the camera's view direction. OnGUI draws the endpoints and line
 * on repaint. On other events it either drags an endpoint or hands the gesture to the orbit
 * camera. Apply calls CreateTrimPlane, which maps both endpoints into mesh space and starts an
 * ADPTrimMesh job. Update polls that job, swaps in the result and calls OnEndTrim, which returns
 * camera input and raises Completed. SetApplication must run before OnTrim and CreateTrimPlane use
 * the application.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Syrevex
{
   public class TrimMeshEditor : MonoBehaviour, MeshEditor
   {
      /// <summary>
      /// Cached by SetApplication and re-fetched after each trim; its transform converts between
      /// mesh-local and world coordinates.
      /// </summary>
      private GameObject scanMeshObj;
      private GameObject cameraObj;

      private ScanApplication scanApplication = null;
      private ADPTrimMesh mADPTrimMeshHelper = null;
      private bool mTrimming = false;
      private bool mTrackingPoint = false;
      private bool mAdjustingCamera = false;
      private bool mTrackingMouse = false;
      /// <summary>
      /// Each endpoint is kept three ways: the raw pointer position, a screen-clamped copy used for
      /// the trim, and the clamped point passed through InvertPoint, which is used for drawing. The
      /// dragged point is always the end point.
      /// </summary>
      private Vector2 mStartPointRaw;
      private Vector2 mEndPointRaw;
      private Vector2 mStartPointClamped;
      private Vector2 mEndPointClamped;
      private Vector2 mStartPointInverted;
      private Vector2 mEndPointInverted;
      /// <summary>
      /// When set, only the drawn line is stretched to the screen edges; the trim still uses the
      /// clamped endpoints.
      /// </summary>
      private bool mExtendLine = false;
      /// <summary>
      /// Kept true, so endpoints can be dragged repeatedly and the trim waits for Apply. When
      /// false, each press sets the start point and release trims at once.
      /// </summary>
      private readonly bool mAllowAdjustment = true;

      public event EventHandler Completed;

      public bool IsActive
      {
         get { return this.mTrimming; }
      }

      public bool UsesApplyButton
      {
         get { return true; }
      }

      /// <summary>
      /// If the end point falls within the strict range of the start point, it is moved PointWidth
      /// sideways toward the wider side of the screen. On a 1000-pixel-wide screen with the start
      /// at x = 300, the end moves to x = 300 + PointWidth.
      /// </summary>
      private void SeparatePoints()
      {
         if ( EditUtils.isClose( this.mEndPointClamped, this.mStartPointClamped, EditUtils.RangeType.StrictRange ) )
         {
            this.mEndPointClamped = this.mStartPointClamped;
            if ( UnityEngine.Screen.width / 2 > this.mStartPointClamped.x )
            {
               this.mEndPointClamped.x += EditUtils.PointWidth;
            }
            else
            {
               this.mEndPointClamped.x -= EditUtils.PointWidth;
            }
         }
      }

      public virtual void Start()
      {
         this.mADPTrimMeshHelper = new ADPTrimMesh();
         // Initial endpoints sit at one third and two thirds of the width, both one third up the
         // screen; on 1200 x 900 they are (400, 300) and (800, 300).
         this.mStartPointRaw = new Vector2(Screen.width / 3, Screen.height / 3);
         this.mEndPointRaw = new Vector2(2 * Screen.width / 3, Screen.height / 3);
         this.mStartPointClamped = EditUtils.ClampToScreen(this.mStartPointRaw);
         this.mEndPointClamped = EditUtils.ClampToScreen(this.mEndPointRaw);
         this.mStartPointInverted = EditUtils.InvertPoint(this.mStartPointClamped);
         this.mEndPointInverted = EditUtils.InvertPoint(this.mEndPointClamped);

         OnTrim();
      }

      public void SetApplication(ScanApplication app)
      {
         scanApplication = app;
         // The mesh object and camera are cached here; CreateTrimPlane needs both.
         scanMeshObj = scanApplication.GetUnityMesh();
         cameraObj = scanApplication.GetOrbitCamera();
      }

      public virtual void SetModalWaitPanel(GameObject waitPanel)
      {
      }

      protected void UpdateTrimming()
      {
         if( this.mADPTrimMeshHelper.IsCompleted() )
         {
            // Finish may return null, and then the mesh is left as it was. Otherwise the mesh
            // object is fetched again after rebuilding, so later trims use the one GetUnityMesh
            // now returns.
            this.mTrimming = false;

            ADPMesh adpMesh = this.mADPTrimMeshHelper.Finish();
            if ( adpMesh != null )
            {
               this.scanApplication.CreateUnityMeshFromADPMesh(adpMesh);
               this.scanMeshObj = this.scanApplication.GetUnityMesh();
            }

            OnEndTrim();
         }
      }

      private void Update()
      {
         if ( this.mTrimming )
         {
            UpdateTrimming();
         }
      }

      public void OnGUI()
      {
         // Repaint events only draw the endpoints and the line; input is handled on other event
         // types.
         if ( UnityEngine.Event.current.type == EventType.Repaint )
         {
            if ( this.mAllowAdjustment || this.mTrackingPoint || this.mTrimming )
            {
               EditUtils.DrawPoint(this.mStartPointClamped.x, this.mStartPointClamped.y);
               EditUtils.DrawPoint(this.mEndPointClamped.x, this.mEndPointClamped.y);

               Vector2 StartPtInv = this.mStartPointInverted;
               Vector2 EndPtInv = this.mEndPointInverted;
               // Extends the line along its longer axis to both screen edges. Start (100, 50) and
               // end (300, 150) on an 800-wide screen give dir (200, 100); the start factor 0.5
               // moves it to (0, 0), and the end factor (800 - 300) / 200 = 2.5 moves it to (800,
               // 400).
               if ( this.mExtendLine )
               {
                  Vector2 dir = EndPtInv - StartPtInv;
                  float xDiff = dir.x;
                  float absXDiff = ( 0 > xDiff ? -xDiff : xDiff );
                  float yDiff = dir.y;
                  float absYDiff = ( 0 > yDiff ? -yDiff : yDiff );
                  if ( absXDiff > absYDiff )
                  {
                     float xFactor = StartPtInv.x / xDiff;
                     StartPtInv -= dir * xFactor;
                     xFactor = ( UnityEngine.Screen.width - EndPtInv.x ) / xDiff;
                     EndPtInv += dir * xFactor;
                  }
                  else
                  {
                     float yFactor = StartPtInv.y / yDiff;
                     StartPtInv -= dir * yFactor;
                     yFactor = ( UnityEngine.Screen.height - EndPtInv.y ) / yDiff;
                     EndPtInv += dir * yFactor;
                  }
               }

               Drawing.DrawLine(StartPtInv, EndPtInv, EditUtils.EditControlColor, EditUtils.ThinLineThickness, true );
               UICamera.mainCamera.Render();
            }

            return;
         }

         // While the trim job runs, input is ignored.
         if ( this.mTrimming )
         {
            return;
         }
         
         // If the orbit camera started handling input on its own, the gesture becomes a camera
         // move and any endpoint drag stops.
         if ( !this.mAdjustingCamera && this.scanApplication.OrbitCameraProcessingInput )
         {
            this.mAdjustingCamera = true;
            this.mTrackingPoint = false;
         }

         if ( this.mAdjustingCamera || this.mTrackingPoint )
         {
            // Mouse gestures end on left-button up; touch gestures end when no touch remains or
            // the first touch ends.
            bool finishedTouch = false;
            if ( this.mTrackingMouse )
            {
               finishedTouch = (0 == Event.current.button && UnityEngine.EventType.MouseUp == UnityEngine.Event.current.type);
            }
            else
            {
               finishedTouch = 0 == UnityEngine.Input.touchCount || UnityEngine.TouchPhase.Ended == UnityEngine.Input.GetTouch(0).phase;
            }

            if ( finishedTouch )
            {
               if ( this.mAdjustingCamera  )
               {
                  this.mAdjustingCamera = false;
                  // The camera gesture has ended, so endpoint editing gets the primary input back.
                  this.scanApplication.OrbitCameraIgnorePrimaryInput();
               }
               else
               {
                  this.mTrackingPoint = false;
                  // Without adjustment, releasing the drag trims straight away; with adjustment,
                  // the endpoints stay for further edits until Apply.
                  if ( !this.mAllowAdjustment )
                  {
                     CreateTrimPlane();
                  }
               }
            }
            else if ( this.mTrackingPoint )
            {
                if ( this.mTrackingMouse )
                {
                    this.mEndPointRaw.x = UnityEngine.Input.mousePosition.x;
                    this.mEndPointRaw.y = UnityEngine.Input.mousePosition.y;
                }
                else
                {
                    UnityEngine.Touch touch = UnityEngine.Input.GetTouch(0);
                    this.mEndPointRaw = touch.position;
                }

               // The dragged end point is clamped, pushed off the start point if too close, and
               // then its drawing copy is refreshed.
               this.mEndPointClamped = EditUtils.ClampToScreen(this.mEndPointRaw);
               SeparatePoints();

               this.mEndPointInverted = EditUtils.InvertPoint(this.mEndPointClamped);
            }
         }
         else if ( !this.scanApplication.PointerIsOverUIElement() )
         {
            // A gesture starts on a left-button press or on a touch that has just begun, and only
            // when the pointer is not over UI.
            bool trackMouse = ( EventType.MouseDown == Event.current.type && 0 == Event.current.button );
            bool trackTouch = ( 0 < UnityEngine.Input.touchCount && UnityEngine.TouchPhase.Began == UnityEngine.Input.GetTouch(0).phase);

            if ( trackMouse || trackTouch )
            {
               this.mTrackingMouse = trackMouse;
               var newPoint = new Vector2();
               if ( this.mTrackingMouse )
               {
                  newPoint.x = Input.mousePosition.x;
                  newPoint.y = Input.mousePosition.y;
               }
               else
               {
                  UnityEngine.Touch touch = UnityEngine.Input.GetTouch(0);
                  newPoint = touch.position;
               }
                
               // Without adjustment, each press sets a new start point and the drag defines the
               // end.
               if ( !this.mAllowAdjustment )
               {
                  this.mStartPointRaw = newPoint;
                  
                  this.mStartPointClamped = EditUtils.ClampToScreen(this.mStartPointRaw);
                  this.mStartPointInverted = EditUtils.InvertPoint(this.mStartPointClamped);

                  this.mTrackingPoint = true;
               }
               else if ( EditUtils.isClose(this.mStartPointRaw, newPoint, this.mTrackingMouse ? EditUtils.RangeType.MouseRange : EditUtils.RangeType.TouchRange ) )
               {
                  // Grabbing the start point swaps the endpoints, so the dragged point is always
                  // handled as the end point. The start is tested first, so it wins when both
                  // points are in range.
                  this.mStartPointRaw = this.mEndPointRaw;
                  this.mStartPointClamped = this.mEndPointClamped;
                  this.mStartPointInverted = this.mEndPointInverted;

                  this.mTrackingPoint = true;
               }
               else if ( EditUtils.isClose(this.mEndPointRaw, newPoint, this.mTrackingMouse ? EditUtils.RangeType.MouseRange : EditUtils.RangeType.TouchRange ) )
               {
                  // The hit range is wider or narrower depending on whether the gesture comes from
                  // a mouse or a touch.
                  this.mTrackingPoint = true;
               }
               else
               {
                  // A press away from both endpoints rotates the camera instead.
                  this.scanApplication.OrbitCameraRespondToPrimaryInput();
                  this.mAdjustingCamera = true;
               }

               // Any tracked drag moves the end point to the press position at once.
               if ( this.mTrackingPoint )
               {
                  this.mEndPointRaw = newPoint;
                  this.mEndPointClamped = EditUtils.ClampToScreen(this.mEndPointRaw);
                  SeparatePoints();
                  this.mEndPointInverted = EditUtils.InvertPoint(this.mEndPointClamped);
               }
            }
         }
      }

      public void OnTrim()
      {
         // Until Cancel or OnEndTrim runs, presses go to the endpoint editing instead of the orbit
         // camera.
         this.scanApplication.OrbitCameraIgnorePrimaryInput();
      }

      public virtual void Apply()
      {
         CreateTrimPlane();
      }

      public virtual void Cancel()
      {
         // Gives primary input back to the orbit camera and clears mTrimming; OnEndTrim calls this
         // too.
         this.scanApplication.OrbitCameraRespondToPrimaryInput();

         mTrimming = false;
      }

      public void OnEndTrim()
      {
         // Marks the mesh changed and restores camera input before raising Completed.
         this.scanApplication.SetMeshDirty(true);
         Cancel();

         if ( null != Completed )
         {
            Completed(this, new System.EventArgs());
         }
      }

      /// <summary>
      /// Maps both screen endpoints into mesh-local space and starts the asynchronous trim with
      /// them and a direction taken from the camera.
      /// </summary>
      public virtual void CreateTrimPlane()
      {
         ADPMesh adpMesh = this.scanApplication.GetADPMesh();

         // The bounding box is read as min x, y, z followed by max x, y, z.
         float[] bbox = new float[6];
         adpMesh.GetBoundingBox(bbox);
         Vector3 adpMin = new Vector3(bbox[0], bbox[1], bbox[2]);
         Vector3 adpMax = new Vector3(bbox[3], bbox[4], bbox[5]);

         Vector3 worldMin = this.scanMeshObj.transform.TransformPoint(adpMin);
         Vector3 worldMax = this.scanMeshObj.transform.TransformPoint(adpMax);
         Camera unityCam = this.cameraObj.GetComponent<Camera>();
         Vector3 worldCenter = (worldMin + worldMax) * 0.5f;
         Vector3 screenCenter = unityCam.WorldToScreenPoint(worldCenter);
         // Both endpoints are unprojected at the screen depth of the bounding-box centre, so they
         // lie at the model's distance from the camera.
         float screenZ = screenCenter.z;
         Vector3 worldUnProjStart = unityCam.ScreenToWorldPoint(new Vector3(this.mStartPointClamped.x, this.mStartPointClamped.y, screenZ));
         Vector3 worldUnProjEnd = unityCam.ScreenToWorldPoint(new Vector3(this.mEndPointClamped.x, this.mEndPointClamped.y, screenZ));
         Vector3 adpUnProjStart = this.scanMeshObj.transform.InverseTransformPoint(worldUnProjStart);
         Vector3 adpUnProjEnd = this.scanMeshObj.transform.InverseTransformPoint(worldUnProjEnd);
         // The camera's forward vector, with its y component negated, is converted into a
         // mesh-local direction and passed as the trim normal.
         Vector3 adpNormal = unityCam.transform.forward;
         adpNormal.Normalize();
         Vector3 unityNormal = new Vector3(adpNormal.x, -adpNormal.y, adpNormal.z);
         Vector3 adpNormalFinal = this.scanMeshObj.transform.InverseTransformDirection(unityNormal);
         this.mADPTrimMeshHelper.Start(adpMesh, adpUnProjStart, adpUnProjEnd, adpNormalFinal);
         this.mTrimming = true;
      }

   }
}
