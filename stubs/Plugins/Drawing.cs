// Stands in for the community IMGUI line helper Drawing.DrawLine; there is no renderer, so it draws nothing.
using UnityEngine;

public static class Drawing {
	public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width, bool antiAlias) { }
}
