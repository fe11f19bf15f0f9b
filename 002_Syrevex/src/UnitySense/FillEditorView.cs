/*
 * Wraps FillMeshEditor with tip messages and a modal wait panel. StartFill runs the base fill
 * first and shows the panel only if the editor is still active afterwards. Cleanup hides the panel
 * again, and OnEndFill switches to the follow-up tip. SetModalWaitPanel must supply the panel
 * before these methods run.
 */
using UnityEngine;
using Syrevex;

namespace UnitySense
{
	public class FillEditorView : FillMeshEditor {
		
		public ApplicationMsgBar msgBar;
		
		public override void Start(){
			GameObject p = GameObject.Find("MessageBar");
    		if(p!=null){
        		msgBar = p.GetComponent<ApplicationMsgBar>();
        		if(msgBar!=null){
        			msgBar.SetTip("Tip_12");
        		}
    		}
			
			base.Start();
		}
		
		private GameObject modalWaitPanel;
		override public void SetModalWaitPanel( GameObject waitPanel)
		{
			modalWaitPanel = waitPanel;
		}
		
		override protected void Cleanup() {
			base.Cleanup();
			modalWaitPanel.SetActive(false);
		}
		
		override public void OnEndFill() {
			base.OnEndFill();
			if(msgBar!=null){
        		msgBar.SetTip("Tip_10");
    		}
		}
		
		override public void StartFill() {
			base.StartFill();

			//only show if it is active
			if (IsActive)
			{
				modalWaitPanel.SetActive(true);
				modalWaitPanel.SendMessage("SetMessage","Fill_Mesh");
			}
		}
	}
}
