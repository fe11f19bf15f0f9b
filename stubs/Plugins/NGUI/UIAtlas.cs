// Stands in for NGUI's UIAtlas: an atlas that may hand its sprites on to a replacement atlas.
using UnityEngine;

public class UIAtlas : MonoBehaviour {
	public UIAtlas replacement;
}
