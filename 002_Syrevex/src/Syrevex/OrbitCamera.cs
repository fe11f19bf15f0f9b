/*
 * Moves a camera around a model's bounding box with mouse and touch input, zooming by changing the
 * camera's orthographicSize. Each Update first runs a state machine (UpdateInputMode) that decides
 * the current gesture from buttons, touch count, finger spread and hold time, then UpdateInput
 * applies the matching rotation, pan or zoom from the pointer movement since the previous frame.
 * SetBounds supplies the box, sets the zoom limits and clip planes, and gives the center and
 * corners used by rotation and the visibility check. Pans and zooms that leave too little of the
 * box on screen are undone.
 */
using UnityEngine;


namespace Syrevex
{
	public class OrbitCamera : MonoBehaviour
	{
		//Zoom ratio (touch finger distance change; and pan finger travel) thresholds for corresponding actions
		private const float zoomTouchFingerDeltaDistThreshold = 0.25f;
		/// <summary>
		/// Used twice: as the squared finger-distance ratio, in either direction, that turns a
		/// two-finger touch into a zoom (1.5 on squared distance is about 1.22 on distance), and in
		/// SetBounds as the multiplier from the model's largest extent to the base distance and
		/// from that to distanceMax.
		/// </summary>
		private const float zoomTouchFingerDistThreshold = 1.5f;
		/// <summary>
		/// Only read in SetBounds, as the factor that derives distanceMin from the base distance.
		/// </summary>
		private const float panTouchTravelDistThreshold = 0.1f;

		/// <summary>
		/// Seconds of real time two fingers must stay down without passing the zoom ratio before
		/// UnknownTouch becomes TouchPan.
		/// </summary>
		private const float multiTouchPanTime = 0.2f;  //2 fingers must be down before a pan gesture is employed

		/// <summary>
		/// Seconds a single finger must stay down before UnknownTouch becomes TouchRotation, so
		/// brief taps never rotate.
		/// </summary>
		private const float touchRotationTime = 0.1f;   //1 finger must be down before a rotation gesture is employed


		public Transform target;
		/// <summary>
		/// Current orthographic size; set by Recenter and the zoom methods, which clamp it to
		/// distanceMin..distanceMax.
		/// </summary>
		public float distance = 3f;
		private Camera mCameraScript;

		/// <summary>
		/// Degrees per full-screen drag: moving the pointer across the whole screen width turns the
		/// camera 220 degrees about its own up axis; the negative ySpeed inverts vertical drags.
		/// </summary>
		public float xSpeed = 220f;
		public float ySpeed = -220f;

		/// <summary>
		/// Defaults only; SetBounds replaces both limits from the model's size.
		/// </summary>
		private float distanceMin = 0.01f;
		private float distanceMax = 0.8f;

		public float orthoZoomSpeed = 0.001f;

		/// <summary>
		/// Pose captured in Awake and restored by Reset.
		/// </summary>
		private Quaternion original_rotation;
		private Vector3 original_position;

		/// <summary>
		/// Gates left mouse and single-finger touch; an exactly-two-finger touch is still accepted
		/// when this is false.
		/// </summary>
		private bool respondToPrimaryInput = true;
		private bool respondToLeftMouse = true;

		/// <summary>
		/// Found in Start; may stay null, and every use checks for that.
		/// </summary>
		private UICamera nguiUICam;

		private enum InputMode
		{
			None,
			UIElement,
			MouseRotation,
			MousePan,
			MouseZoom,
			UnknownTouch,
			TouchRotation,
			TouchPan,
			TouchZoom
		}
		/// <summary>
		/// Current gesture, changed only by UpdateInputMode and read by UpdateInput in the same
		/// frame.
		/// </summary>
		private InputMode inputMode;

		private Vector3 previousMousePosition = new Vector3();
		private Vector2 previousTouch0Position;
		private Vector2 previousTouch1Position;

		//startTouch variables are used to detect touch zooms after multitouch starts
		private bool previousTouch1PositionIsValid;
		/// <summary>
		/// Finger positions and squared spread recorded when the two-finger gesture begins;
		/// HasTouchZoomInput compares the current spread against this baseline.
		/// </summary>
		private Vector2 startTouch0Position;
		private Vector2 startTouch1Position;
		private float startTouchFingerDistSqr;
		private Vector2 currentTouch0Position;
		private Vector2 currentTouch1Position;
		private float currentTouchFingerDistSqr;

		/// <summary>
		/// -1 means no touch start recorded; multiTouchStartTime is set back to -1 whenever a touch
		/// begins with one finger.
		/// </summary>
		private float touchStartTime = -1;
		private float multiTouchStartTime = -1;

		/// <summary>
		/// minPoint and maxPoint are in the model's local space; minBounds and maxBounds are the
		/// same corners moved into world space by modelTransform.
		/// </summary>
		private Vector3 minPoint = new Vector3();
		private Vector3 maxPoint = new Vector3();
		private Vector3 minBounds = new Vector3();
		private Vector3 maxBounds = new Vector3();

		private Transform modelTransform = null;

		public bool respondToPrimary
		{
			get { return respondToPrimaryInput; }
			set {respondToPrimaryInput = value;}
		}

		/// <summary>
		/// True only for modes that move the camera; None, UIElement and UnknownTouch report false.
		/// </summary>
		public bool HasActiveInput
		{
			get
			{
				switch( inputMode )
				{
				case InputMode.None:            return false;
				case InputMode.UIElement:       return false;
				case InputMode.MouseRotation:   return true;
				case InputMode.MousePan:        return true;
				case InputMode.MouseZoom:       return true;
				case InputMode.UnknownTouch:    return false;
				case InputMode.TouchRotation:   return true;
				case InputMode.TouchPan:        return true;
				case InputMode.TouchZoom:       return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Largest edge of the local box; for min (0,0,0) and max (2,1,4) the result is 4.
		/// </summary>
		private float GetMaxRange()
		{
			float xRange = maxPoint.x - minPoint.x;
			float yRange = maxPoint.y - minPoint.y;
			float zRange = maxPoint.z - minPoint.z;
			float maxRange = xRange > yRange ? xRange : yRange;
			maxRange = maxRange > zRange ? maxRange : zRange;
			return maxRange;
		}
        /// <summary>
        /// Must run before the camera is used for gestures, since every rotation, zoom and
        /// visibility check reads the bounds set here. With a largest extent of 4: baseDistance =
        /// 1.5*4 = 6, distanceMin = 0.1*6 = 0.6, distanceMax = 1.5*6 = 9, and the clip planes
        /// become -18 and 18, spanning 2*distanceMax on both sides of the camera.
        /// </summary>
        public void SetBounds(Vector3 minADPPoint, Vector3 maxADPPoint, Transform objectTransform)
        {
			modelTransform = objectTransform;
			minPoint = minADPPoint;
			maxPoint = maxADPPoint;
			
			minBounds = UnitySpaceFromADPSpace(minPoint);
			maxBounds = UnitySpaceFromADPSpace(maxPoint);

	        float refAmt = GetMaxRange();
			float baseDistance = zoomTouchFingerDistThreshold * refAmt;
			distanceMin = panTouchTravelDistThreshold * baseDistance;
			distanceMax = zoomTouchFingerDistThreshold * baseDistance;

			Camera cam = GetComponent<Camera>();
			cam.nearClipPlane = -2 * distanceMax;
			cam.farClipPlane =  2 * distanceMax;
		}

		/// <summary>
		/// Sets the orthographic size to 1.05 times the largest extent (4 gives 4.2) and moves the
		/// camera to the world-space box center; rotation is left unchanged.
		/// </summary>
		public void Recenter()
		{
			distance = GetMaxRange() * 1.05f;
			
			mCameraScript.orthographicSize = distance;

			transform.position = (minBounds + maxBounds) * 0.5f;
		}

		/// <summary>
		/// With no model transform the point is returned unchanged, so SetBounds with a null
		/// transform treats the given points as world coordinates.
		/// </summary>
		private Vector3 UnitySpaceFromADPSpace(Vector3 adpVector)
		{
			if (null == modelTransform)
			{
				return(adpVector);
			}
			return modelTransform.TransformPoint(adpVector);
		}
		void Awake()
		{
			// Stops physics from spinning the camera, since rotation is set only through the
			// transform.
			if( GetComponent<Rigidbody>() )
			{
				GetComponent<Rigidbody>().freezeRotation = true;
			}

			original_rotation = transform.rotation;	//save default rotation for camera reset
			original_position = transform.position;	//save default position for camera reset

			mCameraScript = GetComponent<Camera>();
		}

		/// <summary>
		/// Requires a scene object named "Camera"; the NGUI UICamera is looked up in it and its
		/// children.
		/// </summary>
		public void Start()
		{
			nguiUICam = GameObject.Find("Camera").GetComponentInChildren<UICamera>();
		}

		public void UICameraProcessMouseInput()
		{
			if(nguiUICam != null)
			{
				nguiUICam.ProcessMouse();
			}
		}

		public void UICameraProcessTouchInput()
		{
			if(nguiUICam != null)
			{
				nguiUICam.ProcessTouch(true,false);
			}
		}

		/// <summary>
		/// Restores the pose saved in Awake; distance and orthographicSize are not restored.
		/// </summary>
		public void Reset()
		{
			transform.rotation = original_rotation;	//roll back to default rotation when camera is disabled
			transform.position = original_position;

			mCameraScript = GetComponent<Camera>();
		}

		/// <summary>
		/// Defaults to true, so without a UICamera or a hovered object all input counts as over the
		/// UI; only hovering the object named "UI Root" reports false.
		/// </summary>
		public bool PointerIsOverUIElement()
		{
			bool retVal = true;
			if (nguiUICam != null && UICamera.hoveredObject != null
			    && UICamera.hoveredObject.transform.name == "UI Root")
			{
				retVal = false;
			}
			return(retVal);
		}
		bool HasCtrlInput()
		{
			return Input.GetButton( "Fire1" );
		}

		bool HasAltInput()
		{
			return Input.GetButton( "Fire2" );
		}

		bool HasCmdInput()
		{
			return Input.GetButton( "Fire3" );
		}

		/// <summary>
		/// Left mouse counts only when both response flags are on.
		/// </summary>
		bool HasLeftMouseInput()
		{
			return respondToPrimaryInput && respondToLeftMouse && Input.GetMouseButton( 0 );
		}

		bool HasMiddleMouseInput()
		{
			return Input.GetMouseButton( 2 );
		}

		bool HasRightMouseInput()
		{
			return Input.GetMouseButton( 1 );
		}

		bool HasMouseInput()
		{
			return HasLeftMouseInput() || HasMiddleMouseInput() || HasRightMouseInput();
		}

		/// <summary>
		/// Exactly two touches; three or more fingers are not treated as multi-touch.
		/// </summary>
		bool HasMultiTouchInput()
		{
			return ( Input.touchCount == 2 );
		}

		bool HasTouchInput()
		{
			return ( respondToPrimaryInput && Input.touchCount > 0 ) || HasMultiTouchInput();
		}

		bool HasInput()
		{
			return HasMouseInput() || HasTouchInput() ;
		}

#region Check for mode changes
		/// <summary>
		/// Compares the larger squared spread with the smaller, so pinching in and spreading out
		/// both count. Example: start spread 100 px (10000), now 130 px (16900), ratio 1.69 &gt;
		/// 1.5, so it is a zoom.
		/// </summary>
		bool HasTouchZoomInput()
		{
			float distSqrRatio = (currentTouchFingerDistSqr > startTouchFingerDistSqr) ? (currentTouchFingerDistSqr / startTouchFingerDistSqr) : (startTouchFingerDistSqr / currentTouchFingerDistSqr);
			if(distSqrRatio > zoomTouchFingerDistThreshold)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True once more than 0.2 s of real time has passed since the two-finger gesture began.
		/// </summary>
		bool HasTouchPanInput()
		{
			if(multiTouchPanTime < (Time.realtimeSinceStartup - multiTouchStartTime))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stores the current finger positions and their squared spread for HasTouchZoomInput; when
		/// there are not exactly two touches it returns false and leaves the fields as they were.
		/// </summary>
		bool CalculateCurrentMultiTouchValues()
		{
			if(HasMultiTouchInput() == true)
			{
				Touch touch0 = Input.GetTouch(0);
				Touch touch1 = Input.GetTouch(1);
				
				currentTouch0Position = touch0.position;
				currentTouch1Position = touch1.position;
				
				float movedX = currentTouch0Position.x - previousTouch0Position.x;
				float movedY = currentTouch0Position.y - previousTouch0Position.y;
				
				movedX = currentTouch1Position.x - previousTouch1Position.x;
				movedY = currentTouch1Position.y - previousTouch1Position.y;
				
				movedX = (currentTouch1Position.x - currentTouch0Position.x);
				movedY = (currentTouch1Position.y - currentTouch0Position.y);
				currentTouchFingerDistSqr = movedX * movedX + movedY * movedY;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Moves at most one state per frame. Every gesture ends by returning to None, and a new
		/// gesture is chosen from None on a later frame.
		/// </summary>
		void UpdateInputMode()
		{
			switch( inputMode )
			{
			case InputMode.None:
				if(HasInput())
				{
					// The UI check comes first, so a press that starts over the UI never drives
					// the camera.
					if(PointerIsOverUIElement())
					{
						inputMode = InputMode.UIElement;
					}
					else if(HasMultiTouchInput())
					{
						Touch touch0 = Input.GetTouch(0);
						Touch touch1 = Input.GetTouch(1);
						
						// Both fingers landed together: record the baseline spread and start both
						// timers now.
						previousTouch0Position = touch0.position;
						previousTouch1Position = touch1.position;
						previousTouch1PositionIsValid = true;
						
						startTouch0Position = previousTouch0Position;
						startTouch1Position = previousTouch1Position;
						
						float deltaX = startTouch1Position.x - startTouch0Position.x;
						float deltaY = startTouch1Position.y - startTouch0Position.y;
						startTouchFingerDistSqr = deltaX * deltaX + deltaY * deltaY;

						inputMode = InputMode.UnknownTouch;
						
						touchStartTime = Time.realtimeSinceStartup;
						multiTouchStartTime = touchStartTime;
					}
					else if(HasTouchInput())
					{
						// One finger so far: the pan timer stays at -1 until a second finger
						// arrives.
						inputMode = InputMode.UnknownTouch;

						Touch touch0 = Input.GetTouch(0);
						previousTouch0Position = touch0.position;
						previousTouch1PositionIsValid = false;
						
						touchStartTime = Time.realtimeSinceStartup;
						
						multiTouchStartTime = -1;
					}
					else if( HasMouseInput() )
					{
						previousMousePosition = Input.mousePosition;
						// Middle button, or Fire2 plus right button, pans; any other mouse press,
						// including plain right button, rotates.
						if( HasMiddleMouseInput() )
						{
							inputMode = InputMode.MousePan;
						}
						else if( HasAltInput() && HasRightMouseInput() )
						{
							inputMode = InputMode.MousePan;
						}
						else
						{
							inputMode = InputMode.MouseRotation;
						}
					}
				}
				break;
				
			case InputMode.UIElement:
				// Stays here until every mouse button and touch is released.
				if( !HasInput() )
				{
					inputMode = InputMode.None;
				}
				break;
				
				
			case InputMode.MouseRotation:
				if( !HasMouseInput() )
				{
					inputMode = InputMode.None;
				}
				else if( HasAltInput() && HasRightMouseInput() )
				{
					inputMode = InputMode.MousePan;
				}
				break;
				
			case InputMode.MousePan:
				bool middleInput = HasMiddleMouseInput();
				bool compoundInput = HasAltInput() && HasRightMouseInput();
				if( !middleInput && !compoundInput )
				{
					inputMode = InputMode.None;
				}
				break;

			case InputMode.MouseZoom:
				break;

			case InputMode.UnknownTouch:
				//transition from UnknownTouch to TouchRotation, TouchPan, or TouchZoom as detected
				if(HasTouchInput() == false )
				{
					inputMode = InputMode.None;

				}
				else if(HasMultiTouchInput())
				{
					// A second finger joined an existing touch: take the baseline now, but keep
					// touchStartTime from the first finger.
					if(previousTouch1PositionIsValid == false)
					{
						//first time we detected the second finger, so initialize values
						Touch touch0 = Input.GetTouch(0);
						Touch touch1 = Input.GetTouch(1);
						
						previousTouch0Position = touch0.position;
						previousTouch1Position = touch1.position;
						previousTouch1PositionIsValid = true;

						multiTouchStartTime = Time.realtimeSinceStartup;

						startTouch0Position = previousTouch0Position;
						startTouch1Position = previousTouch1Position;
						
						float deltaX = startTouch1Position.x - startTouch0Position.x;
						float deltaY = startTouch1Position.y - startTouch0Position.y;
						startTouchFingerDistSqr = deltaX * deltaX + deltaY * deltaY;
					}
					else
					{
						CalculateCurrentMultiTouchValues();

						// Zoom is tested before pan, so a pinch that passes the ratio within 0.2 s
						// becomes a zoom; otherwise the gesture becomes a pan once 0.2 s has
						// passed.
						if(HasTouchZoomInput() == true)
						{
							inputMode = InputMode.TouchZoom;
						}
						else if(HasTouchPanInput() == true)
						{
							inputMode = InputMode.TouchPan;
						}
					}
				}
				else
				{
					//UnknownTouch to TouchRotation transition only allowed if input persists longer than touchRotationTime
					if(touchRotationTime < (Time.realtimeSinceStartup - touchStartTime))
					{
						inputMode = InputMode.TouchRotation;
					}

					// The finger position is refreshed every frame while waiting, so rotation
					// starts from where the finger is instead of jumping by the whole pre-rotation
					// movement.
					Touch touch0 = Input.GetTouch(0);
					previousTouch0Position = touch0.position;
					previousTouch1PositionIsValid = false;
				}
				break;

			case InputMode.TouchRotation:
				// A second finger ends rotation; from None the next frame starts a fresh
				// two-finger gesture.
				if( HasTouchInput() == false || HasMultiTouchInput() == true)
				{
					inputMode = InputMode.None;
				}
				break;
				
			case InputMode.TouchPan:
				// A pan that passes the zoom ratio drops to None; the next frame takes a new
				// baseline from the current spread, so the switch to zoom needs a further 1.5
				// ratio change.
				CalculateCurrentMultiTouchValues();

				if( HasMultiTouchInput() == false || HasTouchZoomInput() == true)
				{
					inputMode = InputMode.None;
				}				
				break;
				
			case InputMode.TouchZoom:
				// Zoom continues until the finger count is no longer two.
				if( HasMultiTouchInput() == false )
				{
					inputMode = InputMode.None;
				}
				break;
			}
		}
#endregion
#region Bounds functions
		/// <summary>
		/// Bits 1, 2 and 4 of the index choose max or min on x, y and z, so 0..7 give all eight
		/// corners; index 5 (binary 101) gives (max.x, min.y, max.z).
		/// </summary>
		Vector3 GetBoundsCorner(int index)
		{
			float x = ((1 & index) != 0) ? maxBounds.x : minBounds.x;
			float y = ((2 & index) != 0) ? maxBounds.y : minBounds.y;
			float z = ((4 & index) != 0) ? maxBounds.z : minBounds.z;
			return(new Vector3(x,y,z));
		}

		/// <summary>
		/// Projects the eight box corners to screen, takes their bounding rectangle, and compares
		/// it with a frame inset 10% from the left, right and bottom and capped at 75% of the
		/// height. For an axis that overhangs one side, the visible fraction is computed; if it
		/// spans both or neither side it counts as 1. The box is visible when the product of both
		/// fractions exceeds 0.15.
		/// </summary>
		public bool IsBoundsVisible()
		{
			const double borderThreshold = 0.1;
			Vector3 firstCorner = mCameraScript.WorldToScreenPoint(GetBoundsCorner(0));
			Vector3 minCorner = firstCorner;
			Vector3 maxCorner = firstCorner;
			for (int i = 1; i < 8; ++i)
			{
				Vector3 boundsCorner = GetBoundsCorner(i);
				Vector3 cameraCorner = mCameraScript.WorldToScreenPoint(boundsCorner);
				if (cameraCorner.x < minCorner.x)
				{
					minCorner.x = cameraCorner.x;
				}
				else if (cameraCorner.x > maxCorner.x)
				{
					maxCorner.x = cameraCorner.x;
				}
				if (cameraCorner.y < minCorner.y)
				{
					minCorner.y = cameraCorner.y;
				}
				else if (cameraCorner.y > maxCorner.y)
				{
					maxCorner.y = cameraCorner.y;
				}
			}
			float minBorderX = (float)(borderThreshold * Screen.width);
			float maxBorderX = (float)((1 - borderThreshold) * Screen.width);
			float minBorderY = (float)(borderThreshold * Screen.height);
			// Bound the top to 75% screen height to give users space for menu buttons
			float maxBorderY = (float)((1-0.25) * Screen.height);
			float xAmtVisible = 1.0f;
			// Overhangs the left border only. Example: screen 1000 px wide, border 100..900,
			// corners 50..450: (450-100)/(450-50) = 0.875.
			if ((minBorderX > minCorner.x) && (maxBorderX > maxCorner.x))
			{
				xAmtVisible = (maxCorner.x - minBorderX) / (maxCorner.x - minCorner.x);
			}
			else if ((minBorderX < minCorner.x) && (maxBorderX < maxCorner.x))
			{
				xAmtVisible = (maxBorderX - minCorner.x) / (maxCorner.x - minCorner.x);
			}
			float yAmtVisible = 1.0f;
			if ((minBorderY > minCorner.y) && (maxBorderY > maxCorner.y))
			{
				yAmtVisible = (maxCorner.y - minBorderY) / (maxCorner.y - minCorner.y);
			}
			else if ((minBorderY < minCorner.y) && (maxBorderY < maxCorner.y))
			{
				yAmtVisible = (maxBorderY - minCorner.y) / (maxCorner.y - minCorner.y);
			}
			const float threshold = 0.15f;
			return (threshold < xAmtVisible * yAmtVisible);
		}
#endregion
#region Perform input motion
		/// <summary>
		/// Orbits the world-space box center: first about the camera's up axis, then about its
		/// right axis as it stands after the first turn; x = 0.5 turns 110 degrees.
		/// </summary>
		void ApplyNormRotation(float x, float y)
		{
			Vector3 boundsCenter = (minBounds + maxBounds) * 0.5f;
			transform.RotateAround( boundsCenter, transform.up, x * xSpeed );
			transform.RotateAround( boundsCenter, transform.right, y * ySpeed );
		}
		void ApplyScreenRotation(float x, float y)
		{
			// Converts a pixel delta into fractions of the screen size.
			ApplyNormRotation(x / Screen.width, y / Screen.height);
		}
		/// <summary>
		/// Converts pixels to world units through the visible area, which is 2*orthographicSize
		/// high: size 5, height 1000, a 100 px upward drag gives 5*-2*0.1 = -1, so the camera moves
		/// down one unit along its own y and the content follows the pointer. When checkBounds is
		/// set, a move that fails IsBoundsVisible is reversed.
		/// </summary>
		void ApplyPan(float x, float y, float z, bool checkBounds)
		{
			float xNorm = x / Screen.width;
			float aspect = (float)Screen.width / (float)Screen.height;
			float xTranslation = mCameraScript.orthographicSize * aspect * -2 * xNorm;
			float yNorm = y / Screen.height;
			float yTranslation = mCameraScript.orthographicSize * -2 * yNorm;
			transform.Translate(xTranslation, yTranslation, -z);
			if (checkBounds && !IsBoundsVisible())
			{
				transform.Translate(-xTranslation, -yTranslation, z);
			}
		}
		/// <summary>
		/// Changes the size by zoomFactor (distance 4 with factor 0.1 gives 3.6, clamped to the
		/// limits), then pans so the box center stays at the same screen position; the whole change
		/// is undone if too little of the box remains visible.
		/// </summary>
		void ApplyZoom(float zoomFactor)
		{
			float origDistance = distance;
			Vector3 boundsCenter = (minBounds + maxBounds) * 0.5f;
			Vector3 screenCenter = mCameraScript.WorldToScreenPoint(boundsCenter);
			distance = Mathf.Clamp(distance - zoomFactor * distance, distanceMin, distanceMax);
			mCameraScript.orthographicSize = distance;
			Vector3 screenCenterAfterZoom = mCameraScript.WorldToScreenPoint(boundsCenter);
			float xTranslation = screenCenter.x - screenCenterAfterZoom.x;
			float yTranslation = screenCenter.y - screenCenterAfterZoom.y;
			ApplyPan(xTranslation, yTranslation, 0.0f, false);
			if (!IsBoundsVisible())
			{
				ApplyPan(-xTranslation, -yTranslation, 0.0f, false);
				distance = origDistance;
				mCameraScript.orthographicSize = distance;
			}
		}
		/// <summary>
		/// Same as ApplyZoom, but keeps the given screen point fixed instead of the box center. Its
		/// panning skips the bounds check so that the check runs once on the combined zoom and pan;
		/// on failure both the pan and the size are reverted.
		/// </summary>
		void ApplyZoomAtPoint(float zoomFactor, float screenPointToMaintainX, float screenPointToMaintainY)
		{
			float origDistance = distance;
			Vector3 boundsCenter = (minBounds + maxBounds) * 0.5f;

			Vector3 screenCenter = mCameraScript.WorldToScreenPoint(boundsCenter);
			//we want a coordinate point with a z-coordiante away from the camera at our screenCenter depth
			Vector3 screenPointToMaintain = new Vector3(screenPointToMaintainX, screenPointToMaintainY, screenCenter.z);

			Vector3 worldSpacePointToMaintain = mCameraScript.ScreenToWorldPoint(screenPointToMaintain);
			distance = Mathf.Clamp(distance - zoomFactor * distance, distanceMin, distanceMax);

			mCameraScript.orthographicSize = distance;
			Vector3 screenPointToMaintainAfterZoom = mCameraScript.WorldToScreenPoint(worldSpacePointToMaintain);
			float xTranslation = screenPointToMaintain.x - screenPointToMaintainAfterZoom.x;
			float yTranslation = screenPointToMaintain.y - screenPointToMaintainAfterZoom.y;
			ApplyPan(xTranslation, yTranslation, 0.0f, false);
			if (!IsBoundsVisible())
			{
				ApplyPan(-xTranslation, -yTranslation, 0.0f, false);
				distance = origDistance;
				mCameraScript.orthographicSize = distance;
			}

		}
		void ApplyZoomAtPoint(float zoomFactor, Vector2 screenPointToMaintain)
		{
			ApplyZoomAtPoint(zoomFactor, screenPointToMaintain.x, screenPointToMaintain.y);
		}
		void ApplyZoomAtPoint(float zoomFactor, Vector3 screenPointToMaintain)
		{
			ApplyZoomAtPoint(zoomFactor, screenPointToMaintain.x, screenPointToMaintain.y);
		}
#endregion
#region Update Input and Modes
		/// <summary>
		/// Depends on UpdateInputMode having run first in the same frame, since new modes take
		/// their previous positions from it.
		/// </summary>
		void UpdateInput()
		{
			switch( inputMode )
			{
			case InputMode.None:
				// Runs on every idle frame; with no scrolling the axis is 0, so the factor is 0
				// and the size and position stay the same.
				float scrollDelta = Input.GetAxis("Mouse ScrollWheel");
				ApplyZoomAtPoint(scrollDelta, Input.mousePosition);
				break;
			case InputMode.UIElement:
				break;
			case InputMode.MouseRotation:
				ApplyScreenRotation(Input.mousePosition.x - previousMousePosition.x, Input.mousePosition.y - previousMousePosition.y);
				previousMousePosition = Input.mousePosition;
				break;
			case InputMode.MousePan:
				ApplyPan(Input.mousePosition.x - previousMousePosition.x, Input.mousePosition.y - previousMousePosition.y, 0, true);
				previousMousePosition = Input.mousePosition;
				break;
			case InputMode.MouseZoom:
				previousMousePosition = Input.mousePosition;
				break;
			case InputMode.UnknownTouch:
				break;
			case InputMode.TouchRotation:
				{
					Touch touch0 = Input.GetTouch(0);
					// Movement of the first finger since last frame, applied as a screen rotation.
					Vector2 delta = touch0.position - previousTouch0Position;
					ApplyScreenRotation(delta.x, delta.y);			
					previousTouch0Position = touch0.position;

					break;
				}
			case InputMode.TouchPan:
				{
					Touch touch0 = Input.GetTouch(0);
					Touch touch1 = Input.GetTouch(1);

					// Pans by how far the midpoint of the two fingers moved since the last frame.
					Vector2 midpointCurrentTouchpos = (touch0.position + touch1.position) * 0.5f;
					Vector2 midpointPreviousTouchpos = (previousTouch0Position + previousTouch1Position) * 0.5f;
					Vector2 touchDelta = midpointCurrentTouchpos - midpointPreviousTouchpos;
					ApplyPan(touchDelta.x, touchDelta.y, 0, true);			
					previousTouch0Position = touch0.position;
					previousTouch1Position = touch1.position;
					break;
				}
			case InputMode.TouchZoom:
				{
					Touch touch0 = Input.GetTouch(0);
					Touch touch1 = Input.GetTouch(1);
					
					//zoom finger midpoint
					Vector2 midpointCurrentTouchpos = (touch0.position + touch1.position) * 0.5f;

					float newFingerDist = Vector2.Distance(touch0.position, touch1.position);
					float prevFingerDist = Vector2.Distance(previousTouch0Position, previousTouch1Position);

					// Spread change in pixels divided by screen dpi gives inches: spreading 0.5
					// inch gives factor 0.5, halving the size (zoom in) around the finger
					// midpoint.
					float fingerScreenSpaceDelta = (newFingerDist - prevFingerDist);
					ApplyZoomAtPoint(fingerScreenSpaceDelta / Screen.dpi, midpointCurrentTouchpos);
										
					previousTouch0Position = touch0.position;
					previousTouch1Position = touch1.position;
					break;
				}
			}
		}

		void Update()
		{
			// Mode first, then motion, so a mode entered this frame acts on positions recorded
			// this frame.
			UpdateInputMode();
			UpdateInput();
		}
#endregion
	}
}
