/*
 * Collects a file name and description and hands them to MeshView to share a model. A blank name
 * is refused, showing an error label and putting focus back on the name box.
 */
using UnityEngine;

namespace UnitySense {
    public class FacebookUploadDialog : MonoBehaviour
    {

        public UIInput fileNameInputBox;
        public UIInput descriptionInputBox;
        public MeshView meshView;
        public GameObject errorLabel_BlankFilename;

        private void OnEnable()
        {
            fileNameInputBox.isSelected = true;
            errorLabel_BlankFilename.SetActive(false);
        }

        public void OnUploadModel()
        {
            Syrevex.OnScreenKeyboard.Hide ();
            // Only an exactly empty string is refused; a name made only of spaces passes through.
            if (fileNameInputBox.value != string.Empty)
            {
                meshView.OnFacebookShareModel(fileNameInputBox.value, descriptionInputBox.value);
            }
            else
            {
                errorLabel_BlankFilename.SetActive(true);
                fileNameInputBox.isSelected = true;
            }
        }

        public void OnUploadModelCancel()
        {
            Syrevex.OnScreenKeyboard.Hide ();
            meshView.OnFacebookCancelShareModel();
        }
    }

}
