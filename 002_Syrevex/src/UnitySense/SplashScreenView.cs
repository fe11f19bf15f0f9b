/*
 * Plays the movie on this object's RawImage and loads the UnitySense scene once the movie has
 * started and 3.5 more seconds have passed, or as soon as any key is pressed. The coroutine and
 * Update share doneWaiting, and appLaunched makes the scene load happen only once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace UnitySense
{
    [RequireComponent(typeof(RawImage))]
    [RequireComponent(typeof(AudioSource))]
    public class SplashScreenView : MonoBehaviour
    {
        public MovieTexture movie;
        bool doneWaiting;
        bool appLaunched;
        void Awake()
        {
        }

        	// Use this for initialization
        void Start()
        {
            Syrevex.WindowUtils windowUtils = new Syrevex.WindowUtils();
            windowUtils.MaximizeApplicationWindow();

            StartCoroutine("CheckMovie");
        }

        IEnumerator CheckMovie()
        {
            movie = GetComponent<RawImage>().texture as MovieTexture;

            movie.Play();
            yield return new WaitForSeconds(.1f);

            // Polls every 0.1 s until playback has actually begun, so the hold time counts from
            // the movie's start.
            while (!movie.isPlaying)
            {
                yield return new WaitForSeconds(.1f);
            }

            yield return new WaitForSeconds(3f);
            yield return new WaitForSeconds(.5f);

            doneWaiting = true;
        }

        // Update is called once per frame
        void Update()
        {
            // Look for keypress
            if (Input.anyKeyDown)
            {
                doneWaiting = true;
            }

            // appLaunched stops later frames from calling LoadLevel again.
            if (!appLaunched && doneWaiting)
            {
                appLaunched = true;
                Application.LoadLevel("UnitySense");
            }
        }
    }
}
