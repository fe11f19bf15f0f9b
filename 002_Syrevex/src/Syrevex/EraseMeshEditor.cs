/*
 * Lets the user paint over the scanned mesh on screen and erases the painted part through an
 * ADPEraseMesh helper. Strokes are stamped with a round brush into a screen-sized Color32 mask,
 * which OnGUI uploads to a texture and draws as an overlay on repaint. A press starts a stroke
 * only if IsOverModel finds mesh under a circle around the pointer; otherwise the press drives the
 * orbit camera. On release, StartErase sends the mask and camera matrices to the helper and Update
 * polls it and swaps in the result. When multiple marks are allowed, the erases share one session
 * that Apply completes or Cancel rolls back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevex
{
    public class EraseMeshEditor : MonoBehaviour, MeshEditor
    {
        private ScanApplication scanApplication;
        /// <summary>
        /// True between StartSession and CompleteSession or CancelSession. Apply and Cancel use it
        /// to decide whether there is a session to commit or undo.
        /// </summary>
        private bool mStartedSession = false;
        private ADPEraseMesh mADPEraseMeshHelper;

        /// <summary>
        /// Both start true: each released stroke is erased at once inside a session, and the editor
        /// stays open for more strokes until Apply. If mEraseImmediately were false, a stroke would
        /// instead be kept as a pending region that Apply erases.
        /// </summary>
        private bool mAllowMultipleMarks = true;
        private bool mEraseImmediately = true;

        /// <summary>
        /// mEraseToolActive means new presses are accepted. mErasing means an erase is running, and
        /// input is ignored until Update sees it finish.
        /// </summary>
        private bool mEraseToolActive = false;
        private bool mErasing = false;

        /// <summary>
        /// mDrawingEraseRegion means a stroke is in progress. mHasEraseRegion means a finished
        /// stroke is waiting for Apply in deferred mode.
        /// </summary>
        private bool mDrawingEraseRegion = false;
        private bool mHasEraseRegion = false;
        private bool mAdjustingCamera = false;
        private bool mTrackingMouse = false;

        /// <summary>
        /// The mask has one pixel per screen pixel, with row 0 at the top because pointer y is
        /// flipped before drawing. mEraseMaskWidth and mEraseMaskHeight record the size the mask
        /// was built for; 0 means there is no mask.
        /// </summary>
        private Texture2D mEraseTextureMask = null;
        private Color32[] mEraseColorMask = null;
        private Color32[] mSavedColorMask = null;
        private int mEraseMaskWidth = 0;
        private int mEraseMaskHeight = 0;
        /// <summary>
        /// Set when the mask has changed since its last upload. On repaint a dirty mask is uploaded
        /// first, and the overlay is skipped if the upload cannot happen.
        /// </summary>
        private bool mMaskIsDirty = false;

        /// <summary>
        /// Square alpha mask of the brush, built by createBrush.
        /// </summary>
        private Color32[] mEraseBrushMask = null;
        private int mEraseBrushWidth = 0;
        private int mEraseBrushHeight = 0;

        /// <summary>
        /// Last stroke point in mask coordinates, used as the start of the next line segment.
        /// </summary>
        private int mLastX = -1;
        private int mLastY = -1;

        public event EventHandler Completed;

        public bool IsActive
        {
            get { return mErasing; }
        }

        public bool UsesApplyButton
        {
            get { return mAllowMultipleMarks; }
        }

        public virtual void Start()
        {
            mADPEraseMeshHelper = new ADPEraseMesh();
            OnErase();
        }

        public void SetApplication(ScanApplication app)
        {
            scanApplication = app;
        }

        public virtual void SetModalWaitPanel(GameObject waitPanel) { }

        private void Update()
        {
            // Runs once per erase, because mErasing is cleared first. In multiple-mark mode
            // Cleanup drops the mask and brush but keeps the tool active for the next stroke;
            // otherwise the edit ends.
            if (mErasing && mADPEraseMeshHelper.IsCompleted())
            {
                mErasing = false;
                ADPMesh result = mADPEraseMeshHelper.Finish();

                if (result != null)
                {
                    scanApplication.CreateUnityMeshFromADPMesh(result);
                }

                if (mAllowMultipleMarks)
                {
                    Cleanup();
                }
                else
                {
                    OnEndErase();
                }
            }
        }

        /// <summary>
        /// Reallocates and clears the mask only when the screen size differs from the recorded one.
        /// That keeps it cheap to call on every event, and it rebuilds after a resize or after
        /// destroyMask has reset the size to 0. Returns true only when a new mask was made. If
        /// allocation throws, the size is reset to 0, the call returns false and the next call
        /// tries again.
        /// </summary>
        private bool createMask()
        {
            bool result = false;

            if ((Screen.width != mEraseMaskWidth) || (Screen.height != mEraseMaskHeight))
            {
                Debug.Log("Creating Erase mask");

                mEraseMaskWidth = Screen.width;
                mEraseMaskHeight = Screen.height;

                try
                {
                    mEraseColorMask = new Color32[mEraseMaskWidth * mEraseMaskHeight];
                }
                catch (Exception)
                {
                    destroyMask();
                }

                if (null != mEraseColorMask)
                {
                    result = true;

                    int count = mEraseMaskWidth * mEraseMaskHeight;
                    for (int i = 0; i < count; i++)
                    {
                        mEraseColorMask[i].r = 0;
                        mEraseColorMask[i].g = 0;
                        mEraseColorMask[i].b = 0;
                        mEraseColorMask[i].a = 0;
                    }
                }
            }

            return result;
        }

        private void destroyMask()
        {
            mEraseColorMask = null;
            mEraseMaskWidth = 0;
            mEraseMaskHeight = 0;
        }

        /// <summary>
        /// The brush side starts at 20 pixels, is raised to 2% of the longer screen side, then
        /// capped at 8% of the shorter side. For 1920x1080 that gives max(20, 38) = 38, which is
        /// under the cap of 86. The brush is rebuilt, and true returned, only when this size
        /// changes.
        /// </summary>
        private bool createBrush()
        {
            bool result = false;

            int brushDim = 20;

            int minDim;
            int maxDim;

            if (Screen.height < Screen.width)
            {
                minDim = Screen.height;
                maxDim = Screen.width;
            }
            else
            {
                minDim = Screen.width;
                maxDim = Screen.height;
            }

            int minBrushSize = (int)(0.02f * maxDim);

            if (brushDim < minBrushSize)
            {
                brushDim = minBrushSize;
            }

            int maxBrushSize = (int)(0.08f * minDim);
            if (brushDim > maxBrushSize)
            {
                brushDim = maxBrushSize;
            }

            if ((mEraseBrushWidth != brushDim) || (mEraseBrushHeight != brushDim))
            {
                Debug.Log("Creating Erase brush");

                mEraseBrushWidth = brushDim;
                mEraseBrushHeight = brushDim;

                try
                {
                    mEraseBrushMask = new Color32[mEraseBrushWidth * mEraseBrushHeight];
                }
                catch (Exception)
                {
                    destroyBrush();
                }

                if (null != mEraseBrushMask)
                {
                    result = true;

                    // Marks a disc. A pixel is opaque when its offset from the centre, divided by
                    // half the side, lies inside the unit circle. With side 38 the centre is (19,
                    // 19), and a pixel 19 away along an axis is left clear.
                    int halfWidth = mEraseBrushWidth / 2;
                    float w_scale = 1.0f / halfWidth;

                    int halfHeight = mEraseBrushHeight / 2;
                    float h_scale = 1.0f / halfHeight;

                    for (int row = 0; row < mEraseBrushHeight; ++row)
                    {
                        int rowOffset = row * mEraseBrushWidth;

                        int y = row - halfHeight;
                        float h = y * h_scale;
                        float h_2 = (h * h);

                        for (int col = 0; col < mEraseBrushWidth; ++col)
                        {
                            int x = col - halfWidth;
                            float w = x * w_scale;

                            int maskIndex = rowOffset + col;

                            if (1.0f > ((w * w) + h_2))
                            {
                                mEraseBrushMask[maskIndex].a = 255;
                            }
                            else
                            {
                                mEraseBrushMask[maskIndex].a = 0;
                            }
                        }
                    }
                }
                else
                {
                    Debug.Log("Failed to create brush");
                }
            }

            return result;
        }

        private void destroyBrush()
        {
            mEraseBrushMask = null;
            mEraseBrushWidth = 0;
            mEraseBrushHeight = 0;
        }

        /// <summary>
        /// Stamps the brush centred on (centerX, centerY) in mask coordinates. Parts past the left
        /// or top edge are skipped by offsetting into the brush by brushClip; parts past the right
        /// or bottom edge are skipped by clamping the end. For example, centerX 5 with a 38-pixel
        /// brush gives col -14, so mask columns 0..23 read brush columns 14..37. Only pixels not
        /// yet painted are set, and the return tells whether any were.
        /// </summary>
        private bool drawBrushPattern(int centerX, int centerY)
        {
            bool result = false;

            int col = centerX - (mEraseBrushWidth / 2);
            int colEnd = col + (mEraseBrushWidth);

            int row = centerY - (mEraseBrushHeight / 2);
            int rowEnd = row + (mEraseBrushHeight);

            int brushClipCols = 0;
            if (col < 0)
            {
                brushClipCols = -col;
                col = 0;
            }
            if (colEnd >= mEraseMaskWidth)
            {
                colEnd = mEraseMaskWidth;
            }

            int brushClipRows = 0;
            if (row < 0)
            {
                brushClipRows = -row;
                row = 0;
            }
            if (rowEnd >= mEraseMaskHeight)
            {
                rowEnd = mEraseMaskHeight;
            }

            Color editColor = EditUtils.GetEditControlColor(128);

            for (int r = row; r < rowEnd; ++r)
            {
                int brushRow = r - row + brushClipRows;
                int brushRowOffset = brushRow * mEraseBrushWidth;

                for (int c = col; c < colEnd; ++c)
                {
                    int brushCol = c - col + brushClipCols;
                    int brushIndex = brushRowOffset + brushCol;

                    if (0 < mEraseBrushMask[brushIndex].a)
                    {
                        int index = (r * mEraseMaskWidth) + c;
                        if (0 == mEraseColorMask[index].a)
                        {
                            result = true;
                            mEraseColorMask[index] = editColor;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Snapshot of the mask after a finished deferred stroke, so restoreMask can drop a stroke
        /// that the camera interrupted without losing earlier ones.
        /// </summary>
        private void saveMask()
        {
            mSavedColorMask = (Color32[])mEraseColorMask.Clone();
        }

        /// <summary>
        /// Reverts to the saved snapshot when a pending region exists and otherwise empties the
        /// mask. Either way the mask must be uploaded again.
        /// </summary>
        private void restoreMask()
        {
            if (mHasEraseRegion && (null != mSavedColorMask))
            {
                mEraseColorMask = (Color32[])mSavedColorMask.Clone();
            }
            else
            {
                clearMask();
            }

            mMaskIsDirty = true;
        }

        private void clearMask()
        {
            for (int r = 0; r < mEraseMaskHeight; ++r)
            {
                for (int c = 0; c < mEraseMaskWidth; ++c)
                {
                    int index = (r * mEraseMaskWidth) + c;
                    mEraseColorMask[index].r = 0;
                    mEraseColorMask[index].g = 0;
                    mEraseColorMask[index].b = 0;
                    mEraseColorMask[index].a = 0;
                }
            }
        }

        /// <summary>
        /// Recreates the texture when it is missing or its size no longer matches the mask, then
        /// uploads the mask. mMaskIsDirty is cleared only after a successful upload, so if the
        /// texture cannot be made the overlay stays hidden and the upload is retried on the next
        /// repaint.
        /// </summary>
        private void commitMask()
        {
            if ((null == mEraseTextureMask) ||
                (mEraseTextureMask.width != mEraseMaskWidth) ||
                (mEraseTextureMask.height != mEraseMaskHeight))
            {
                Destroy(mEraseTextureMask);
                try
                {
                    mEraseTextureMask = new Texture2D(mEraseMaskWidth, mEraseMaskHeight);
                }
                catch (Exception)
                {
                    Debug.Log("failed to create texture");
                    mEraseTextureMask = null;
                }
            }

            if (null != mEraseTextureMask)
            {
                mEraseTextureMask.SetPixels32(mEraseColorMask);
                mEraseTextureMask.Apply();
                mMaskIsDirty = false;
            }
        }

        /// <summary>
        /// Joins two stroke points by stamping the brush every 3 pixels along the longer axis and
        /// interpolating the other axis. For example, (0,0) to (9,3) stamps at (0,0), (3,1), (6,2)
        /// and (9,3). Steps start at the smaller coordinate, so the last stamp can fall up to 2
        /// pixels short of the far end. Identical points take the second branch and give a single
        /// stamp.
        /// </summary>
        private void drawLine(int x1, int y1, int x2, int y2)
        {
            int signedDx = x1 - x2;
            int dx = 0 > signedDx ? (-signedDx) : (signedDx);
            int signedDy = y1 - y2;
            int dy = 0 > signedDy ? (-signedDy) : (signedDy);

            if (dx > dy)
            {
                int start_x, end_x;
                if (x1 < x2)
                {
                    start_x = x1;
                    end_x = x2;
                }
                else
                {
                    start_x = x2;
                    end_x = x1;
                }

                for (int x = start_x; x <= end_x; x = x + 3)
                {
                    int y = y1;
                    if (dy > 0)
                    {
                        // The interpolation is measured from x1 whichever end the loop starts at,
                        // so the direction of the segment does not change the result.
                        float interp1 = ((float)(x - x1)) / ((float)(x2 - x1));
                        y = y + (int)((y2 - y1) * interp1);
                    }
                    if (drawBrushPattern(x, y))
                    {
                        mMaskIsDirty = true;
                    }
                }
            }
            else
            {
                int start_y, end_y;
                if (y1 < y2)
                {
                    start_y = y1;
                    end_y = y2;
                }
                else
                {
                    start_y = y2;
                    end_y = y1;
                }

                for (int y = start_y; y <= end_y; y = y + 3)
                {
                    int x = x1;
                    if (dx > 0)
                    {
                        float interp1 = ((float)(y - y1)) / ((float)(y2 - y1));
                        x = x + (int)((x2 - x1) * interp1);
                    }

                    if (drawBrushPattern(x, y))
                    {
                        mMaskIsDirty = true;
                    }
                }
            }
        }

        public void OnGUI()
        {
            // Left presses are also passed to the UI camera's input handling.
            if (Input.GetMouseButtonDown(0))
            {
                scanApplication.UICameraProcessMouseInput();
            }

            // Runs on every event. A new mask, made on first use or after a resize or Cleanup, is
            // marked for upload, and the brush is sized for the current screen.
            if (createMask())
            {
                mMaskIsDirty = true;
                createBrush();
            }

            // Repaint only uploads and draws the overlay; the input handling below runs for other
            // events.
            if (Event.current.type == EventType.Repaint)
            {
                if (mMaskIsDirty)
                {
                    commitMask();
                }

                if ((null != mEraseTextureMask) && (!mMaskIsDirty))
                {
                    GL.PushMatrix();
                    GL.LoadPixelMatrix();
                    Graphics.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), mEraseTextureMask);
                    GL.PopMatrix();
                }

                return;
            }

            if (mErasing)
            {
                return;
            }

            if (mDrawingEraseRegion || mAdjustingCamera)
            {
                // If the orbit camera picks up the input mid-stroke, the editor switches to camera
                // mode and rolls back the unfinished stroke.
                if (!mAdjustingCamera && scanApplication.OrbitCameraProcessingInput)
                {
                    mAdjustingCamera = true;
                    mDrawingEraseRegion = false;
                    restoreMask();
                }

                // A mouse stroke ends on a left-button MouseUp. A touch stroke ends when no touch
                // remains or the first touch has ended.
                bool released = false;
                if (mTrackingMouse)
                {
                    released = (Event.current.button == 0) && (Event.current.type == EventType.MouseUp);
                }
                else
                {
                    released = (Input.touchCount == 0) || (Input.GetTouch(0).phase == TouchPhase.Ended);
                }

                if (released)
                {
                    if (mDrawingEraseRegion)
                    {
                        // In deferred mode the stroke becomes a pending region and is saved for
                        // restoreMask; otherwise erasing starts now.
                        if (mAllowMultipleMarks && (!mEraseImmediately))
                        {
                            mHasEraseRegion = true;
                            mDrawingEraseRegion = false;

                            saveMask();
                        }
                        else
                        {
                            StartErase();
                        }
                    }
                    else
                    {
                        // When a camera drag ends, primary input is taken back from the orbit
                        // camera.
                        mAdjustingCamera = false;
                        scanApplication.OrbitCameraIgnorePrimaryInput();
                    }
                }
                else if (mDrawingEraseRegion)
                {
                    int x, y;
                    if (mTrackingMouse)
                    {
                        x = (int)Input.mousePosition.x;
                        y = (int)Input.mousePosition.y;
                    }
                    else
                    {
                        var touch = Input.GetTouch(0);
                        x = (int)touch.position.x;
                        y = (int)touch.position.y;
                    }

                    // Flips y to a top origin so it matches the mask rows.
                    y = Screen.height - y;

                    drawLine(mLastX, mLastY, x, y);

                    mLastX = x;
                    mLastY = y;
                }
            }
            else if (mEraseToolActive)
            {
                // Presses on UI elements do not start strokes.
                if (scanApplication.PointerIsOverUIElement())
                {
                    return;
                }

                bool mouseEvent = (Event.current.type == EventType.MouseDown) && (0 == Event.current.button);
                bool touched = (0 < Input.touchCount) && (TouchPhase.Began == Input.GetTouch(0).phase);

                if (mouseEvent || touched)
                {
                    if (mouseEvent)
                    {
                        mLastX = (int)Input.mousePosition.x;
                        mLastY = (int)Input.mousePosition.y;
                    }
                    else
                    {
                        Touch touch = Input.GetTouch(0);
                        mLastX = (int)touch.position.x;
                        mLastY = (int)touch.position.y;
                    }
                    mLastY = Screen.height - mLastY;

                    mTrackingMouse = mouseEvent;

                    // A stroke starts only over the mesh. The first stamp is drawn at once, so a
                    // tap without movement still marks the mask. Presses elsewhere orbit the
                    // camera.
                    if (IsOverModel(mLastX, mLastY))
                    {
                        mDrawingEraseRegion = true;

                        createMask();
                        createBrush();
                        drawBrushPattern(mLastX, mLastY);
                        mMaskIsDirty = true;
                    }
                    else
                    {
                        mAdjustingCamera = true;
                        scanApplication.OrbitCameraRespondToPrimaryInput();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a circle pattern 1.2 inches across, sized from Screen.dpi and centred on the
        /// point, and asks the helper whether it covers the mesh under the current camera. If no
        /// pattern is produced, the point counts as over the model.
        /// </summary>
        private bool IsOverModel(int x, int y)
        {
            int circleDim = (int)(1.2f * Screen.dpi);
            Color32[] pattern = DrawCircle.CreateOffsetPattern(Screen.width, Screen.height, circleDim, circleDim, x, y, new Color32(255, 255, 255, 255));
            if (null == pattern)
            {
                return true;
            }

            return mADPEraseMeshHelper.Test(scanApplication.GetADPMesh(), 
                                                Camera.main.projectionMatrix, 
                                                Camera.main.worldToCameraMatrix, 
                                                Screen.width, 
                                                Screen.height, 
                                                pattern);
        }

        /// <summary>
        /// Takes primary input from the orbit camera and lets presses start strokes.
        /// </summary>
        public void OnErase()
        {
            scanApplication.OrbitCameraIgnorePrimaryInput();
            mEraseToolActive = true;
        }

        /// <summary>
        /// A pending deferred region is erased first. Otherwise an open session is completed and
        /// the edit ends. If nothing was done, Completed is raised directly.
        /// </summary>
        public void Apply()
        {
            if (mHasEraseRegion)
            {
                StartErase();
            }
            else if (mStartedSession)
            {
                mADPEraseMeshHelper.CompleteSession();
                mStartedSession = false;
                OnEndErase();
            }
            else if (Completed != null)
            {
                Completed(this, new EventArgs());
            }
        }

        /// <summary>
        /// An open session is cancelled and the Unity mesh is rebuilt from the ADP mesh so the view
        /// drops the erases made in it. Completed is not raised.
        /// </summary>
        public void Cancel()
        {
            if (mStartedSession)
            {
                mADPEraseMeshHelper.CancelSession();
                mStartedSession = false;
                scanApplication.CreateUnityMeshFromADPMesh(scanApplication.GetADPMesh());
            }

            Cleanup();

            scanApplication.OrbitCameraRespondToPrimaryInput();
            mEraseToolActive = false;
        }

        /// <summary>
        /// Drops the mask and brush, so the next createMask builds empty ones, and resets stroke
        /// and camera state. mEraseToolActive and the texture are left as they are.
        /// </summary>
        protected virtual void Cleanup()
        {
            destroyMask();
            destroyBrush();
            mErasing = false;

            mDrawingEraseRegion = false;
            mHasEraseRegion = false;
            mAdjustingCamera = false;
            mTrackingMouse = false;
        }

        /// <summary>
        /// Marks the mesh as changed, returns input to the orbit camera, deactivates the tool,
        /// clears state and raises Completed.
        /// </summary>
        public virtual void OnEndErase()
        {
            scanApplication.SetMeshDirty(true);

            scanApplication.OrbitCameraRespondToPrimaryInput();
            mEraseToolActive = false;

            Cleanup();

            if (Completed != null)
            {
                Completed(this, new EventArgs());
            }
        }

        /// <summary>
        /// In immediate multiple-mark mode a session is opened before the first erase, so every
        /// later erase joins it until Apply completes it or Cancel cancels it. The erase itself
        /// runs only if a mask texture has been made; the helper receives the Color32 mask, not the
        /// texture. Update then polls for the result while mErasing blocks input.
        /// </summary>
        public virtual void StartErase()
        {
            if (mAllowMultipleMarks && (mEraseImmediately) && (!mStartedSession))
            {
                mADPEraseMeshHelper.StartSession(scanApplication.GetADPMesh());
                mStartedSession = true;
            }

            if (null != mEraseTextureMask)
            {
                mADPEraseMeshHelper.Start(scanApplication.GetADPMesh(),
                                          Camera.main.projectionMatrix,
                                          Camera.main.worldToCameraMatrix,
                                          Screen.width,
                                          Screen.height,
                                          mEraseColorMask);

                mErasing = true;
            }
        }
    }
}
