/*
 * Draws one immediate-mode GL line from mainPoint to each object in points, using lineMat's first
 * pass and colour, both after the camera renders and when the editor draws gizmos.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DrawLines : MonoBehaviour
{
	public Material lineMat;
	public GameObject mainPoint;
	public GameObject[] points;
	
	private void DrawConnectingLines()
	{
		if(mainPoint && points.Length > 0)
		{
			foreach (GameObject go in points)
			{
				Vector3 pt1 = mainPoint.transform.position;
				Vector3 pt2 = go.transform.position;
				lineMat.SetPass(0);
				GL.Begin(GL.LINES);
				GL.Color(new Color(lineMat.color.r, lineMat.color.g, lineMat.color.b, lineMat.color.a));
				GL.Vertex3(pt1.x	, pt1.y, pt1.z);
				GL.Vertex3(pt2.x, pt2.y, pt2.z);
				GL.End();
			}
		}
	}

	void OnPostRender()
	{
		DrawConnectingLines();
	}
	
	void OnDrawGizmos()
	{
		DrawConnectingLines();
	}	
}
