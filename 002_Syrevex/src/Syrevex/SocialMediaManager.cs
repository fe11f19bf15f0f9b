/*
 * Holds one Sketchfab connection and one Cubify connection and exposes the manager through a
 * static instance.
 */
using UnityEngine;

namespace Syrevex
{
	public class SocialMediaManager : MonoBehaviour {

		public SketchfabConnection sketchfabConnection;
		public CubifyConnection cubifyConnection;

		public SocialMediaManager(){}
		
		public static SocialMediaManager instance { get; private set; }
		
		/**
		 * Use Awake to set singleton.
		 */
		public void Awake(){
			// Each Awake overwrites instance, so the last manager to wake wins.
			instance = this;	
			sketchfabConnection = new SketchfabConnection ();
			// Cubify is added as a component on this object, while Sketchfab is a plain object.
			cubifyConnection = gameObject.AddComponent<CubifyConnection>();
		}
		
		public void Start() {	}
		
		
		public SketchfabConnection GetSketchfabConnection()
		{
			return sketchfabConnection;
		}
	
		public CubifyConnection GetCubifyConnection()
		{
			return cubifyConnection;
		}
		
	};
}
