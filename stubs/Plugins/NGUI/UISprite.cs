// Stands in for NGUI's UISprite: a widget showing a named sprite (the name is kept, nothing is drawn).
public class UISprite : UIWidget {
	public string spriteName;
}
