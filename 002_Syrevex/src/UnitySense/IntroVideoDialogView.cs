/*
 * Shows a dialog that plays a product intro video with its sound, then closes it and tells the
 * application view that the intro is done. ShowIntroVideo checks a stored startup flag, unless
 * playback is forced, and the product name or branding. It either opens the dialog and starts the
 * PlayIntroMovie coroutine, or reports the intro done at once. SetApplication must run before
 * ShowIntroVideo or the toggle and dismiss handlers, because they all use scanApplication. The
 * checkbox and toggle handlers keep dontShowVideo as the inverse of the stored flag, and the flag
 * is written back when the video ends or the dialog is dismissed.
 */
using UnityEngine;
using System.Collections;

namespace UnitySense
{
	public class IntroVideoDialogView : MonoBehaviour 
	{
		//set from SampleApp
		ScanApplication scanApplication;
		
		public GameObject UpdateManagerDialog;
		public GameObject UpdateManagerBG;

		public GameObject introVideoR200;
		public float introVideoR200Length;

		public GameObject introVideoF200;
		public float introVideoF200Length;

		public GameObject introVideoF250;
		public float introVideoF250Length;

		/// <summary>
		/// Inverse of the "show on start" choice; reset to false whenever a video starts so the
		/// choice defaults to showing again.
		/// </summary>
		private bool dontShowVideo = false;
		
		public UIToggle videoCheckbox;
		public ToggleButton videoStartupToggle;
		public GameObject videoStartUpToggleObject;
		public ApplicationView appView;

		public AudioListener audioSystem;
		
		/// <summary>
		/// Does nothing until SetApplication has supplied an application.
		/// </summary>
		public void OnStartupVideoStateChange() 
		{
			if( scanApplication != null ) 
			{
				if ( videoCheckbox.value ) 
				{
					scanApplication.SetStartVideoOnStartupFlag(true);
					dontShowVideo = false;
				} else {
					scanApplication.SetStartVideoOnStartupFlag(false);
					dontShowVideo = true;
				}
			}
		}
		
		public void SetApplication(ScanApplication app)
		{
			scanApplication = app;
		}
		
		/// <summary>
		/// When forceVideoPlayback is true the stored flag is ignored. Even then, a product such as
		/// "F200" without "3DS" branding gets no dialog and the intro is marked done straight away.
		/// </summary>
		public void ShowIntroVideo(bool forceVideoPlayback = false)
		{
			bool startVideoOnStartup = true;
			
			if(forceVideoPlayback == false)
			{
				startVideoOnStartup = scanApplication.GetStartVideoOnStartupFlag();
			}
			
			if(startVideoOnStartup)
			{
				dontShowVideo = false;

				if (scanApplication.GetProductName () == "R200" 
				    || scanApplication.GetProductName () == "F250" 
				    || scanApplication.GetProductName () == "PRIMESENSE"
				    || scanApplication.GetAppBranding () == "3DS")
				{
					//show the dialog - it will take a second or so to open
					this.gameObject.SetActive(true);
					
					videoCheckbox.value = scanApplication.GetStartVideoOnStartupFlag();
					
					//setup the toggle
					videoStartupToggle.SetLabelText("Show Video on Start");
					
					videoStartupToggle.SetCallbackToggleOn(OnVideoStartupEnable);
					videoStartupToggle.SetCallbackToggleOff(OnVideoStartupDisable);
					// Puts the toggle in the same state as the stored flag that the checkbox was
					// just given.
					if(scanApplication.GetStartVideoOnStartupFlag())
					{
						videoStartupToggle.SetToggleOn();
					} else {
						videoStartupToggle.SetToggleOff();
					}
					
					
					//start the movie in a little bit - need the time to open the dialog
					this.StartCoroutine("PlayIntroMovie");
				} else 
				{
					//allow the rest of the application to continue
					appView.SetIntroVideoIsDone(true);
				}
			} else 
			{
				//allow the rest of the application to continue
				appView.SetIntroVideoIsDone(true);
			}
		}
		
		/// <summary>
		/// Stops both the R200 and F250 movies and their audio, whichever one was playing, then
		/// releases the application the same way the coroutine does at its end.
		/// </summary>
		private void DialogDismissed(GameObject dialog)
		{
			//stop the movie
			MovieTexture movie = introVideoR200.GetComponent<UITexture>().mainTexture as MovieTexture;
			movie.Stop ();
			
			AudioSource sound = introVideoR200.GetComponent<AudioSource>();
			sound.Stop ();
			(introVideoF250.GetComponent<UITexture>().mainTexture as MovieTexture).Stop ();
			introVideoF250.GetComponent<AudioSource>().Stop ();
			
			this.audioSystem.enabled = false;
			
			scanApplication.SetStartVideoOnStartupFlag(!dontShowVideo);
			appView.SetIntroVideoIsDone (true);

			if (appView.IsScanModeActive ()) {
				scanApplication.ScanShow();
			}

			// The update background is restored only if the update dialog itself is open.
			if (UpdateManagerDialog.activeSelf) {
				UpdateManagerBG.SetActive(true);
			}
		}
		
		IEnumerator PlayIntroMovie()
		{
			MovieTexture movie = null;
			AudioSource sound  = null;

			int waitTries = 10;
			// Post-decrement allows at most 10 waits of 0.1 s, about one second; playback goes
			// ahead even if no scanner appears.
			while (!scanApplication.HasScanner () && waitTries-- > 0) 
			{
				//wait till the scan device is plugged in .. 
				yield return new WaitForSeconds(0.100f);
			}
			scanApplication.ScanHide ();

			this.audioSystem.enabled = true;

			float videoLength=0F;
			if (scanApplication.GetProductName() == "R200") {
				introVideoR200.SetActive(true);
				movie = introVideoR200.GetComponent<UITexture>().mainTexture as MovieTexture;
				movie.Stop();
				movie.loop = false;
				movie.Play();
				
				sound = introVideoR200.GetComponent<AudioSource>();
				sound.Stop();
				sound.clip  = movie.audioClip; 
				sound.Play();
				videoLength = introVideoR200Length;
			} else {
				introVideoF250.SetActive(true);
				movie = introVideoF250.GetComponent<UITexture>().mainTexture as MovieTexture;
				movie.Stop();
				movie.loop = false;
				movie.Play();
				
				sound = introVideoF250.GetComponent<AudioSource>();
				sound.Stop();
				sound.clip  = movie.audioClip; 
				sound.Play();
				videoLength = introVideoF250Length;

			}

			// Polls until the movie reports it is playing, so the timed wait below starts from
			// real playback.
			while (!movie.isPlaying) {
				yield return new WaitForSeconds(0.100f);
			}
			yield return new WaitForSeconds(1.000f);

			// Total wait after playback starts is 1 + length + 4 seconds; with a length of 30 that
			// is 35 s.
			yield return new WaitForSeconds (videoLength);
			yield return new WaitForSeconds (4.000f);


			//they are very persistant
			if (sound != null) {
				sound.Stop ();
			}
			if (movie != null) {
				movie.Stop();
			}

			this.audioSystem.enabled = false;
			
			//all done with the movie - close the dialog
			this.gameObject.SetActive(false);
			if (appView.IsScanModeActive ()) {
				scanApplication.ScanShow();
			}
			// Saves the user's last choice from the checkbox or toggle, made while the video
			// played.
			scanApplication.SetStartVideoOnStartupFlag(!dontShowVideo);

			appView.SetIntroVideoIsDone (true);
			}
		
		public void OnVideoStartupEnable()
		{
			scanApplication.SetStartVideoOnStartupFlag(true);
			dontShowVideo = false;
		}
		
		public void OnVideoStartupDisable()
		{
			scanApplication.SetStartVideoOnStartupFlag(false);
			dontShowVideo = true;
		}
		
		
	}
}
