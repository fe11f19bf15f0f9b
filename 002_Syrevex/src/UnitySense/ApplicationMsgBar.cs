/*
 * Shows one localized message at a time in a label, coloured by its kind: black for tips, yellow
 * for warnings and red for errors. Each setter stores the key, shows its text through
 * Localization.Get, gives the same key to the UILocalize component and records the kind that
 * GetCurrentMsgType reports.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static Syrevex.ADPFusion2;


namespace UnitySense {
    public class ApplicationMsgBar : MonoBehaviour {
        public enum MsgType {
            NONE,
            TIP,
            WARNING,
            ERROR
        }

        public UILabel msgLabel;
        public UILocalize msgLocalize;

        /// <summary>
        /// Kind of the message last shown; it stays NONE until a setter or the coroutine changes
        /// it.
        /// </summary>
        private MsgType msgType = MsgType.NONE;
        /// <summary>
        /// The last tip key is kept so ShowErrorMessage can go back to it.
        /// </summary>
        private string currentTip = string.Empty;
        private string currentWarning = string.Empty;
        private string currentError = string.Empty;

        private void Awake() {

        }

        private void Start() {

        }

        public MsgType GetCurrentMsgType() {
            return msgType;
        }

        public void SetTip(string tipKey) {
            currentTip = tipKey;
            string localizedString = Localization.Get(currentTip);
            msgLabel.text = localizedString;
            msgLocalize.key = currentTip;
            msgType = MsgType.TIP;
            msgLabel.color = Color.black;
        }

        public void SetWarning(string warningKey) {
            currentWarning = warningKey;
            string localizedString = Localization.Get(currentWarning);
            msgLabel.text = localizedString;
            msgLocalize.key = currentWarning;
            msgType = MsgType.WARNING;
            msgLabel.color = Color.yellow;
        }

        /// <summary>
        /// Resets only the recorded kind; the label keeps its current text and colour.
        /// </summary>
        public void ClearError() {
            msgType = MsgType.NONE;

        }

        public void SetError(string errorKey) {
            string localizedString = string.Empty;
            currentError = errorKey;
            localizedString = Localization.Get(currentError);
            msgLabel.text = localizedString;
            msgLocalize.key = currentError;
            msgType = MsgType.ERROR;
            msgLabel.color = Color.red;
        }

        /// <summary>
        /// Coroutine that shows the stored error key, waits ten seconds, then restores the stored
        /// tip key and marks the kind as TIP without changing the label colour.
        /// </summary>
        private IEnumerator ShowErrorMessage() {
            string localizedString = string.Empty;

            localizedString = Localization.Get(currentError);
            msgLabel.text = localizedString;
            msgLocalize.key = currentError;
            msgType = MsgType.ERROR;

            yield return new WaitForSeconds(10.0f);

            localizedString = Localization.Get(currentTip);

            msgLabel.text = localizedString;
            msgLocalize.key = currentTip;
            msgType = MsgType.TIP;
        }
    }
}
