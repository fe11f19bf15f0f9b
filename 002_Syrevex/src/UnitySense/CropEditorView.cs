/*
 * Adds a tip message and a modal wait panel around the crop operations of CropMeshEditor.
 * StartCrop shows the panel with its message before the base crop begins, and Cancel hides it. A
 * panel must be given through SetModalWaitPanel before either of them runs.
 */
using UnityEngine;
using Syrevex;

namespace UnitySense
{
	public class CropEditorView : CropMeshEditor {
		
		public ApplicationMsgBar msgBar;
		
		public override void Start(){
			GameObject p = GameObject.Find("MessageBar");
    		if(p!=null){
        		msgBar = p.GetComponent<ApplicationMsgBar>();
        		if(msgBar!=null){
        			msgBar.SetTip("Tip_5");
        		}
    		}
			
			base.Start();
		}
		
		private GameObject modalWaitPanel;
		override public void SetModalWaitPanel( GameObject waitPanel)
		{
			modalWaitPanel = waitPanel;
		}
		
		override public void Apply() {
			base.Apply();
			if(msgBar!=null){
        		msgBar.SetTip("Tip_10");
    		}
		}
		
		override public void Cancel() {
			base.Cancel();
			modalWaitPanel.SetActive(false);
		}
		
		override public void StartCrop() {
			modalWaitPanel.SetActive(true);
			modalWaitPanel.SendMessage("SetMessage","Cropping_Mesh");
		// The panel is activated first so that it is already showing while the base crop runs.
		base.StartCrop();
		}
	}
}
