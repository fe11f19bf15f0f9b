/*
 * Adds UI feedback to the mesh trim editor. On start it finds the message bar and shows one tip,
 * and it shows another tip after Apply. A wait panel with a trimming message appears before a trim
 * plane is created and is hidden on Cancel.
 */
using UnityEngine;

namespace UnitySense
{
    public class TrimEditorView : Syrevex.TrimMeshEditor
    {
        public ApplicationMsgBar msgBar;
        private GameObject modalWaitPanel;

        
        public override void Start()
        {
            GameObject guiMsgBar = GameObject.Find("MessageBar");
            if (guiMsgBar != null) {
                msgBar = guiMsgBar.GetComponent<ApplicationMsgBar>();
                if(msgBar != null)
                {
                    msgBar.SetTip("Tip_7");
                }
            }
            base.Start();
        }
        public override void SetModalWaitPanel(GameObject waitPanel)
        {
            this.modalWaitPanel = waitPanel;
        }
        public override void Apply()
        {
            base.Apply();

            if (msgBar != null)
            {
                msgBar.SetTip("Tip_10");
            }
        }
        public override void Cancel()
        {
            base.Cancel();
            // SetModalWaitPanel must have supplied the panel before Cancel or CreateTrimPlane
            // runs.
            this.modalWaitPanel.SetActive(false);
        }

        public override void CreateTrimPlane()
        {
            modalWaitPanel.SetActive(true);
            modalWaitPanel.SendMessage("SetMessage", "Trimming_Mesh");
            base.CreateTrimPlane();
        }
    }
}
