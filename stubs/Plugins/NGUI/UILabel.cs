// Stands in for NGUI's UILabel: a widget holding a text and its font settings (nothing is drawn).
using UnityEngine;

public class UILabel : UIWidget {
	string mText = "";

	public Font ambigiousFont;
	public int fontSize = 16;
	public FontStyle fontStyle = FontStyle.Normal;
	public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;

	public string text {
		get { return mText; }
		set { mText = value; }
	}
}
