using UnityEngine;
using Syrevex;
using UnitySense;

namespace UnitySense
{
	public class HelpCenterKeyPress : MonoBehaviour {
		
		public GameObject helpCenterMainMenu;

		// Use this for initialization
		void Start () {
		
		}
		//even though this was used for debugging purposes, 
		//we needed to use it for a finalized version
		//Update is called once per frame
		void Update () {
		
			if (Input.GetKeyDown("h"))
			{
				helpCenterMainMenu.SetActive(true);
			}
		}
	}
}
