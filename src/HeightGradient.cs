using UnityEngine;

public class HeightGradient : MonoBehaviour
{
	public float gradientFloorIgnore = 0f;
	public float gradientCeilingIgnore = 0f;

	public Color topColor = Color.blue;
	public Color bottomColor = Color.white;

	void Start() {
		GetComponent<MeshRenderer>().enabled = true;

		// Unlike sharedMesh, .mesh gives this object its own copy, so the colours stay on this
		// object.
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Vector3[] vertices = mesh.vertices;

		float yMin = float.MaxValue;
		float yMax = float.MinValue;
		for (int i = 0; i < vertices.Length; i++) {
			float y = vertices[i].y;
			yMax = Mathf.Max(yMax, y);
			yMin = Mathf.Min(yMin, y);
		}

		// For example, yMin 0, yMax 10 and floor ignore 0.1 give yAdjMin 1.
		float yRange = yMax - yMin;
		float yAdjMin = yMin + yRange * gradientFloorIgnore; 
		float yAdjMax = yMax - yRange * gradientCeilingIgnore; 

		float yAdjRange = yAdjMax - yAdjMin; 

		Color32[] colors = new Color32[vertices.Length];
		for (int i = 0; i < vertices.Length; i++) {
			float y = vertices[i].y;

			if (y < yAdjMin)
				y = yAdjMin;
			else if (y > yAdjMax)
				y = yAdjMax;

			float gradientPct = yAdjRange > 0 ? (y - yAdjMin) / yAdjRange : 0;

			// The clamp above keeps the percentage within 0..1. Vertices outside the ignored bands
			// get the pure end colours, and a flat mesh the bottom colour.
			colors[i] = Color32.Lerp(bottomColor, topColor, gradientPct);
		}

		mesh.colors32 = colors;
	}
}
