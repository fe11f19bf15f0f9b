/*
 * Adds UI feedback around SurfaceMeshEditor's surfacing. Start looks up the ApplicationMsgBar on
 * the MessageBar object, if found, before the base start-up. OnSurface shows the modal wait panel,
 * sets its opacity and wait animation and starts the tips coroutine before the base surfacing;
 * OnEndSurface stops that coroutine and hides the panel. SetModalWaitPanel must be called first,
 * since both use the panel directly.
 */
using System.Collections.Generic;
using Syrevex;

namespace UnitySense
{
    public class SurfaceEditorView : SurfaceMeshEditor
    {
        public ApplicationMsgBar msgBar;
        UnityEngine.GameObject modalWaitPanel;
        System.Collections.IEnumerator tipsCoroutine;
        
        public override void Start()
        {
            // Get the reference to the message bar for displaying
            // user information.
            UnityEngine.GameObject messageBarObj = UnityEngine.GameObject.Find("MessageBar");
            if( messageBarObj != null )
            {
                msgBar = messageBarObj.GetComponent<ApplicationMsgBar>();
                if( msgBar != null )
                {
                    // Do nothing yet.
                }
            }
            base.Start();
        }
        
        public override void SetModalWaitPanel( UnityEngine.GameObject waitPanel ) 
        {
            this.modalWaitPanel = waitPanel;
        }
        
        public override void OnSurface()
        {
            this.modalWaitPanel.SetActive( true );
            
            this.modalWaitPanel.SendMessage( "SetBackgroundOpacity", 220.0f );
            this.modalWaitPanel.SendMessage( "EnableWaitAnimation", true );
            
            // Kept in a field so OnEndSurface can stop this same coroutine instance.
            tipsCoroutine = StartDisplayTips();
            StartCoroutine( tipsCoroutine );
            
            base.OnSurface();
        }
        
        /// <summary>
        /// Passes "Surface_Mesh" to the panel's SetMessage once, then waits 7 s and ends.
        /// </summary>
        private System.Collections.IEnumerator StartDisplayTips()
        {
            this.modalWaitPanel.SendMessage( "SetMessage", "Surface_Mesh" );
            yield return new UnityEngine.WaitForSeconds( 7.0f );
        }
        
        public override void OnEndSurface()
        {
            StopCoroutine( tipsCoroutine );
            this.modalWaitPanel.SetActive( false );
            base.OnEndSurface();
        }
        
    }
}
