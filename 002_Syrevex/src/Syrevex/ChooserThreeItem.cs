/*
 * Drives a three-way selector built from child objects: Awake finds each choice's normal and
 * selected buttons and labels by child name and wires the normal buttons' clicks to
 * OnSelectChoiceOne, Two or Three. The SetChoice*Text methods store a localization key on each
 * choice, and that key is both what SetInitialChoice matches against and what the change callback
 * receives. Selection works by UnselectAll activating every normal button, then swapping one
 * choice over to its selected button.
 */
using UnityEngine;

namespace Syrevex
{
	public class ChooserThreeItem : MonoBehaviour {
		/// <summary>
		/// The single listener told of user selections; SetCallbackOnChangeChoice overwrites it,
		/// and while it is null clicks only change the visuals.
		/// </summary>
		private ChooserThreeItem.OnChangeChoiceEvent OnChangeChoiceCallBackFunction;

		public delegate void OnChangeChoiceEvent(string choiceText);

		public GameObject choiceOneButton;
		public UIButton choiceOneButtonScript;
		public GameObject choiceOneSelectedButton;
		public UILabel choiceOneLabelScript;
		public UILabel choiceOneSelectedLabelScript;
		public UILocalize choiceOneLocalizeScript;
		public UILocalize choiceOneSelectedLocalizeScript;

		public GameObject choiceTwoButton;
		public UIButton choiceTwoButtonScript;
		public GameObject choiceTwoSelectedButton;
		public UILabel choiceTwoLabelScript;
		public UILabel choiceTwoSelectedLabelScript;
		public UILocalize choiceTwoLocalizeScript;
		public UILocalize choiceTwoSelectedLocalizeScript;

		public GameObject choiceThreeButton;
		public UIButton choiceThreeButtonScript;
		public GameObject choiceThreeSelectedButton;
		public UILabel choiceThreeLabelScript;
		public UILabel choiceThreeSelectedLabelScript;
		public UILocalize choiceThreeLocalizeScript;
		public UILocalize choiceThreeSelectedLocalizeScript;

		public GameObject chooserLabel;
		public UILabel chooserLabelScript;
		public UILocalize chooserLocalizeScript;

		// Use this for initialization
		public void Awake () {
			// Every lookup in Awake is by exact child name under this object, so renaming
			// ChooserLabel, ChoiceOne/Two/Three, ChoiceButton, ChoiceSelectedButton, ChoiceLabel
			// or ChoiceSelectedLabel in the hierarchy breaks the wiring.
			chooserLabel = transform.Find ("ChooserLabel").gameObject;
			if (chooserLabel != null) {
				chooserLabelScript = chooserLabel.transform.GetComponent<UILabel>();
				chooserLocalizeScript = chooserLabel.transform.GetComponent<UILocalize>();
			}

			GameObject firstChoice = transform.Find ("ChoiceOne").gameObject;
			if (firstChoice != null) {
				choiceOneButton = firstChoice.transform.Find ("ChoiceButton").gameObject;
				choiceOneSelectedButton = firstChoice.transform.Find ("ChoiceSelectedButton").gameObject;

				choiceOneButtonScript = choiceOneButton.transform.GetComponent<UIButton> ();

				GameObject choiceLabel = choiceOneButton.transform.Find ("ChoiceLabel").gameObject;
				choiceOneLabelScript = choiceLabel.transform.GetComponent<UILabel> ();
				choiceOneLocalizeScript = choiceLabel.transform.GetComponent<UILocalize> ();

				GameObject choiceSelectedLabel = choiceOneSelectedButton.transform.Find("ChoiceSelectedLabel").gameObject;
				choiceOneSelectedLabelScript = choiceSelectedLabel.transform.GetComponent<UILabel> ();
				choiceOneSelectedLocalizeScript = choiceSelectedLabel.transform.GetComponent<UILocalize> ();

				// Only the normal button is wired here; clicking it runs OnSelectChoiceOne, which
				// switches to the selected button and reports the choice.
				EventDelegate.Set (choiceOneButtonScript.onClick, OnSelectChoiceOne);
			}

			GameObject secondChoice = transform.Find ("ChoiceTwo").gameObject;
			if (secondChoice != null) {
				choiceTwoButton = secondChoice.transform.Find ("ChoiceButton").gameObject;
				choiceTwoSelectedButton = secondChoice.transform.Find ("ChoiceSelectedButton").gameObject;

				choiceTwoButtonScript = choiceTwoButton.transform.GetComponent<UIButton> ();

				GameObject choiceLabel = choiceTwoButton.transform.Find ("ChoiceLabel").gameObject;
				choiceTwoLabelScript = choiceLabel.transform.GetComponent<UILabel> ();
				choiceTwoLocalizeScript = choiceLabel.transform.GetComponent<UILocalize> ();

				GameObject choiceSelectedLabel = choiceTwoSelectedButton.transform.Find("ChoiceSelectedLabel").gameObject;
				choiceTwoSelectedLabelScript = choiceSelectedLabel.transform.GetComponent<UILabel> ();
				choiceTwoSelectedLocalizeScript = choiceSelectedLabel.transform.GetComponent<UILocalize> ();

				EventDelegate.Set (choiceTwoButtonScript.onClick, OnSelectChoiceTwo);
			}

			GameObject thirdChoice = transform.Find ("ChoiceThree").gameObject;
			if (thirdChoice != null) {
				choiceThreeButton = thirdChoice.transform.Find ("ChoiceButton").gameObject;
				choiceThreeSelectedButton = thirdChoice.transform.Find ("ChoiceSelectedButton").gameObject;

				choiceThreeButtonScript = choiceThreeButton.transform.GetComponent<UIButton> ();

				GameObject choiceLabel = choiceThreeButton.transform.Find ("ChoiceLabel").gameObject;
				choiceThreeLabelScript = choiceLabel.transform.GetComponent<UILabel> ();
				choiceThreeLocalizeScript = choiceLabel.transform.GetComponent<UILocalize> ();

				GameObject choiceSelectedLabel = choiceThreeSelectedButton.transform.Find("ChoiceSelectedLabel").gameObject;
				choiceThreeSelectedLabelScript = choiceSelectedLabel.transform.GetComponent<UILabel> ();
				choiceThreeSelectedLocalizeScript = choiceSelectedLabel.transform.GetComponent<UILocalize> ();

				EventDelegate.Set (choiceThreeButtonScript.onClick, OnSelectChoiceThree);
			}
		}

		// Use this for initialization
		public void Start () {
		}
		
		public void SetCallbackOnChangeChoice(OnChangeChoiceEvent callbackFunction) {
			OnChangeChoiceCallBackFunction = callbackFunction;
		}

		/// <summary>
		/// Stores labelText as the localizer key and applies its localized value; if the label text
		/// is still empty afterwards, the raw key is written instead.
		/// </summary>
		public void SetLabelText(string labelText) {
			chooserLocalizeScript.key = labelText;
			chooserLocalizeScript.value = Localization.Get (labelText);

			if (string.IsNullOrEmpty (chooserLabelScript.text))
			{
				chooserLabelScript.text = labelText;
			}
		}

		/// <summary>
		/// Both localizers get the same key, and the normal one's key is what SetInitialChoice and
		/// OnSelectChoiceOne read. Only the normal label is checked for emptiness, then the raw
		/// text goes to both labels. Example: after SetChoiceOneText("Easy"), clicking choice one
		/// passes "Easy" to the callback.
		/// </summary>
		public void SetChoiceOneText(string text) {
			choiceOneLocalizeScript.key = text;
			choiceOneSelectedLocalizeScript.key = text;

			choiceOneLocalizeScript.value = Localization.Get (text);
			choiceOneSelectedLocalizeScript.value = Localization.Get (text);

			if (string.IsNullOrEmpty (choiceOneLabelScript.text))
			{
				choiceOneLabelScript.text = text;
				choiceOneSelectedLabelScript.text = text;
			}
		}

		/// <summary>
		/// Same steps as SetChoiceOneText, for the second choice.
		/// </summary>
		public void SetChoiceTwoText(string text) {
			choiceTwoLocalizeScript.key = text;
			choiceTwoSelectedLocalizeScript.key = text;

			choiceTwoLocalizeScript.value = Localization.Get (text);
			choiceTwoSelectedLocalizeScript.value = Localization.Get (text);

			if (string.IsNullOrEmpty (choiceTwoLabelScript.text))
			{
				choiceTwoLabelScript.text = text;
				choiceTwoSelectedLabelScript.text = text;
			}
		}

		/// <summary>
		/// Same steps as SetChoiceOneText, for the third choice.
		/// </summary>
		public void SetChoiceThreeText(string text) {
			choiceThreeLocalizeScript.key = text;
			choiceThreeSelectedLocalizeScript.key = text;

			choiceThreeLocalizeScript.value = Localization.Get (text);
			choiceThreeSelectedLocalizeScript.value = Localization.Get (text);

			if (string.IsNullOrEmpty (choiceThreeLabelScript.text))
			{
				choiceThreeLabelScript.text = text;
				choiceThreeSelectedLabelScript.text = text;
			}
		}

		/// <summary>
		/// Compares choiceText with the stored keys in the order one, two, three, so it needs the
		/// SetChoice*Text calls first; the first match wins if keys repeat, and no match leaves the
		/// current look unchanged. It does not invoke the change callback. Example: with keys
		/// "Low", "Mid", "High", SetInitialChoice("Mid") shows choice two as selected.
		/// </summary>
		public void SetInitialChoice(string choiceText) {
			if (choiceText == choiceOneLocalizeScript.key) {
				UnselectAll();
				choiceOneButton.SetActive (false);
				choiceOneSelectedButton.SetActive (true);
			} else if (choiceText == choiceTwoLocalizeScript.key) {
				UnselectAll();
				choiceTwoButton.SetActive (false);
				choiceTwoSelectedButton.SetActive (true);
			} else if (choiceText == choiceThreeLocalizeScript.key) {
				UnselectAll();
				choiceThreeButton.SetActive (false);
				choiceThreeSelectedButton.SetActive (true);
			}
		}

		/// <summary>
		/// Every select path calls this first, so at most one choice shows its selected button.
		/// </summary>
		public void UnselectAll() {
			choiceOneButton.SetActive (true);
			choiceOneSelectedButton.SetActive (false);
			choiceTwoButton.SetActive (true);
			choiceTwoSelectedButton.SetActive (false);
			choiceThreeButton.SetActive (true);
			choiceThreeSelectedButton.SetActive (false);
		}

		public void OnSelectChoiceOne() {
			UnselectAll();
			choiceOneButton.SetActive (false);
			choiceOneSelectedButton.SetActive (true);

			// The callback gets the key, not the localized text, so listeners compare against the
			// strings given to SetChoiceOneText.
			if (OnChangeChoiceCallBackFunction != null) {
				OnChangeChoiceCallBackFunction(choiceOneLocalizeScript.key);
			}
		}

		public void OnSelectChoiceTwo() {
			UnselectAll();
			choiceTwoButton.SetActive (false);
			choiceTwoSelectedButton.SetActive (true);

			if (OnChangeChoiceCallBackFunction != null) {
				OnChangeChoiceCallBackFunction(choiceTwoLocalizeScript.key);
			}
		}

		public void OnSelectChoiceThree() {
			UnselectAll();
			choiceThreeButton.SetActive (false);
			choiceThreeSelectedButton.SetActive (true);

			if (OnChangeChoiceCallBackFunction != null) {
				OnChangeChoiceCallBackFunction(choiceThreeLocalizeScript.key);
			}
		}
	}
}
