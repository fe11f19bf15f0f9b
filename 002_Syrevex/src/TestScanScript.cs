/*
 * Waits five seconds after start, then sends an OnClick message to the assigned scan button.
 */
using UnityEngine;
using System.Collections;

public class TestScanScript : MonoBehaviour {
    public GameObject scanButton;

    void Start() {
        StartCoroutine(BeginTest());
    }

    IEnumerator BeginTest() {
        yield return new WaitForSeconds(5);
        scanButton.SendMessage("OnClick");
    }

    void Update() {
    }
}
