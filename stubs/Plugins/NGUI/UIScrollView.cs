// Stands in for NGUI's UIScrollView: the content is never scrolled, so it is always at its start.
using UnityEngine;

public class UIScrollView : MonoBehaviour {
	public void ResetPosition() { }
}
