/*
 * Runs the scanning screen: it connects to the scanner, turns keyboard presses and button handlers
 * into scan application calls, and tracks a ScanStates value that decides which controls apply.
 * Every frame, Update first runs a help message state machine and slides its frame up or down.
 * After that it syncs the target ring and reacts once to each scanner connect or disconnect.
 * SetApplication and SetApplicationView must be called before Start's coroutine and any handler
 * run, because those call scanApplication and applicationView directly. Finishing a scan hands a
 * MeshCompleted callback to the scan application, which passes the result on to the delegate from
 * SetMeshReadyCallBack.
 */
using UnityEngine;
using System.Collections;
using UnitySense;

namespace UnitySense
{
    public class ScannerView : MonoBehaviour
    {
        //EventDelegate
        public delegate void OnMeshReadyEvent(bool meshExist);
       
        /// <summary>
        /// Two-object button look: NORMAL shows the plain game object and hides its selected twin,
        /// SELECTED does the reverse. The Set...ButtonState methods handle only these two values,
        /// so DISABLED leaves both objects as they are.
        /// </summary>
        private enum MultiButtonStates
        {
            NORMAL = 0,
            SELECTED,
            DISABLED
        }

        /// <summary>
        /// Target for the help message frame slide in Update: MINIMIZE moves the frame top toward
        /// scanHelpMessageMinTop, MAXIMIZE toward scanHelpMessageMaxTop, and DISABLED snaps it
        /// straight to the minimized position.
        /// </summary>
        private enum MessageBoxStates
        {
            DISABLED = 0,
            MINIMIZE,
            MAXIMIZE
        }

        /// <summary>
        /// Which help message is shown while scanning. MONITOR shows none and checks tracking each
        /// frame; each of the other three shows one message and decides for itself when to drop
        /// back to MONITOR.
        /// </summary>
        private enum MessageStates
        {
            DISABLED = 0,
            MONITOR,
            LOST_TRACKING,
            MOVING_TO_FAST,
            HOLD_STILL
        }
        
        /// <summary>
        /// Screen-level scan state, changed through SetScannerState. The Space and Return keys in
        /// Update act only on PREVIEW, SCANNING and PAUSED, so in COUNT_DOWN, MODEL_BUILDING and
        /// OFFLINE those keys do nothing.
        /// </summary>
        private enum ScanStates
        {
            PREVIEW = 0,
            SCANNING,
            PAUSED,
            COUNT_DOWN,
            MODEL_BUILDING,
            OFFLINE
        }

        /*Reference to the scanner control UI layer*/
        public GameObject scanUILayer;
        /*Reference to the scan setting control UI layer*/
        public GameObject scanSettingsLayer;
        /*Reference to the scan setting bar UI */
        public GameObject scanSettingsBarLayer;
        /*Reference to the scan help message box*/
        public UISprite scanMessageFrame;
        /*Reference to the scan help moving too fast message game object*/
        public GameObject ScanHelpMovingTooFastMsg;
        /*Reference to the scan help lost tracking message game object*/
        public GameObject ScanHelpLostTrackingMsg;
        /*Reference to the scan help hold still message game object*/
        public GameObject ScanHelpHoldStillMsg;
        /*Current help message state*/
        private MessageStates currentMessageState;
        /*Cureent help message box state*/
        private MessageBoxStates currentMessageBoxState;

        //The modal window when model is building.
        public GameObject modalWaitPanel;

        /*Store reference of the scan application */
        private ScanApplication scanApplication;
        /*Store reference of the application view*/
        private ApplicationView applicationView;

        /*Reference to the start scan button game object*/
        public GameObject startScanButton;
        /*Reference to the pause scan button game object*/
        public GameObject pauseScanButton;
        /*Reference to the resume scan button game object*/
        public GameObject resumeScanButton;
        /*Reference to the restart scan button game object*/
        public GameObject restartScanButton;
        /*Reference to the complete scan button game object*/
        public GameObject completeScanButton;

        /*Reference to the scan settings button game object*/
        public GameObject scanSettingsButton;
        /*Reference to the selected scan settings button game object*/
        public GameObject scanSettingsSelectedButton;

        /*Reference to the scan settings, object button game object*/
        public GameObject objectButton;
        /*Reference to the scan settings, object selected button game object*/
        public GameObject objectSelectedButton;
        /*Reference to the scan settings, full head, object button game object*/
        public GameObject fullHeadObjectButton;
        /*Reference to the scan settings, full head, object selected button game object*/
        public GameObject fullHeadObjectSelectedButton;
        /*Reference to the scan settings, full body, object button game object*/
        public GameObject fullBodyObjectButton;
        /*Reference to the scan settings, full body, object selected button game object*/
        public GameObject fullBodyObjectSelectedButton;

        /*Reference to the target ring image*/
        public GameObject targetRingImage;
        /*Reference to the lost tracking scan label*/
        public GameObject lostTrackingLabel;
        private bool showLostTracking;
        /*Reference to the no camera label*/
        public GameObject noCameraLabel;
        private bool showNoCamera;
        /*Reference to the old driver label*/
        public GameObject oldDriverLabel;
        private bool showOldDriver;
        /*Reference to the count down one label*/
        public GameObject countOne;
        /*Reference to the cound down two label*/
        public GameObject countTwo;
        /*Reference to the count down three label*/
        public GameObject countThree;

        /*Saved data ready callback*/
        private OnMeshReadyEvent MeshReadyCallBackFunction;

        /// <summary>
        /// Can be assigned in the inspector; Start replaces it only when a game object named
        /// MessageBar is found, and every use checks it for null first.
        /// </summary>
        public ApplicationMsgBar msgBar;
        private string productType;

        // Prompt the user on resstart scanning process
        // to confirm the collected model will be lost.
        public GameObject loseScanDataDialog;

        // for state transition status check
        private ScanStates scannerState = ScanStates.OFFLINE;
        /// <summary>
        /// Last distinct state before the current one; SetScannerState writes it only on a real
        /// change, so repeated calls with the same state keep it.
        /// </summary>
        private ScanStates previousSannerState = ScanStates.OFFLINE;

        // for scanner display status check
        private bool isDS4Scanner = true;
        /// <summary>
        /// 1 when the scan application reports a scanner, 0 when not; Update compares it with
        /// lastScannerConnectState so it reacts only to a change.
        /// </summary>
        private int scannerConnectState;
        /// <summary>
        /// -1 matches neither 0 nor 1, so the first full Update after OnEnable always runs the
        /// connected or disconnected branch once.
        /// </summary>
        private int lastScannerConnectState = -1;

        /// <summary>
        /// Handle to the progress-message coroutine started in CompleteScanSelected, kept so
        /// MeshCompleted can stop that exact instance.
        /// </summary>
        private IEnumerator progressCoroutine;

        /// <summary>
        /// Frame top in the maximized position. With the 164 height the frame spans top 24 to
        /// bottom -140 when maximized, and top 164 to bottom 0 when minimized.
        /// </summary>
        private const float scanHelpMessageMaxTop = 24.0f;
        private const float scanHelpMessageMinTop = 164.0f;
        private const float scanHelpMessageHeight = 164.0f; //panel height
        /// <summary>
        /// How long the lost-tracking message stays after tracking returns, compared against
        /// stopWatch.GetTime().
        /// </summary>
        private const float scanHelpMessageShowDuration = 1.0f;
        /// <summary>
        /// Slide speed per second, scaled by Time.deltaTime. The 140-unit travel between the two
        /// tops takes about 140 / 450 ≈ 0.31 s, e.g. about 7.5 units per frame at 60 frames per
        /// second.
        /// </summary>
        private const float scanHelpMessageMoveSpeed = 450.0f;
        /// <summary>
        /// How long the moving-too-fast message stays after the last frame that reported scanning
        /// too fast, compared against stopWatch.GetTime().
        /// </summary>
        private const double scanHelpMessageMoveTooFastDuration = 1.6;
        /// <summary>
        /// Starts at the maximized top, but currentMessageState defaults to DISABLED, so the first
        /// Update snaps it to the minimized top.
        /// </summary>
        private float scanHelpMessageFrameTop = scanHelpMessageMaxTop;

        /// <summary>
        /// Mirror of the last applied target ring visibility, so Update calls SetActive only when
        /// IsTargetRingEnabled changes.
        /// </summary>
        private bool targetRingIsOn = true;

        //for stop watch
        private Syrevex.StopWatch stopWatch;

        public void Awake()
        {
            // The stop watch is added here, before any Update, because the help message states
            // reset, start and read it every frame while scanning.
            stopWatch = this.gameObject.AddComponent<Syrevex.StopWatch>();

        }
        // Use this for initialization
        public void Start()
        {
            //find a MessageBar and get ApplicationMsgBar
            GameObject scanMsgBarOwner = GameObject.Find("MessageBar");
            
            // When no MessageBar object exists, msgBar keeps whatever it already holds.
            if (scanMsgBarOwner != null)
            {
                msgBar = scanMsgBarOwner.GetComponent<ApplicationMsgBar>();
            }
			
            // Applies the initial visibility (true) before Update starts syncing it with the scan
            // application.
            targetRingImage.SetActive(targetRingIsOn);

            // An error already on the bar takes priority: the tip is set only when the bar is not
            // showing an error. The same check guards the other tip calls below.
            if (msgBar != null &&
                msgBar.GetCurrentMsgType() != ApplicationMsgBar.MsgType.ERROR)
            {
                msgBar.SetTip("Tip_1");
            }

            // Started by name, so connection setup runs over several frames and Start returns at
            // once. scanApplication must already be set, since the coroutine calls it before its
            // first yield.
            StartCoroutine("InitScanConfig");
        }
        //set scanner state
        void SetScannerState(ScanStates newState)
        {
            // Only a real change is recorded, so previousSannerState always holds a state
            // different from the current one once any change has happened.
            if (newState != scannerState)
            {
                previousSannerState = scannerState;
                scannerState = newState;
            }
        }
        private IEnumerator InitScanConfig()
        {
            // Polls every 0.2 s until installation is complete; no scanner call is made before
            // that.
            while (!scanApplication.IsInstallComplete())
            {
                yield return new WaitForSeconds(0.2f);
            }
            
            // Retries ConnectScanner every 2 s until a scanner is found, with no limit on
            // attempts.
            while (!scanApplication.ScannerFound())
            {
                Debug.Log("InitScanConfig Try to connect to Scanner");

                scanApplication.ConnectScanner();
                yield return new WaitForSeconds(2.0f);
            }

            // Once connected, shows the scanner feed, enters PREVIEW and opens the settings bar.
            scanApplication.ScanShow();
            SetScannerState(ScannerView.ScanStates.PREVIEW);
            scanSettingsBarLayer.SetActive(true);
        }
        public void OnEnable()
        {
            // Resets connection tracking whenever the component is enabled. Setting
            // lastScannerConnectState to -1 forces Update to re-run the connect or disconnect
            // handling on its next pass with a live scan application.
            showNoCamera = false;
            showOldDriver = false;
            scannerConnectState = 1;
            lastScannerConnectState = -1;
        }

        // Update is called once per frame
        public void Update()
        {
            //Get keyboard input
            if (Input.GetKeyUp(KeyCode.Space))
            {
                // Space does one of three things, chosen by state: in PREVIEW it starts, with any
                // countdown; in SCANNING it pauses; in PAUSED it resumes. A press during countdown
                // or model building is ignored.
                if (scannerState == ScanStates.PREVIEW)
                {
                    StartScanSelected();
                }
                else if (scannerState == ScanStates.SCANNING)
                {
                    PauseScanSelected();
                }
                else if (scannerState == ScanStates.PAUSED)
                {
                    ResumeScanSelected();
                }
            }

            // Return finishes the scan and starts model building, but only while scanning or
            // paused. Building sets MODEL_BUILDING, so a second press cannot start another build.
            if (Input.GetKeyUp(KeyCode.Return)) //back scene
            {
                if ((scannerState == ScanStates.SCANNING) || (scannerState == ScanStates.PAUSED))
                {
                    CompleteScanSelected();
                }
            }

            //check state and leave the message in the whole process
            if ((scannerState != ScanStates.SCANNING) && (scannerState != ScanStates.PAUSED))
            {
                // Outside scanning or pausing, the help message state is forced to DISABLED each
                // frame; while PAUSED, the monitor keeps running.
                currentMessageState = MessageStates.DISABLED;
            }

            // Help message state machine. Entering a message state resets and starts the stop
            // watch, which then measures time since the condition was last seen.
            switch (currentMessageState)
            {
                case MessageStates.DISABLED:
                    ScanHelpLostTrackingMsg.SetActive(false);
                    ScanHelpMovingTooFastMsg.SetActive(false);
                    ScanHelpHoldStillMsg.SetActive(false);
                    currentMessageBoxState = MessageBoxStates.DISABLED;
                    break;

                // Checks run in a fixed priority: lost tracking first, then hold still, then too
                // fast, so only the first matching condition shows a message.
                case MessageStates.MONITOR:
                    currentMessageBoxState = MessageBoxStates.MINIMIZE;
                    // Should we change the state to any?
                    if (!scanApplication.ScanIsTracking())
                    {
                        stopWatch.ResetTime();
                        stopWatch.StartTime();
                        currentMessageState = MessageStates.LOST_TRACKING;
                    }
                    else if (scanApplication.ScanUserShouldHoldStill())
                    {
                        stopWatch.ResetTime();
                        stopWatch.StartTime();
                        currentMessageState = MessageStates.HOLD_STILL;
                    }
                    else if (scanApplication.ScanIsScanningTooFast())
                    {
                        stopWatch.ResetTime();
                        stopWatch.StartTime();
                        currentMessageState = MessageStates.MOVING_TO_FAST;
                    }
                    break;

                // The stop watch restarts on every frame that tracking is still lost. Once
                // tracking is back, the message stays until the reading passes
                // scanHelpMessageShowDuration (1.0), then MONITOR resumes.
                case MessageStates.LOST_TRACKING:
                    currentMessageBoxState = MessageBoxStates.MAXIMIZE;
                    ScanHelpLostTrackingMsg.SetActive(true);
                    ScanHelpMovingTooFastMsg.SetActive(false);
                    ScanHelpHoldStillMsg.SetActive(false);
                    //should we hide the message?
                    if (!scanApplication.ScanIsTracking())
                    {
                        stopWatch.ResetTime();
                        stopWatch.StartTime();
                    }
                    else if (stopWatch.GetTime() > scanHelpMessageShowDuration)
                    {
                        currentMessageState = MessageStates.MONITOR;
                    }
                    break;

                // Has no timer. It switches to LOST_TRACKING, restarting the stop watch, if
                // tracking drops, and goes back to MONITOR on the first frame the hold-still
                // request clears.
                case MessageStates.HOLD_STILL:
                    currentMessageBoxState = MessageBoxStates.MAXIMIZE;
                    ScanHelpHoldStillMsg.SetActive(true);
                    ScanHelpMovingTooFastMsg.SetActive(false);
                    ScanHelpLostTrackingMsg.SetActive(false);
                    //should we hide the message?
                    if (!scanApplication.ScanIsTracking())
                    {
                        currentMessageState = MessageStates.LOST_TRACKING;
                        stopWatch.ResetTime();
                        stopWatch.StartTime();
                    }
                    else if (!scanApplication.ScanUserShouldHoldStill())
                    {
                        currentMessageState = MessageStates.MONITOR;
                    }
                    break;

                // Each frame that is still too fast restarts the stop watch, so the message stays
                // until 1.6 has passed on it with no too-fast report. Lost tracking still takes
                // over at once.
                case MessageStates.MOVING_TO_FAST:
                    currentMessageBoxState = MessageBoxStates.MAXIMIZE;
                    ScanHelpMovingTooFastMsg.SetActive(true);
                    ScanHelpLostTrackingMsg.SetActive(false);
                    ScanHelpHoldStillMsg.SetActive(false);
                    //should we hide the message?
                    if (!scanApplication.ScanIsTracking())
                    {
                        currentMessageState = MessageStates.LOST_TRACKING;
                        stopWatch.ResetTime();
                        stopWatch.StartTime();
                    }
                    else if (scanApplication.ScanIsScanningTooFast())
                    {
                        stopWatch.ResetTime();
                        stopWatch.StartTime();
                    }
                    else if (stopWatch.GetTime() > scanHelpMessageMoveTooFastDuration)
                    {
                        currentMessageState = MessageStates.MONITOR;
                    }
                    break;
            }

            //Update the help message UI
            switch (currentMessageBoxState)
            {
                // DISABLED snaps straight to the minimized top (164), with bottom 164 - 164 = 0
                // and no slide.
                case MessageBoxStates.DISABLED:
                    scanHelpMessageFrameTop = scanHelpMessageMinTop; //no need to move
                    // The int casts truncate, so the anchors move in whole units while
                    // scanHelpMessageFrameTop keeps the fractional position between frames.
                    scanMessageFrame.topAnchor.absolute = (int)scanHelpMessageFrameTop;
                    scanMessageFrame.bottomAnchor.absolute = (int)scanHelpMessageFrameTop - (int)scanHelpMessageHeight;
                    break;

                case MessageBoxStates.MINIMIZE:
                    //move the box to minimized the view
                    if (scanHelpMessageFrameTop < scanHelpMessageMinTop)
                    {
                        // Slides down toward the minimized top. The clamp below stops overshoot:
                        // from 160, a 9-unit step would reach 169, which is set back to 164.
                        scanHelpMessageFrameTop += scanHelpMessageMoveSpeed * Time.deltaTime;
                    }

                    if (scanHelpMessageFrameTop > scanHelpMessageMinTop)
                    {
                        scanHelpMessageFrameTop = scanHelpMessageMinTop;
                    }

                    scanMessageFrame.topAnchor.absolute = (int)scanHelpMessageFrameTop;
                    scanMessageFrame.bottomAnchor.absolute = (int)scanHelpMessageFrameTop - (int)scanHelpMessageHeight;

                    // The exact comparison holds because the clamp assigns the constant. The
                    // messages are hidden only once the frame has fully reached the minimized
                    // position, so the text stays visible while it slides away.
                    if (scanHelpMessageFrameTop == scanHelpMessageMinTop)
                    {
                        ScanHelpLostTrackingMsg.SetActive(false);
                        ScanHelpMovingTooFastMsg.SetActive(false);
                        ScanHelpHoldStillMsg.SetActive(false);
                    }
                    break;

                case MessageBoxStates.MAXIMIZE:
                    //move the box to maximized the view
                    if (scanHelpMessageFrameTop > scanHelpMessageMaxTop)
                    {
                        // Slides up toward the maximized top at the same speed, clamped to 24 so a
                        // long frame time cannot push it past.
                        scanHelpMessageFrameTop -= scanHelpMessageMoveSpeed * Time.deltaTime;
                    }

                    if (scanHelpMessageFrameTop < scanHelpMessageMaxTop)
                    {
                        scanHelpMessageFrameTop = scanHelpMessageMaxTop;
                    }

                    scanMessageFrame.topAnchor.absolute = (int)scanHelpMessageFrameTop;
                    scanMessageFrame.bottomAnchor.absolute = (int)scanHelpMessageFrameTop - (int)scanHelpMessageHeight;
                    break;
            }

            // Everything below needs a scan application that is set, installed and not
            // hibernating.
            if (scanApplication == null || !scanApplication.IsInstallComplete() || scanApplication.ScanIsHibernating())
            {
                return;
            }

            // The ring is toggled only when the application's setting differs from the mirrored
            // value.
            if (!targetRingIsOn && scanApplication.IsTargetRingEnabled())
            {
                targetRingIsOn = true;
                targetRingImage.SetActive(targetRingIsOn);
            }
            else if (targetRingIsOn && !scanApplication.IsTargetRingEnabled())
            {
                targetRingIsOn = false;
                targetRingImage.SetActive(targetRingIsOn);
            }

            // During shutdown the connection state is left alone, so no disconnect error or button
            // changes appear while closing.
            if (scanApplication.IsScanAppShuttingDown())
            {
                return;
            }

            if (scanApplication.HasScanner())
            {
                scannerConnectState = 1;
            }
            else
            {
                scannerConnectState = 0;
            }

            // Connect or disconnect handling runs once per change, not every frame.
            if (scannerConnectState != lastScannerConnectState)
            {
                if (scannerConnectState == 1)
                {
                    // ShowScanner reads scannerConnectState, which was just set to 1, so it
                    // enables the buttons, reopens the settings bar and returns to PREVIEW.
                    ShowScanner();
                    if (msgBar != null)
                    {
                        msgBar.SetTip("Tip_4");
                    }
                }
                else if (scannerConnectState == 0)
                {
                    // On disconnect, the start layout is restored first and SetError is called
                    // after it, so the error is the last message sent to the bar. The settings bar
                    // is then closed, both buttons are dimmed, and the state goes OFFLINE so the
                    // keys do nothing.
                    ShowScanInterface(true);
                    if (msgBar != null)
                    {
                        msgBar.SetError("Error_1");
                    }

                    //Close Settings
                    OnScanSettingsHide();
                    DisableStartScanButton();
                    DisableScanSettingsButton();
                    SetScannerState(ScanStates.OFFLINE);
                }
                // Recorded after handling, so the same state does not trigger again next frame.
                lastScannerConnectState = scannerConnectState;
            }
        }

        /// <summary>
        /// Set for an application
        /// </summary>
        /// <param name="app"></param>
        public void SetApplication(ScanApplication app)
        {
            // Must be called before Start's coroutine runs and before any settings or scan
            // handler, all of which call scanApplication directly.
            scanApplication = app;
        }

        public void SetApplicationView(ApplicationView appView)
        {
            // ShowScanSettings and HideScanSettings use it to enable and disable toolbar buttons.
            applicationView = appView;
        }

        public void SetMeshReadyCallBack(OnMeshReadyEvent callbackFunction)
        {
            // The delegate that MeshCompleted forwards the mesh result to; it must be set before a
            // build starts, since MeshCompleted invokes it directly.
            MeshReadyCallBackFunction = callbackFunction;
        }


        /// <summary>
        /// Show the scanner
        /// </summary>
        public void ShowScanner()
        {
            // Does nothing unless the last connection check reported a scanner.
            if (scannerConnectState == 1)
            {
                EnableStartScanButton();
                EnableScanSettingsButton();
                OnScanSettingsShow();
                scanApplication.ScanShow();
                SetScannerState(ScanStates.PREVIEW);
            }
        }


        /// <summary>
        /// Hide the scanner
        /// </summary>
        public void HideScanner()
        {
            scanApplication.ScanHide();
        }


        /// <summary>
        /// Show the scan interface
        /// </summary>
        public void ShowScanInterface(bool cleanMesh)
        {
            // Restores the layout used before a scan: scan layer and settings visible, with only
            // the start button shown.
            scanUILayer.SetActive(true);
            ShowScanSettings();
            
            startScanButton.SetActive(true);
            pauseScanButton.SetActive(false);
            resumeScanButton.SetActive(false);
            restartScanButton.SetActive(false);
            completeScanButton.SetActive(false);

            if (msgBar != null &&
                msgBar.GetCurrentMsgType() !=  ApplicationMsgBar.MsgType.ERROR)
            {
                msgBar.SetTip("Tip_1");
            }
        }


        /// <summary>
        /// Hide the scan interface
        /// </summary>
        public void HideScanInterface(bool cleanMesh)
        {
            scanUILayer.SetActive(false);
        }


        /// <summary>
        /// Show the scan settings
        /// </summary>
        public void ShowScanSettings()
        {
            scanSettingsLayer.SetActive(true);

            // The current target comes from the scan application. Each On...Selected handler
            // highlights its button and writes the same target back, and any unrecognized value
            // falls back to the object target.
            Syrevex.ADPFusion2.Target target = scanApplication.GetTarget();

            switch (target)
            {
                case Syrevex.ADPFusion2.Target.TargetObject:
                    OnObjectSelected();
                    break;
                case Syrevex.ADPFusion2.Target.TargetHead:
                    OnFullHeadObjectSelected();
                    break;
                case Syrevex.ADPFusion2.Target.TargetBody:
                    OnFullBodyObjectSelected();
                    break;
                default:
                    OnObjectSelected();
                    break;
            }
            // Showing settings re-enables the toolbar; HideScanSettings disables it again.
            applicationView.EnableToolbarButtons();
        }


        /// <summary>
        /// Hide the scan settings
        /// </summary>
        public void HideScanSettings()
        {
            scanSettingsLayer.SetActive(false);
            // StartScanSelected calls this, so the toolbar stays disabled while a scan runs.
            applicationView.DisableToolbarButtons();
        }


        //save data is done
        public void MeshCompleted(bool meshExist)
        {
            // Called by the scan application when processing finishes. It stops the progress
            // messages before the wait panel closes.
            StopCoroutine(progressCoroutine);
            modalWaitPanel.SetActive(false);
            // Forwards meshExist to the callback from SetMeshReadyCallBack, then goes OFFLINE so
            // Space and Return do nothing after the build.
            MeshReadyCallBackFunction(meshExist);
            //change back the state when saving the data condition
            SetScannerState(ScanStates.OFFLINE);
        }

        //Scan start process
        void StartScanProcessNoCountDown()
        {
            //Call Scan Manager Start Scan
            if (scanApplication.ScanStart())
            {
                // The buttons and state change only when ScanStart returns true; on false the
                // screen stays as it was.
                SetScannerState(ScanStates.SCANNING);
                //reset the help message state to monitor after the scan process started
                currentMessageState = MessageStates.MONITOR;
                startScanButton.SetActive(false);
                pauseScanButton.SetActive(true);
                resumeScanButton.SetActive(false);
                restartScanButton.SetActive(true);
                completeScanButton.SetActive(true);
            }
        }

        //disable start scan button
        void DisableStartScanButton()
        {
            UIButton button = startScanButton.GetComponent<UIButton>();
            button.enabled = false;

            UISprite sprite = startScanButton.GetComponent<UISprite>();
            // Dims the sprite to alpha 64/255 ≈ 0.25, while the disabled UIButton stops responding
            // to clicks.
            sprite.color = new Color(1.0f, 1.0f, 1.0f, 64.0f / 255.0f);
        }

        //enable start scan button
        void EnableStartScanButton()
        {
            UIButton button = startScanButton.GetComponent<UIButton>();
            button.enabled = true;

            UISprite sprite = startScanButton.GetComponent<UISprite>();
            // Full opacity restores the look that DisableStartScanButton dimmed.
            sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }

        //disable scan setting button
        void DisableScanSettingsButton()
        {
            UIButton button = scanSettingsButton.GetComponent<UIButton>();
            // Same disable and dim as the start button, applied to the scan settings button.
            button.enabled = false;

            UISprite sprite = scanSettingsButton.GetComponent<UISprite>();
            sprite.color = new Color(1.0f, 1.0f, 1.0f, 64.0f / 255.0f);
        }

        //enable scan setting button
        void EnableScanSettingsButton()
        {
            UIButton button = scanSettingsButton.GetComponent<UIButton>();
            button.enabled = true;

            UISprite sprite = scanSettingsButton.GetComponent<UISprite>();
            sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }

        /// <summary>
        /// Coroutine for scan count down
        /// </summary>
        /// <returns></returns>
        private IEnumerator StartScanCountDown()
        {
            // The countdown runs only when it is enabled and its duration is positive. A zero or
            // negative duration starts the scan at once through StartScanProcessNoCountDown.
            if (scanApplication.IsCountdownTimerEnabled() && scanApplication.GetCountDownTimeDuration() > 0)
            {
                //State: counting down
                SetScannerState(ScanStates.COUNT_DOWN);

                // Only the countOne label is used, with its text rewritten each second.
                UILabel countOneLabel = countOne.GetComponent<UILabel>();
                int countDownDuration = scanApplication.GetCountDownTimeDuration();

                countOne.SetActive(true);
                startScanButton.SetActive(false);
                resumeScanButton.SetActive(false);

                // With a duration of 3 the label shows 3, 2, 1 for one second each, so the scan
                // starts after about 3 s.
                for (int i = countDownDuration; i > 0; i--)
                {
                    countOneLabel.text = i.ToString();
                    yield return new WaitForSeconds(1);
                }

                countOne.SetActive(false);
                // Here the pause, restart and complete buttons are shown before ScanStart is
                // called, and the state becomes SCANNING after it.
                pauseScanButton.SetActive(true);
                restartScanButton.SetActive(true);
                completeScanButton.SetActive(true);

                scanApplication.ScanStart();
                SetScannerState(ScanStates.SCANNING);
                //reset the help message state to monitor after the scan process started
                currentMessageState = MessageStates.MONITOR;
            }
            else
            {
                StartScanProcessNoCountDown();
            }

            // Runs after either branch: any error on the bar is cleared and the scanning tip is
            // set.
            if (msgBar != null)
            {
                msgBar.ClearError();
                msgBar.SetTip("Tip_4");
            }

            yield return null;
        }

        private void SetScanSettingsButtonState(MultiButtonStates buttonState)
        {
            switch (buttonState)
            {
                case MultiButtonStates.NORMAL:
                    // Swaps which of the two settings button objects is visible.
                    scanSettingsButton.SetActive(true);
                    scanSettingsSelectedButton.SetActive(false);
                    break;
                case MultiButtonStates.SELECTED:
                    scanSettingsButton.SetActive(false);
                    scanSettingsSelectedButton.SetActive(true);
                    break;
            }
        }

        private void SetObjectButtonState(MultiButtonStates buttonState)
        {
            productType = scanApplication.GetProductName();
            
            switch (buttonState)
            {
                case MultiButtonStates.NORMAL:
                       objectButton.SetActive(true);
                       objectSelectedButton.SetActive(false);
                       break;
                
                case MultiButtonStates.SELECTED:
                       objectButton.SetActive(false);
                       objectSelectedButton.SetActive(true);
                       break;
            }
               
        }

        private void SetFullHeadObjectButtonState(MultiButtonStates buttonState)
        {
            switch (buttonState)
            {
                case MultiButtonStates.NORMAL:
                    fullHeadObjectButton.SetActive(true);
                    fullHeadObjectSelectedButton.SetActive(false);
                    break;
                case MultiButtonStates.SELECTED:
                    fullHeadObjectButton.SetActive(false);
                    fullHeadObjectSelectedButton.SetActive(true);
                    break;
            }

        }

        private void SetFullBodyObjectButtonState(MultiButtonStates buttonState)
        {
            switch (buttonState)
            {
                case MultiButtonStates.NORMAL:
                    fullBodyObjectButton.SetActive(true);
                    fullBodyObjectSelectedButton.SetActive(false);
                    break;
                case MultiButtonStates.SELECTED:
                    fullBodyObjectButton.SetActive(false);
                    fullBodyObjectSelectedButton.SetActive(true);
                    break;
            }

        }

        public void StartScanSelected()
        {
            // StartCoroutine runs the coroutine up to its first yield at once, so with a countdown
            // the state is already COUNT_DOWN before the settings are hidden.
            StartCoroutine("StartScanCountDown");
            HideScanSettings();
        }

        public void RestartScanSelected()
        {
            // Only opens the confirmation dialog; nothing more happens until
            // OnLoseDataAndRestartScan or OnDoNotLoseScanData is called.
            loseScanDataDialog.SetActive(true);
        }
        public void OnLoseDataAndRestartScan()
        {
            loseScanDataDialog.SetActive(false);

            // Discards the collected data, then rebuilds the pre-scan layout with only the start
            // button shown.
            scanApplication.ScanRestart();
       
            startScanButton.SetActive(true);
            pauseScanButton.SetActive(false);
            resumeScanButton.SetActive(false);
            restartScanButton.SetActive(false);
            completeScanButton.SetActive(false);

            // Re-shows settings, which re-applies the current target and re-enables the toolbar,
            // before returning to PREVIEW.
            ShowScanSettings();
            SetScannerState(ScanStates.PREVIEW);

            if (msgBar != null &&
                msgBar.GetCurrentMsgType() != ApplicationMsgBar.MsgType.ERROR)
            {
                msgBar.SetTip("Tip_2");
            }
        }

        public void OnDoNotLoseScanData()
        {
            loseScanDataDialog.SetActive(false);
            // Choosing to keep the data builds the model from what was scanned so far instead of
            // restarting.
            CompleteScanSelected();
        }

        public void ResumeScanSelected()
        {
            // The state is set before ScanResume, and the help monitor restarts from MONITOR, so
            // any message state left from before the pause is replaced.
            SetScannerState(ScanStates.SCANNING);
            //reset the help message state to monitor after the scan process started
            currentMessageState = MessageStates.MONITOR;

            scanApplication.ScanResume();
            startScanButton.SetActive(false);
            pauseScanButton.SetActive(true);
            resumeScanButton.SetActive(false);
            restartScanButton.SetActive(true);
            completeScanButton.SetActive(true);

            if (msgBar != null &&
                msgBar.GetCurrentMsgType() != ApplicationMsgBar.MsgType.ERROR)
            {
                msgBar.SetTip("Tip_4");
            }
 
        }

        public void PauseScanSelected()
        {
            // Pausing swaps the pause button for resume, and restart and complete stay available.
            SetScannerState(ScanStates.PAUSED);

            scanApplication.ScanPause();
            startScanButton.SetActive(false);
            pauseScanButton.SetActive(false);
            resumeScanButton.SetActive(true);
            restartScanButton.SetActive(true);
            completeScanButton.SetActive(true);

            if (msgBar != null &&
                msgBar.GetCurrentMsgType() != ApplicationMsgBar.MsgType.ERROR)
            {
                msgBar.SetTip("Tip_3");
            }
        }

        public void CompleteScanSelected()
        {
            // MODEL_BUILDING makes the keys do nothing and turns off the help messages until
            // MeshCompleted; all scan buttons are hidden.
            SetScannerState(ScanStates.MODEL_BUILDING);

            startScanButton.SetActive(false);
            pauseScanButton.SetActive(false);
            resumeScanButton.SetActive(false);
            restartScanButton.SetActive(false);
            completeScanButton.SetActive(false);

            //Pop-up the model ready dialog window.
            modalWaitPanel.SetActive(true);
            // These calls reach the panel's components by method name through SendMessage.
            modalWaitPanel.SendMessage("SetBackgroundOpacity",220.0f);
            modalWaitPanel.SendMessage("SetMessage", "CreateModel_Step1");
            modalWaitPanel.SendMessage("EnableWaitAnimation",true);
            modalWaitPanel.SendMessage("SetMessageAlignment", ModalWaitEffect.AlignmentType.Center);
            // progressCoroutine is assigned and started before BeginProcessMesh, so MeshCompleted
            // has a coroutine to stop even if the build finishes at once.
            progressCoroutine = StartDisplayScanProgress();
            StartCoroutine(progressCoroutine);
                    // MeshCompleted is passed as the completion callback.
                    scanApplication.BeginProcessMesh(MeshCompleted);
            
        }
         



        /// <summary>
        /// Steps the wait-panel text through four messages 7 s apart. After about 21 s the fourth
        /// message stays until MeshCompleted stops the coroutine.
        /// </summary>
        private IEnumerator StartDisplayScanProgress()
        {
            modalWaitPanel.SendMessage("SetMessage", "CreateModel_Step1");
            yield return new WaitForSeconds(7);
            
            modalWaitPanel.SendMessage("SetMessage", "CreateModel_Step2");
            yield return new WaitForSeconds(7);

            modalWaitPanel.SendMessage("SetMessage", "CreateModel_Step3");
            yield return new WaitForSeconds(7);

            modalWaitPanel.SendMessage("SetMessage", "CreateModel_Step4");
            yield return new WaitForSeconds(7);
        }

        public void OnScanSettingsShow()
        {
            // Marks the settings button selected and opens the bar; ShowScanner calls this on
            // connect.
            SetScanSettingsButtonState(MultiButtonStates.SELECTED);
            scanSettingsBarLayer.SetActive(true);
        }

        public void OnScanSettingsHide()
        {
            // Reverses OnScanSettingsShow; Update calls this on disconnect.
            SetScanSettingsButtonState(MultiButtonStates.NORMAL);
            scanSettingsBarLayer.SetActive(false);
        }

        public void OnObjectSelected()
        {
            // Resets all three target buttons first so only one stays highlighted, then stores the
            // target on the scan application. The head and body handlers follow the same order.
            UnselectAllScanSettings();
            SetObjectButtonState(MultiButtonStates.SELECTED);
            scanApplication.SetTarget(Syrevex.ADPFusion2.Target.TargetObject);
        }

        public void OnFullHeadObjectSelected()
        {
            UnselectAllScanSettings();
            SetFullHeadObjectButtonState(MultiButtonStates.SELECTED);
            scanApplication.SetTarget(Syrevex.ADPFusion2.Target.TargetHead);
        }

        public void OnFullBodyObjectSelected()
        {
            UnselectAllScanSettings();
            SetFullBodyObjectButtonState(MultiButtonStates.SELECTED);
            scanApplication.SetTarget(Syrevex.ADPFusion2.Target.TargetBody);
        }

        public void UnselectAllScanSettings()
        {
            // Each On...Selected calls this before highlighting its own button.
            SetObjectButtonState(MultiButtonStates.NORMAL);
            SetFullHeadObjectButtonState(MultiButtonStates.NORMAL);
            SetFullBodyObjectButtonState(MultiButtonStates.NORMAL);
        }
    }
}
