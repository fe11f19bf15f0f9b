/*
 * Wraps EraseMeshEditor with tip messages and a modal wait panel. StartErase runs the base erase
 * first and shows the panel only if the editor is still active afterwards. Cleanup hides the panel
 * again, and OnEndErase switches to the follow-up tip. The panel must be set through
 * SetModalWaitPanel before these methods use it.
 */
using UnityEngine;
using Syrevex;

namespace UnitySense
{
	public class EraseEditorView : EraseMeshEditor {
		
		public ApplicationMsgBar msgBar;
		
		public override void Start(){
			GameObject p = GameObject.Find("MessageBar");
    		if(p!=null){
        		msgBar = p.GetComponent<ApplicationMsgBar>();
        		if(msgBar!=null){
        			msgBar.SetTip("Tip_11");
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
		
		override public void OnEndErase() {
			base.OnEndErase();
			if(msgBar!=null){
        		msgBar.SetTip("Tip_10");
    		}
		}
		
		override public void StartErase() {
			base.StartErase();
			
			//only show if it is active
			if (IsActive)
			{
				modalWaitPanel.SetActive(true);
				modalWaitPanel.SendMessage("SetMessage","Erasing_Mesh");
			}
		}
	}
}
