// Stands in for the uGUI parts the scripts name: UnityEngine.UI (RawImage, InputField), UnityEngine.EventSystems
// (EventSystem), and the namespaces UnityEngine.Events and UnityEngine.Serialization.
namespace UnityEngine.UI
{
	public class RawImage : MonoBehaviour
	{
		public Texture texture { get; set; }
	}

	public class InputField : MonoBehaviour
	{
		public string text { get; set; } = "";
		public bool isFocused { get; private set; }
		/// <summary>
		/// Focus is set at once here, whereas Unity's InputField waits for its next update.
		/// </summary>
		public void ActivateInputField() { isFocused = true; }
	}
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData { }

	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }
		GameObject selection;
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { selection = selected; }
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
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}
