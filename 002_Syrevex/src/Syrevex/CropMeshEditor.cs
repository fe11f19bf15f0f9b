/*
 * Lets the user mark a screen-space rectangle and crops the scanned mesh to it through an
 * ADPCropMesh helper. On repaint, OnGUI dims everything outside the rectangle and draws a frame
 * with corner ticks. On input events it decides whether a press drags a corner or orbits the
 * camera. Apply calls StartCrop, which hands the rectangle, camera matrices and screen size to the
 * helper; Update polls the helper, swaps in the cropped mesh and ends the edit with Completed.
 * scanApplication must be set through SetApplication before Start runs, because Start calls
 * OnCrop, which uses it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Syrevex
{
    public class CropMeshEditor : MonoBehaviour, MeshEditor
    {
        private ScanApplication scanApplication;

        private ADPCropMesh mADPCropMeshHelper;
        /// <summary>
        /// True from StartCrop until Update sees the helper finish. While it is set, OnGUI ignores
        /// input but keeps drawing the overlay.
        /// </summary>
        private bool mCropping = false;

        /// <summary>
        /// When true, a press near a corner drags that corner and any other press orbits the
        /// camera. When false, a press anchors a new rectangle and its release starts the crop at
        /// once.
        /// </summary>
        private bool mAllowAdjustment = true;

        /// <summary>
        /// mTrackingPoint means a corner is being dragged, mAdjustingCamera means the press drives
        /// the orbit camera, and mTrackingMouse means the current press came from the mouse rather
        /// than a touch, which selects how release and position are read.
        /// </summary>
        private bool mTrackingPoint = false;
        private bool mAdjustingCamera = false;
        private bool mTrackingMouse = false;

        /// <summary>
        /// Raw corners are in screen pixels with y up, as Input reports them. Corner 1 is the fixed
        /// corner and corner 2 follows the pointer while dragging. The clamped copies are the ones
        /// drawn and sent to the crop.
        /// </summary>
        private Vector2 mCorner1Raw;
        private Vector2 mCorner2Raw;
        private Vector2 mCorner1Clamped;
        private Vector2 mCorner2Clamped;

        /// <summary>
        /// A 1x1 texture created on the first repaint and stretched over the four dimmed strips.
        /// </summary>
        private Texture2D mBlockerTexture = null;

        public event EventHandler Completed;

        public bool IsActive
        {
            get { return mCropping; }
        }

        public bool UsesApplyButton
        {
            get { return true; }
        }

        /// <summary>
        /// Must run after every change to a raw corner, because only the clamped pair is drawn and
        /// cropped.
        /// </summary>
        private void ClampCorners()
        {
            mCorner1Clamped = EditUtils.ClampToScreen(mCorner1Raw);
            mCorner2Clamped = EditUtils.ClampToScreen(mCorner2Raw);
        }

        public virtual void Start()
        {
            mADPCropMeshHelper = new ADPCropMesh();

            // Starts with the middle half of the screen. For example, 1920x1080 gives corners
            // (480, 270) and (1440, 810); integer division drops any remainder.
            mCorner1Raw = new Vector2(Screen.width / 4, Screen.height / 4);
            mCorner2Raw = new Vector2(3 * Screen.width / 4, 3 * Screen.height / 4);
            ClampCorners();

            OnCrop();
        }

        public void SetApplication(ScanApplication app) 
        {
            scanApplication = app;
        }

		public virtual void SetModalWaitPanel(GameObject waitPanel) {}

        private void Update()
        {
            // Polls the crop started by StartCrop. mCropping is cleared first so that this block
            // runs once per crop.
            if (mCropping && mADPCropMeshHelper.IsCompleted())
            {
                mCropping = false;
                ADPMesh result = mADPCropMeshHelper.Finish();

                // A null result leaves the current Unity mesh unchanged, but the edit still ends.
                if (result != null)
                {
                    scanApplication.CreateUnityMeshFromADPMesh(result);
                }

                OnEndCrop();
            }
        }

        public void OnGUI()
        {
            // Repaint events only draw and then return; other events fall through to the input
            // handling below.
            if (Event.current.type == EventType.Repaint)
            {
                if (mAllowAdjustment || mTrackingPoint || mCropping)
                {
                    // Orders the clamped corners so that left <= right and top >= bottom in y-up
                    // pixels. top_ and bottom_ then convert those edges to GUI coordinates, where
                    // y grows downward, for the frame lines.
                    float left = mCorner1Clamped.x;
                    float right = mCorner2Clamped.x;
                    if (left > right)
                    {
                        float tmp = left;
                        left = right;
                        right = tmp;
                    }

                    float top = mCorner1Clamped.y;
                    float bottom = mCorner2Clamped.y;
                    if (top < bottom)
                    {
                        float tmp = top;
                        top = bottom;
                        bottom = tmp;
                    }

                    float top_ = Screen.height - top;
                    float bottom_ = Screen.height - bottom;

                    if (null == mBlockerTexture)
                    {
                        mBlockerTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                        mBlockerTexture.SetPixel(0, 1, new Color(1.0f, 1.0f, 1.0f, 0.65f));
                        mBlockerTexture.Apply();
                    }

                    // With the pixel matrix loaded, DrawTexture works in y-up screen pixels. The
                    // strips below, left of, right of and above the rectangle are dimmed, which
                    // leaves its inside clear.
                    GL.PushMatrix();
                    GL.LoadPixelMatrix();

                    Graphics.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, bottom), mBlockerTexture);
                    Graphics.DrawTexture(new Rect(0.0f, bottom, left, top - bottom), mBlockerTexture);
                    Graphics.DrawTexture(new Rect(right, bottom, Screen.width - right, top - bottom), mBlockerTexture);
                    Graphics.DrawTexture(new Rect(0.0f, top, Screen.width, Screen.height - top), mBlockerTexture);

                    GL.PopMatrix();

                    Color editColor = EditUtils.EditControlColor;

                    // The frame is drawn in GUI coordinates using the thick edit line width.
                    Drawing.DrawLine(new Vector2(left, top_), new Vector2(right, top_), editColor, EditUtils.ThickLineThickness, false);
                    Drawing.DrawLine(new Vector2(right, top_), new Vector2(right, bottom_), editColor, EditUtils.ThickLineThickness, false);
                    Drawing.DrawLine(new Vector2(right, bottom_), new Vector2(left, bottom_), editColor, EditUtils.ThickLineThickness, false);
                    Drawing.DrawLine(new Vector2(left, bottom_), new Vector2(left, top_), editColor, EditUtils.ThickLineThickness, false);

                    // Corner ticks are a quarter inch long, capped at a quarter of the rectangle's
                    // width or height. At 160 dpi a tick is 40 pixels, but a rectangle 100 pixels
                    // wide limits the horizontal ticks to 25.
                    int tickLength = (int)(0.25f * Screen.dpi);
                    int vtickLength = tickLength;

                    int maxH_tl = (int)(0.25f * (right - left));
                    if (tickLength > maxH_tl)
                    {
                        tickLength = maxH_tl;
                    }

                    int maxV_tl = (int)(0.25f * (bottom_ - top_));
                    if (vtickLength > maxV_tl)
                    {
                        vtickLength = maxV_tl;
                    }

                    // Ticks are 2.5 times as thick as the frame; a thickness of 4 gives 10 pixels.
                    // Each tick also reaches dotOffset past the corner so that its end covers the
                    // point where the two ticks of that corner meet.
                    int dotWidth = EditUtils.ThickLineThickness * 5 / 2;
                    int dotOffset = dotWidth / 2;

                    // Each corner gets one vertical and one horizontal tick pointing into the
                    // rectangle.
                    Drawing.DrawLine(new Vector2(left, (top_ - dotOffset)), new Vector2(left, (top_ + vtickLength)), editColor, dotWidth, false);
                    Drawing.DrawLine(new Vector2((left - dotOffset), top_), new Vector2((left + tickLength), top_), editColor, dotWidth, false);

                    Drawing.DrawLine(new Vector2(right, (top_ - dotOffset)), new Vector2(right, (top_ + vtickLength)), editColor, dotWidth, false);
                    Drawing.DrawLine(new Vector2((right + dotOffset), top_), new Vector2((right - tickLength), top_), editColor, dotWidth, false);

                    Drawing.DrawLine(new Vector2(left, (bottom_ + dotOffset)), new Vector2(left, (bottom_ - vtickLength)), editColor, dotWidth, false);
                    Drawing.DrawLine(new Vector2((left - dotOffset), bottom_), new Vector2((left + tickLength), bottom_), editColor, dotWidth, false);

                    Drawing.DrawLine(new Vector2(right, (bottom_ + dotOffset)), new Vector2(right, (bottom_ - vtickLength)), editColor, dotWidth, false);
                    Drawing.DrawLine(new Vector2((right + dotOffset), bottom_), new Vector2((right - tickLength), bottom_), editColor, dotWidth, false);

                    UICamera.mainCamera.Render();
                }
                return;
            }

            // Input is ignored while a crop is running.
            if (mCropping)
            {
                return;
            }

            // If the orbit camera has taken the input by itself, the press is treated as a camera
            // drag and any corner drag stops.
            if (!mAdjustingCamera && scanApplication.OrbitCameraProcessingInput)
            {
                mAdjustingCamera = true;
                mTrackingPoint = false;
            }

            if (mAdjustingCamera || mTrackingPoint)
            {
                // A mouse press ends on a left-button MouseUp event. A touch ends when no touch
                // remains or the first touch has ended.
                bool released;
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
                    // Ending a camera drag takes primary input back from the orbit camera for this
                    // editor.
                    if (mAdjustingCamera)
                    {
                        mAdjustingCamera = false;
                        scanApplication.OrbitCameraIgnorePrimaryInput();
                    }
                    else
                    {
                        mTrackingPoint = false;
                        // Without adjustment mode, releasing the newly drawn rectangle crops
                        // immediately.
                        if (!mAllowAdjustment)
                        {
                            StartCrop();
                        }
                    }
                }
                else if (mTrackingPoint)
                {
                    // While dragging, corner 2 follows the pointer and corner 1 stays fixed.
                    if (mTrackingMouse)
                    {
                        mCorner2Raw.x = Input.mousePosition.x;
                        mCorner2Raw.y = Input.mousePosition.y;
                    }
                    else
                    {
                        var touch = Input.GetTouch(0);
                        mCorner2Raw = touch.position;
                    }
                    ClampCorners();
                }
            }
            else
            {
                // Presses on UI elements are left to the UI.
                if (scanApplication.PointerIsOverUIElement())
                {
                    return;
                }

                bool mouseEvent = (Event.current.type == EventType.MouseDown) && (0 == Event.current.button);
                bool touched = (0 < Input.touchCount) && (TouchPhase.Began == Input.GetTouch(0).phase);

                if (mouseEvent || touched)
                {
                    mTrackingMouse = mouseEvent;

                    Vector2 point = new Vector2();
                    if (mTrackingMouse)
                    {
                        point.x = Input.mousePosition.x;
                        point.y = Input.mousePosition.y;
                    }
                    else
                    {
                        Touch touch = Input.GetTouch(0);
                        point = touch.position;
                    }

                    // Anchors a fresh rectangle at the press point; the same point then becomes
                    // the dragged corner as the pointer moves.
                    if (!mAllowAdjustment)
                    {
                        mCorner1Raw = point;
                        mTrackingPoint = true;
                    }
                    else
                    {
                        // TL and BR are the other two corners of the rectangle spanned by the raw
                        // corners.
                        Vector2 TL = new Vector2(mCorner1Raw.x, mCorner2Raw.y);
                        Vector2 BR = new Vector2(mCorner2Raw.x, mCorner1Raw.y);

                        // Each branch makes corner 1 the corner opposite the one grabbed, and
                        // corner 2 is then set to the press point below. Grabbing corner 1 copies
                        // corner 2 into it, so the old corner 2 stays fixed. Grabbing TL anchors
                        // BR. Corners are tested in this order, so when several are within range
                        // the first one wins.
                        if (EditUtils.isClose(mCorner1Raw, point, mTrackingMouse ? (EditUtils.RangeType.MouseRange) : (EditUtils.RangeType.TouchRange)))
                        {
                            mCorner1Raw = mCorner2Raw;
                            mTrackingPoint = true;
                        }
                        else if (EditUtils.isClose(mCorner2Raw, point, mTrackingMouse ? (EditUtils.RangeType.MouseRange) : (EditUtils.RangeType.TouchRange)))
                        {
                            mTrackingPoint = true;
                        }
                        else if (EditUtils.isClose(TL, point, mTrackingMouse ? (EditUtils.RangeType.MouseRange) : (EditUtils.RangeType.TouchRange)))
                        {
                            mCorner1Raw = BR;
                            mTrackingPoint = true;
                        }
                        else if (EditUtils.isClose(BR, point, mTrackingMouse ? (EditUtils.RangeType.MouseRange) : (EditUtils.RangeType.TouchRange)))
                        {
                            mCorner1Raw = TL;
                            mTrackingPoint = true;
                        }
                        else
                        {
                            // A press away from every corner orbits the camera instead.
                            scanApplication.OrbitCameraRespondToPrimaryInput();
                            mAdjustingCamera = true;
                        }

                        if (mTrackingPoint)
                        {
                            mCorner2Raw = point;
                            ClampCorners();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes primary input away from the orbit camera so that presses reach this editor.
        /// </summary>
        public void OnCrop()
        {
            scanApplication.OrbitCameraIgnorePrimaryInput();
        }

        public virtual void Apply()
        {
            StartCrop();
        }

        /// <summary>
        /// Returns input to the orbit camera and clears mCropping. A crop that is still running is
        /// then no longer polled by Update, and Completed is not raised.
        /// </summary>
        public virtual void Cancel()
        {
            scanApplication.OrbitCameraRespondToPrimaryInput();
            mCropping = false;
        }

        /// <summary>
        /// Called once a crop finishes: it flags the mesh as changed, restores camera input through
        /// Cancel, then raises Completed.
        /// </summary>
        public void OnEndCrop()
        {
            scanApplication.SetMeshDirty(true);
            Cancel();

            if (Completed != null)
            {
                Completed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Normalises the clamped corners so that left &lt;= right and top &lt;= bottom, truncates
        /// them to whole pixels and passes them, with the camera matrices and screen size, to the
        /// helper. Update then polls the helper for the result.
        /// </summary>
        public virtual void StartCrop()
        {
            float left = mCorner1Clamped.x;
            float right = mCorner2Clamped.x;
            if (left > right)
            {
                float tmp = left;
                left = right;
                right = tmp;
            }

            float top = mCorner1Clamped.y;
            float bottom = mCorner2Clamped.y;
            if (top > bottom)
            {
                float tmp = top;
                top = bottom;
                bottom = tmp;
            }

            mADPCropMeshHelper.Start(scanApplication.GetADPMesh(),
                                     Camera.main.projectionMatrix,
                                     Camera.main.worldToCameraMatrix,
                                     Screen.width,
                                     Screen.height,
                                     (int)left,
                                     (int)right,
                                     (int)top,
                                     (int)bottom);

            mCropping = true;
        }
    }
}
