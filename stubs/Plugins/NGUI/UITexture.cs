// Stands in for NGUI's UITexture: a widget showing a texture (kept, not drawn).
using UnityEngine;

public class UITexture : UIWidget {
	public Texture mainTexture;
}
