/*
 * Test helper that waits five seconds after start, then opens the gallery by sending OnClick to
 * the assigned gallery button.
 */
using UnityEngine;
using System.Collections;

namespace UnitySenseTest {
public class TestGalleryScript : MonoBehaviour {
    public GameObject galleryButton;

    void Start() {
        StartCoroutine(BeginTest());
    }

    IEnumerator BeginTest() {
        yield return new WaitForSeconds(5);
        OpenGallery();
    }

    void OpenGallery() {
        galleryButton.SendMessage("OnClick");
    }

    void OpenModel() {
    }

    void Update() {
    }
}

} //namespace UnitySenseTest
