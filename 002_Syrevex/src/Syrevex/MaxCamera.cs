/* Attach this script to the camera. The script controls the camera. 

=== Controls ===
mouse 2 (middle)			- panning
mouse 2 (middle) + alt		- orbit
mouse 2 (middle) + alt + ctrl	- zoom
scroll wheel				- zoom

This script takes an object as a target. If no target is specified the camera will target a blank point directly forward.*/

using UnityEngine;

namespace Syrevex
{
	/// <summary>
	/// Orbits, pans and zooms around target. Rotation changes only during Alt+middle drag, while
	/// distance eases toward its clamped goal every frame.
	/// </summary>
	public class MaxCamera : MonoBehaviour
	{
		public Transform target;
		public Vector3 targetOffset;
		public float distance = 5.0f;		
		public float maxDistance = 20;
		public float minDistance = .6f;		
		public float xSpeed = 200.0f;		
		public float ySpeed = 200.0f;		
		public int yMinLimit = -80;
		public int yMaxLimit = 80;		
		public int zoomRate = 40;					
		public float panSpeed = 0.3f;		
		public float zoomDampening = 5.0f;	
		private float xDeg;
		private float yDeg;
		private float currentDistance;
		private float desiredDistance;
		private Quaternion currentRotation;
		private Quaternion desiredRotation;
		private Quaternion rotation;
		private Vector3 position;
		private GroupedMeshHelper groupedMesh;
		
		void Start() 
		{
			Init();
		}

		void OnEnable()
		{
			Init();
		}
		
		/// <summary>
		/// Runs from both Start and OnEnable. distance is recomputed from the actual positions, so
		/// the inspector value only places a newly created "Cam Target".
		/// </summary>
		public void Init()
		{
			// create target       
			if(!target)
			{
				GameObject go = new GameObject("Cam Target");        
				go.transform.position = transform.position + (transform.forward * distance);
				target = go.transform;
			}
			
			distance = Vector3.Distance(transform.position, target.position);
			currentDistance = distance;
			desiredDistance = distance;
			
			// be sure to grab the current rotations as starting points.
	 		position = transform.position;
			rotation = transform.rotation;
			currentRotation = transform.rotation;
			desiredRotation = transform.rotation;
			
			// The signed yaw and pitch seed the orbit angles.
			xDeg = transform.eulerAngles.y;
			yDeg = Mathf.DeltaAngle (0, transform.eulerAngles.x);

			groupedMesh = target.GetComponent<GroupedMeshHelper>();
		}
		
		void LateUpdate()
		{			
			if (Input.GetMouseButton(2) && Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.LeftControl)) 
			{
				// The step is scaled by |desiredDistance|, so zoom is proportional to the current
				// distance. The 0.125 makes drag zoom an eighth of the wheel rate.
				desiredDistance -= Input.GetAxis("Mouse Y") * Time.deltaTime * zoomRate*0.125f * Mathf.Abs(desiredDistance);
			}
			
			else if (Input.GetMouseButton(2) && Input.GetKey(KeyCode.LeftAlt))
			{
				// With xSpeed 200, each unit of mouse axis turns 200 * 0.02 = 4 degrees.
				xDeg += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
				yDeg -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
			
			////////OrbitAngle
	
			//Clamp the vertical axis for the orbit
			yDeg = ClampAngle(yDeg, yMinLimit, yMaxLimit);

			// set camera rotation 
			desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
			currentRotation = transform.rotation;
			
			// Eases toward desiredRotation only while the drag lasts. The position below uses this
			// rotation, not transform.rotation.
			rotation = Quaternion.Lerp(currentRotation, desiredRotation, Time.deltaTime * zoomDampening);
			transform.rotation = rotation;
			}
			
			else if(Input.GetMouseButton(2))
			{		    				
				// Aligning the target with the camera makes the local-right translation follow the
				// screen's horizontal axis.
				target.rotation = transform.rotation;
				target.Translate(Vector3.right * -Input.GetAxis("Mouse X") * panSpeed);
				target.Translate(transform.up * -Input.GetAxis("Mouse Y") * panSpeed, Space.World);
			}	
			
			//////Orbit Position
			
			desiredDistance -= Input.GetAxis("Mouse ScrollWheel") * Time.deltaTime * zoomRate * Mathf.Abs(desiredDistance);
			// The clamp keeps distance in [minDistance, maxDistance], which defaults to [0.6, 20].
			desiredDistance = Mathf.Clamp(desiredDistance, minDistance, maxDistance);
			currentDistance = Mathf.Lerp(currentDistance, desiredDistance, Time.deltaTime * zoomDampening);
			
			// calculate position based on the new currentDistance 
			Vector3 centerPt;
			// The centre comes from GroupedMeshHelper if present, else from target's Renderer, else
			// it is target's own position.
			if (groupedMesh != null)
				centerPt = groupedMesh.center;
			else if (target.GetComponent<Renderer>() != null)
				centerPt = target.GetComponent<Renderer>().bounds.center;
			else
				centerPt = target.position;
			// The camera sits currentDistance behind the centre along its forward axis, with
			// targetOffset subtracted from that point.
			position = centerPt - (rotation * Vector3.forward * currentDistance + targetOffset);
			transform.position = position;
		}
		
		/// <summary>
		/// Wraps by one turn only, then clamps. For example, -370 becomes -10, which is within -80
		/// to 80.
		/// </summary>
		private static float ClampAngle(float angle, float min, float max)
		{             
			if (angle < -360F)
				angle += 360F;
			if (angle > 360F)
				angle -= 360F;
			 return Mathf.Clamp(angle, min, max);     
		}
	}
}
