/*
 * On Start, gives initial focus to the first entry in controls: a UIInput on it is marked
 * selected, and if it has a UIButton the current EventSystem selects it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Syrevex
{
	public class InputNavigator : MonoBehaviour
	{
		public GameObject[] controls;
		private GameObject selectedControl;
		private EventSystem system;

		
		// Use this for initialization
		private void Start()
		{
			system = EventSystem.current;
			
			// With an empty controls array nothing receives focus.
			if (controls.Length > 0)
			{
				selectedControl = controls[0];
				UIInput uiInput = selectedControl.GetComponent<UIInput>();

				if (uiInput != null)
				{
					uiInput.isSelected = true;
				}
				
				UIButton uiButton = selectedControl.GetComponent<UIButton>();
				if (uiButton != null)
				{
					system.SetSelectedGameObject(selectedControl, null);
				}
			}
		}
		private void Update()
		{
			if(Input.GetKeyDown(KeyCode.Tab))
			{
			}
		}

	}
}
