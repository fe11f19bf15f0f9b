// Stands in for the uGUI parts the scripts name: UnityEngine.UI (RawImage, InputField), UnityEngine.EventSystems
// (EventSystem), and the namespaces UnityEngine.Events and UnityEngine.Serialization.
namespace UnityEngine.UI
{
	public class RawImage : MonoBehaviour
	{
		public Texture texture { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class InputField : MonoBehaviour
	{
		public string text { get; set; } = "";
		public bool isFocused { get; private set; }
		public void ActivateInputField() { isFocused = true; }
		public void DeactivateInputField() { isFocused = false; }
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }

	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { currentSelectedGameObject = selected; }
		void OnEnable() { current = this; }
		void OnDisable() { if (current == this) current = null; }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
}

namespace UnityEngine.Serialization
{
	[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : System.Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
		public string oldName { get; private set; }
	}
}
