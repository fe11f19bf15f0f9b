/*
 * Extends SolidifyMeshEditor with a modal wait panel and rotating tips around a solidify run.
 * OnSolidify shows the panel given by SetModalWaitPanel and starts a tips coroutine before the
 * base work begins. OnEndSolidify stops that coroutine and hides the panel. Start first sets a tip
 * on a MessageBar object found by name, if one exists.
 */
using Syrevex;
using System.Collections;
using UnityEngine;

namespace UnitySense {
    public class SolidifyEditorView : SolidifyMeshEditor
    {
        public ApplicationMsgBar msgBar;

        private GameObject modalWaitPanel;

        private IEnumerator tipsCoroutine; 

        public override void Start()
        {

            GameObject messageBarObj = GameObject.Find("MessageBar");
            if (messageBarObj != null)
            {
                msgBar = messageBarObj.GetComponent<ApplicationMsgBar>();
                if (msgBar != null)
                    msgBar.SetTip("Tip_10");
            }

            base.Start();
        }


        public override void SetModalWaitPanel(GameObject waitPanel)
        {
            modalWaitPanel = waitPanel;
        }

        public override void OnSolidify()
        {
            modalWaitPanel.SetActive(true);
            modalWaitPanel.SendMessage("SetBackgroundOpacity", 220.0f);
            modalWaitPanel.SendMessage("EnableWaitAnimation", true);
            // The enumerator is kept so OnEndSolidify can stop this exact coroutine, which means
            // OnEndSolidify relies on OnSolidify having set it.
            tipsCoroutine = StartDisplayTips();
            StartCoroutine(tipsCoroutine);


            base.OnSolidify();
        }

        IEnumerator StartDisplayTips()
        {
            modalWaitPanel.SendMessage("SetMessage", "Solidify_Step1");
            // Messages change every 7 seconds. The fourth appears at 21 seconds and stays until
            // the panel is hidden.
            yield return new WaitForSeconds(7.0f);
            modalWaitPanel.SendMessage("SetMessage", "Solidify_Step2");
            yield return new WaitForSeconds(7.0f);
            modalWaitPanel.SendMessage("SetMessage", "Solidify_Step3");
            yield return new WaitForSeconds(7.0f);
            modalWaitPanel.SendMessage("SetMessage", "Solidify_Step4");
            yield return new WaitForSeconds(7.0f);
        }


        public override void OnEndSolidify()
        {
            StopCoroutine(tipsCoroutine);


            modalWaitPanel.SetActive(false);

            base.OnEndSolidify();
        }
    }
}
