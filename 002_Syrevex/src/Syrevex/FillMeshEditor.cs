/*
 * Lets the user paint marks over the scan by pressing on the model and dragging, then passes the
 * screen-sized painted mask and the main camera's matrices to an ADPFillMesh job and swaps in the
 * resulting mesh when the job finishes. OnGUI drives both input and drawing. A press over the
 * model starts a stroke that drawLine stamps into a Color32 mask through drawBrushPattern, a press
 * elsewhere goes to the orbit camera, and repaint events upload the mask to a texture drawn over
 * the screen. Releasing a stroke calls StartFill, which opens a fill session once; Update polls
 * the job, and Apply or Cancel closes the session. Cleanup drops the mask and brush, so the next
 * OnGUI event rebuilds them blank.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Syrevex
{
   public class FillMeshEditor : MonoBehaviour, MeshEditor
   {
      /// <summary>
      /// Must be set through SetApplication before Start runs, because Start calls OnFill, which
      /// uses it right away.
      /// </summary>
      private ScanApplication scanApplication = null;

      /// <summary>
      /// True from the first StartFill until Apply completes the ADP session or Cancel cancels it;
      /// while it is true, later fills reuse the same session.
      /// </summary>
      private bool mStartedSession = false;
      /// <summary>
      /// Kept true, so after each fill the editor only resets its stroke state and stays active;
      /// UsesApplyButton returns this flag.
      /// </summary>
      private readonly bool mAllowMultipleMarks = true;
      /// <summary>
      /// Together with mAllowMultipleMarks, decides whether a finished stroke starts filling at
      /// once or is only saved as a pending region for Apply.
      /// </summary>
      private readonly bool mFillImmediately = true;
      private ADPFillMesh mADPFillMeshHelper = null;
      /// <summary>
      /// Set by OnFill and cleared by Cancel and OnEndFill; a new stroke can only begin while it is
      /// true.
      /// </summary>
      private bool mFillToolActive = false;
      /// <summary>
      /// True while the ADP fill job runs; OnGUI ignores input and Update polls the job while it is
      /// set.
      /// </summary>
      private bool mFilling = false;
      private bool mDrawingFillRegion = false;
      /// <summary>
      /// Set when a finished stroke is kept without filling; Apply then starts a fill, and
      /// restoreMask returns to the saved marks instead of a blank mask.
      /// </summary>
      private bool mHasFillRegion = false;
      /// <summary>
      /// True while the current press drives the orbit camera instead of painting.
      /// </summary>
      private bool mAdjustingCamera = false;
      /// <summary>
      /// Chooses whether the current gesture reads the mouse (true) or the first touch (false).
      /// </summary>
      private bool mTrackingMouse = false;
      /// <summary>
      /// Previous pointer position of the stroke, with y counted down from the top edge; each input
      /// event draws a segment from here to the new position.
      /// </summary>
      private int mLastX = -1;
      private int mLastY = -1;

      private Texture2D mFillTextureMask = null;
      /// <summary>
      /// Screen-sized, row-major painting target indexed as y * width + x. Alpha 0 means unpainted,
      /// and StartFill sends this array to the fill job.
      /// </summary>
      private Color32[] mFillColorMask = null;
      /// <summary>
      /// Copy of the mask taken when the last stroke was kept; restoreMask uses it to drop a stroke
      /// interrupted by camera input.
      /// </summary>
      private Color32[] mSavedColorMask = null;
      private int mFillMaskWidth = 0;
      private int mFillMaskHeight = 0;
      /// <summary>
      /// Set whenever the mask changes; the next repaint uploads it, and the overlay is drawn only
      /// once the flag is clear.
      /// </summary>
      private bool mMaskIsDirty = false;
      /// <summary>
      /// Square disc stencil of which only alpha is read: 255 inside the circle and 0 outside.
      /// </summary>
      private Color32[] mFillBrushMask = null;
      private int mFillBrushWidth = 0;
      private int mFillBrushHeight = 0;

      public event EventHandler Completed;

      public bool IsActive
      {
         get { return this.mFilling; }
      }

      public bool UsesApplyButton
      {
         get { return this.mAllowMultipleMarks; }
      }

      public virtual void Start()
      {
         // The helper is created first; OnFill then turns off orbit-camera primary input so
         // presses reach the painting code.
         this.mADPFillMeshHelper = new ADPFillMesh();
         OnFill();
      }

      public void SetApplication(ScanApplication app)
      {
         this.scanApplication = app;
      }

      public virtual void SetModalWaitPanel(GameObject waitPanel)
      {
      }

      private void Update()
      {
         // Polls the asynchronous fill once per frame. Finish may return null, and then the
         // displayed mesh is left as it was.
         if ( this.mFilling && this.mADPFillMeshHelper.IsCompleted() )
         {
            this.mFilling = false;

            ADPMesh adpMesh = this.mADPFillMeshHelper.Finish();
            if ( adpMesh != null )
            {
               this.scanApplication.CreateUnityMeshFromADPMesh(adpMesh);
            }

            // With multiple marks, the tool stays armed and the ADP session stays open, so only
            // the stroke state is reset and the mask is rebuilt blank on the next OnGUI; otherwise
            // the editor ends and raises Completed.
            if (this.mAllowMultipleMarks)
            {
                Cleanup();
            }
            else
                OnEndFill();
         }
      }

      /// <summary>
      /// Rebuilds the mask only when the stored size differs from the screen. A rotation, or a
      /// destroyMask that zeroed the size, therefore yields a fresh blank mask. Returns true only
      /// when a new mask was allocated; if allocation throws, destroyMask zeroes the size so the
      /// next call tries again.
      /// </summary>
      private bool createMask()
      {
         bool hadToCreate = false;
         if ( UnityEngine.Screen.width != this.mFillMaskWidth || UnityEngine.Screen.height != this.mFillMaskHeight )
         {
            Debug.Log( "Creating Fill mask" );
            this.mFillMaskWidth = UnityEngine.Screen.width;
            this.mFillMaskHeight = UnityEngine.Screen.height;
            try
            {
               this.mFillColorMask = new Color32[this.mFillMaskWidth * this.mFillMaskHeight];
            }
            catch ( Exception )
            {
               destroyMask();
            }

            // Zero it out
            if ( this.mFillColorMask != null )
            {
               hadToCreate = true;

               int count = this.mFillMaskWidth * this.mFillMaskHeight;
               for ( int i = 0; i < count; ++i )
               {
                  this.mFillColorMask[i].r = 0;
                  this.mFillColorMask[i].g = 0;
                  this.mFillColorMask[i].b = 0;
                  this.mFillColorMask[i].a = 0;
               }
            }
         }
         return hadToCreate;
      }

      private void destroyMask()
      {
         this.mFillColorMask = null;
         this.mFillMaskWidth = 0;
         this.mFillMaskHeight = 0;
      }

      /// <summary>
      /// Sizes the brush from the screen and rebuilds the stencil only when that size changes;
      /// returns true only when a new brush was allocated.
      /// </summary>
      private bool createBrush()
      {
         bool hadToCreate = false;
         int brushSize = 20;
         int shortSide;
         int longSide;

         // the right brush size is content-dependent, not resolution-dependent
         // choosing 20 since that's what we always used (it's a good radio-button size)
         // clipping it back to keep it there on normal devices
         // trying to account for super high resolution phones
         if (UnityEngine.Screen.height < UnityEngine.Screen.width)
         {
             shortSide = UnityEngine.Screen.height;
             longSide = UnityEngine.Screen.width;
         }
         else
         {
             shortSide = UnityEngine.Screen.width;
             longSide = UnityEngine.Screen.height;
         }
         int minBrushSize = (int)(0.02f * longSide); // iphone has 960 px (0.9956*0.02*960 = 19.1232) (works out to 144dpi at 62.5mm wide)
         // Example for 2560 x 1440: minBrushSize = (int)(0.02 * 2560) = 51, so the default 20 is
         // raised to 51, and the later cap of (int)(0.08 * 1440) = 115 leaves it there.
         if (brushSize < minBrushSize)
             brushSize = minBrushSize;
         // The cap is applied after the floor, so if the two bounds cross the cap wins.
         int maxBrushSize = (int)(0.08f * shortSide); // iphone has 640 px (0.9956*0.08*640 = 51.0387) (works out to 162dpi at 79.5465mm wide)
         if (brushSize > maxBrushSize)
             brushSize = maxBrushSize;

         if ( this.mFillBrushWidth != brushSize || this.mFillBrushHeight != brushSize )
         {
            Debug.Log( "Creating Fill brush" );
            this.mFillBrushWidth = brushSize;
            this.mFillBrushHeight = brushSize;
            try
            {
               this.mFillBrushMask = new Color32[this.mFillBrushWidth * this.mFillBrushHeight];
            }
            catch ( Exception )
            {
               destroyBrush();
            }

            if ( this.mFillBrushMask != null )
            {
               hadToCreate = true;

               // Marks pixels strictly inside the circle centred at (half, half) with radius half
               // the brush size. For a 20-pixel brush, half is 10, so pixel (10, 10) gives 0 and
               // is opaque, while (0, 10) gives exactly 1 and stays transparent.
               int halfWidth = this.mFillBrushWidth / 2;
               float invHalfWidth = 1.0f / (float)halfWidth;
               int halfHeight = this.mFillBrushHeight / 2;
               float invHalfHeight = 1.0f / (float)halfHeight;
               for ( int y = 0; y < this.mFillBrushHeight; ++y )
               {
                  int yOff = y * this.mFillBrushWidth;
                  int yDist = y - halfHeight;
                  float yDistFrac = (float)yDist * invHalfHeight;
                  float yDistFrac2 = yDistFrac * yDistFrac;
                  for ( int x = 0; x < this.mFillBrushWidth; ++x )
                  {
                     int xDist = x - halfWidth;
                     float xDistFrac = (float)xDist * invHalfWidth;
                     int i = yOff + x;

                     if ( 1.0 > xDistFrac * xDistFrac + yDistFrac2 )
                     {
                        this.mFillBrushMask[i].a = 255;
                     }
                     else
                     {
                        this.mFillBrushMask[i].a = 0;
                     }
                  }
               }
            }
            else
            {
               Debug.Log("Failed to create brush");
            }
         }
         return hadToCreate;
      }

      private void destroyBrush()
      {
         this.mFillBrushMask = null;
         this.mFillBrushWidth = 0;
         this.mFillBrushHeight = 0;
      }

      /// <summary>
      /// Stamps the brush centred at (centerX, centerY), clipping it to the mask edges and
      /// offsetting into the brush by the clipped amount. For a 20-pixel brush at (5, 5), minX
      /// starts at -5, so brushMinX = 5, minX = 0 and maxX = 15, and brush columns 5 to 19 are
      /// copied. createMask and createBrush must have run first.
      /// </summary>
      private bool drawBrushPattern( int centerX, int centerY )
      {
         bool hasChanges = false;
         int minX = -mFillBrushWidth / 2 + centerX;
         int maxX = minX + this.mFillBrushWidth;
         int minY = -mFillBrushHeight / 2 + centerY;
         int maxY = minY + this.mFillBrushHeight;

         int brushMinX = 0;
         if (minX < 0)
         {
            brushMinX = -minX;
            minX = 0;
         }
         if (maxX >= this.mFillMaskWidth)
         {
             maxX = this.mFillMaskWidth;
         }

         int brushMinY = 0;
         if (minY < 0)
         {
            brushMinY = -minY;
            minY = 0;
         }
         if (maxY >= this.mFillMaskHeight)
         {
            maxY = this.mFillMaskHeight;
         }

         // Painted pixels take this color, converted to Color32 on assignment.
         Color brushColor = EditUtils.GetEditControlColor(128);
         for ( int y = minY; y < maxY; ++y )
         {
            int brushY = y - minY + brushMinY;
            int brushYOff = brushY*this.mFillBrushWidth;
            for ( int x = minX; x < maxX; ++x )
            {
               int brushX = x - minX + brushMinX;
               int brushIndex = brushYOff + brushX;
               if ( 0 < this.mFillBrushMask[brushIndex].a )
               {
                  int maskIndex = y*this.mFillMaskWidth + x;
                  // Only unpainted pixels are written, and only they set hasChanges, so stamping
                  // the same spot again does not dirty the mask.
                  if ( 0 == this.mFillColorMask[maskIndex].a )
                  {
                     hasChanges = true;
                     this.mFillColorMask[maskIndex] = brushColor;
                  }
               }
            }
         }

         return hasChanges;
      }

      private void saveMask()
      {
         // Color32 is a struct, so the clone is an independent copy of every pixel.
         this.mSavedColorMask = (Color32[]) this.mFillColorMask.Clone();
      }

      /// <summary>
      /// Drops the stroke in progress. It returns to the saved marks when a region was kept and
      /// otherwise blanks the mask. The snapshot is copied so later strokes leave it intact.
      /// </summary>
      private void restoreMask()
      {
         if ( this.mHasFillRegion && this.mSavedColorMask != null )
         {
            this.mFillColorMask = (Color32[]) this.mSavedColorMask.Clone();
         }
         else
         {
             this.clearMask();
         }

         this.mMaskIsDirty = true;
      }

      private void clearMask()
      {
         for ( int y = 0; y < this.mFillMaskHeight; ++y )
         {
            for ( int x = 0; x < this.mFillMaskWidth; ++x )
            {
               int maskIndex = y*this.mFillMaskWidth + x;
               this.mFillColorMask[maskIndex].r = 0;
               this.mFillColorMask[maskIndex].g = 0;
               this.mFillColorMask[maskIndex].b = 0;
               this.mFillColorMask[maskIndex].a = 0;
            }
         }
      }

      /// <summary>
      /// Uploads the mask to a texture, recreating the texture only when it is missing or its size
      /// differs from the mask.
      /// </summary>
      private void commitMask()
      {
         if ( null == this.mFillTextureMask || (this.mFillTextureMask.width != this.mFillMaskWidth || this.mFillTextureMask.height != this.mFillMaskHeight) )
         {
            Destroy(this.mFillTextureMask);
            try
            {
               this.mFillTextureMask = new Texture2D(this.mFillMaskWidth, this.mFillMaskHeight);
            }
            catch ( Exception )
            {
               Debug.Log("failed to create texture");
               this.mFillTextureMask = null;
            }
         }

         // If texture creation failed, mMaskIsDirty stays set, which keeps OnGUI from drawing the
         // overlay.
         if ( null != this.mFillTextureMask )
         {
            this.mFillTextureMask.SetPixels32(this.mFillColorMask);
            this.mFillTextureMask.Apply();
            this.mMaskIsDirty = false;
         }
      }

      /// <summary>
      /// Stamps the brush at every third pixel along the longer axis and interpolates the other
      /// coordinate from (x1, y1), so either direction gives the same line. For (0, 0) to (9, 3), x
      /// takes 0, 3, 6 and 9 and y takes 0, 1, 2 and 3. The far end is stamped only when the span
      /// is a multiple of 3, and equal points stamp once.
      /// </summary>
      private void drawLine( int x1, int y1, int x2, int y2 )
      {
         int dx = x1 - x2;
         int tdx = (0 > dx) ? -dx : dx;
         int dy = y1 - y2;
         int tdy = (0 > dy) ? -dy : dy;
         if ( tdx > tdy )
         {
            int startX;
            int endX;
            if ( x1 < x2 )
            {
               startX = x1;
               endX = x2;
            }
            else
            {
               startX = x2;
               endX = x1;
            }

            // Because tdx > tdy >= 0 here, x2 - x1 is never zero in the division below.
            for ( int x = startX; x <= endX; x += 3 )
            {
               int y = y1;
               if ( 0 < tdy )
               {
                  float xFrac = (float)(x - x1) / (float)(x2 - x1);
                  y += (int)( (y2 - y1)*xFrac );
               }
               bool changed = drawBrushPattern(x, y);
               if ( changed )
               {
                  this.mMaskIsDirty = true;
               }
            }
         }
         else
         {
            int startY;
            int endY;
            if ( y1 < y2 )
            {
               startY = y1;
               endY = y2;
            }
            else
            {
               startY = y2;
               endY = y1;
            }

            for ( int y = startY; y <= endY; y += 3 )
            {
               int x = x1;
               if ( 0 < tdx )
               {
                  float yFrac = (float)(y - y1) / (float)(y2 - y1);
                  x += (int)((x2 - x1)*yFrac);
               }
               bool changed = drawBrushPattern(x, y);
               if ( changed )
               {
                  this.mMaskIsDirty = true;
               }
            }
         }
      }

      public void OnGUI()
      {
         // Left-button presses go to the UI camera first, on every event type.
         if (Input.GetMouseButtonDown(0))
         {
             this.scanApplication.UICameraProcessMouseInput();
         }
         // A new mask means the screen size changed or Cleanup dropped the mask, so the brush is
         // resized to match and the blank mask is marked for upload.
         if ( createMask() )
         {
            this.mMaskIsDirty = true;
            this.createBrush();
         }

         // Repaint events only draw: the mask is uploaded if it changed and then drawn over the
         // whole screen in pixel coordinates. Input is handled only on other event types.
         if ( UnityEngine.Event.current.type == EventType.Repaint )
         {
            if ( this.mMaskIsDirty )
            {
               commitMask();
            }

            if (null != this.mFillTextureMask && !this.mMaskIsDirty)
            {
               GL.PushMatrix();
               GL.LoadPixelMatrix();

               Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), this.mFillTextureMask);

               GL.PopMatrix();
            }

            return;
         }

         // Filling means waiting.
         if ( this.mFilling )
         {
            return;
         }

         if ( this.mDrawingFillRegion || this.mAdjustingCamera )
         {
            // If the orbit camera took the input while painting, the gesture becomes a camera move
            // and the unfinished stroke is undone.
            if ( !this.mAdjustingCamera && this.scanApplication.OrbitCameraProcessingInput )
            {
               this.mAdjustingCamera = true;
               this.mDrawingFillRegion = false;

               restoreMask();
            }

            bool finishedDrawing = false;
            // Mouse gestures end on left-button up; touch gestures end when no touch remains or
            // the first touch ends.
            if ( this.mTrackingMouse )
            {
               finishedDrawing = (0 == Event.current.button && UnityEngine.EventType.MouseUp == UnityEngine.Event.current.type);
            }
            else
            {
               finishedDrawing = 0 == UnityEngine.Input.touchCount || UnityEngine.TouchPhase.Ended == UnityEngine.Input.GetTouch(0).phase;
            }

            if ( finishedDrawing )
            {
               if ( this.mDrawingFillRegion )
               {
                  if(mAllowMultipleMarks && !mFillImmediately) //Tablet settings - mark drawing without filling
                  {
                      // Saving the mask here lets a later camera interruption revert to these
                      // marks rather than to a blank mask.
                      mHasFillRegion = true;
                      this.mDrawingFillRegion = false;
                      saveMask();
                  }
                  else
                      StartFill();
               }
               else
               {
                  // The camera gesture has ended, so painting gets the primary input back.
                  this.mAdjustingCamera = false;
                  this.scanApplication.OrbitCameraIgnorePrimaryInput();
               }
            }
            else if ( this.mDrawingFillRegion )
            {
               int curX;
               int curY;
               if ( this.mTrackingMouse )
               {
                  curX = (int) Input.mousePosition.x;
                  curY = (int) Input.mousePosition.y;
               }
               else
               {
                 UnityEngine.Touch touch = UnityEngine.Input.GetTouch(0);
                 curX = (int) touch.position.x;
                 curY = (int) touch.position.y;
               }
               // Flips y so it counts down from the top edge, matching mLastY and the mask rows.
               curY = UnityEngine.Screen.height - curY;

               drawLine( this.mLastX, this.mLastY, curX, curY );
               this.mLastX = curX;
               this.mLastY = curY;
            }
         }
         else if ( this.mFillToolActive && !this.scanApplication.PointerIsOverUIElement() )
         {
            // A gesture starts on a left-button press or on a touch that has just begun.
            bool trackMouse = ( EventType.MouseDown == UnityEngine.Event.current.type && 0 == Event.current.button );
            bool trackTouch = ( 0 < UnityEngine.Input.touchCount && UnityEngine.TouchPhase.Began == UnityEngine.Input.GetTouch(0).phase);
            
            if ( trackMouse || trackTouch )
            {
               if ( trackMouse )
               {
                  this.mLastX = (int) Input.mousePosition.x;
                  this.mLastY = (int) Input.mousePosition.y;
               }
               else
               {
                 UnityEngine.Touch touch = UnityEngine.Input.GetTouch(0);
                 this.mLastX = (int) touch.position.x;
                 this.mLastY = (int) touch.position.y;
               }

               this.mLastY = UnityEngine.Screen.height - this.mLastY;
               this.mTrackingMouse = trackMouse;

               // A press on the model starts a stroke: the mask and brush are created if needed
               // and the first dab is stamped. A press elsewhere drives the orbit camera instead.
               if ( IsOverModel(mLastX, mLastY) )
               {
                  this.mDrawingFillRegion = true;

                  createMask();
                  createBrush();
                  drawBrushPattern(this.mLastX, this.mLastY);
                  this.mMaskIsDirty = true;
               }
               else
               {
                  this.mAdjustingCamera = true;
                  this.scanApplication.OrbitCameraRespondToPrimaryInput();
               }
            }
         }
      }

      /// <summary>
      /// Builds a circular pattern 1.2 * dpi pixels wide around (x, y), with y measured from the
      /// top, and asks the fill helper whether the mesh seen through the main camera lies under it.
      /// At 160 dpi the circle is 192 pixels wide.
      /// </summary>
      private bool IsOverModel(int x, int y)
      {
          int circleSize = ( int )(1.2f * Screen.dpi);
          Color32[] cmask = DrawCircle.CreateOffsetPattern(Screen.width, Screen.height, circleSize, circleSize, x, y, new Color32(255, 255, 255, 255));
          // Without a pattern, the press counts as over the model and starts a stroke.
          if ( cmask == null )
          {
             return true;
          }
          bool isOverModel = mADPFillMeshHelper.Test(this.scanApplication.GetADPMesh(), Camera.main.projectionMatrix, Camera.main.worldToCameraMatrix, Screen.width, Screen.height, cmask );

          return isOverModel;
      }

      /// <summary>
      /// Arms the tool so that presses paint instead of orbiting the camera.
      /// </summary>
      public void OnFill()
      {
         this.scanApplication.OrbitCameraIgnorePrimaryInput();

         this.mFillToolActive = true;
      }

      /// <summary>
      /// A pending region is filled. Otherwise an open session is completed and the editor ends,
      /// marking the mesh changed; with nothing done, Completed is raised directly.
      /// </summary>
      public void Apply()
      {
          if (mHasFillRegion)
              StartFill();
          else
          {
              if (mStartedSession)
              {
                  mADPFillMeshHelper.CompleteSession();
                  mStartedSession = false;
                  OnEndFill();
              }
              else
                  if (Completed != null)
                      Completed(this, new System.EventArgs());
          }
      }

      public void Cancel()
      {
          // Cancelling the session is followed by rebuilding the Unity mesh from the application's
          // ADP mesh, so the view shows that mesh again.
          if (mStartedSession)
          {
              this.mADPFillMeshHelper.CancelSession();
              mStartedSession = false;
              this.scanApplication.CreateUnityMeshFromADPMesh(scanApplication.GetADPMesh());
          }

          Cleanup();

          this.scanApplication.OrbitCameraRespondToPrimaryInput();
          this.mFillToolActive = false;
      }

      /// <summary>
      /// Resets the stroke state and drops the mask and brush, so createMask next sees a zero size
      /// and builds a blank mask. The mask texture is kept and reused while its size matches.
      /// </summary>
      protected virtual void Cleanup()
      {
         destroyMask();
         destroyBrush();

         this.mFilling = false;
         this.mDrawingFillRegion = false;
         this.mHasFillRegion = false;
         this.mAdjustingCamera = false;
         this.mTrackingMouse = false;
      }

      /// <summary>
      /// Marks the mesh changed, returns input to the camera, disarms the tool, resets state and
      /// raises Completed.
      /// </summary>
      public virtual void OnEndFill()
      {
         this.scanApplication.SetMeshDirty(true);

         this.scanApplication.OrbitCameraRespondToPrimaryInput();
         this.mFillToolActive = false;

         Cleanup();

         if ( Completed != null )
         {
            Completed(this, new System.EventArgs());
         }
      }

      /// <summary>
      /// Opens the ADP session on the first fill of a sequence, then starts the asynchronous fill
      /// with the mask and the main camera's matrices.
      /// </summary>
      public virtual void StartFill()
      {
          if (mAllowMultipleMarks && mFillImmediately && !mStartedSession)
          {
              mADPFillMeshHelper.StartSession(scanApplication.GetADPMesh());
              mStartedSession = true;
          }

          // The fill starts only once the mask has been uploaded to a texture at least once;
          // otherwise mFilling stays false and nothing runs.
          if (null != this.mFillTextureMask)
          {
              this.mADPFillMeshHelper.Start(this.scanApplication.GetADPMesh(), Camera.main.projectionMatrix, Camera.main.worldToCameraMatrix, Screen.width, Screen.height, this.mFillColorMask);
             this.mFilling = true;
          }
      }
   }
}
