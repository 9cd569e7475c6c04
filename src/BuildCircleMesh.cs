using UnityEngine;

/// <summary>
/// A flat sector from startAngle to endAngle degrees, clockwise from +Y as BuildFilledCircleMesh
/// lays out its circle; rebuilt whenever one of its fields changes.
/// </summary>
[ExecuteInEditMode]
[RequireComponent (typeof(MeshRenderer))]
public class BuildCircleMesh : MonoBehaviour {

	public int elements = 32;
	public float radius = 50f;
	public float startAngle = 0f;
	public float endAngle = 360f;
	public Mesh mesh;

	int savedElements;
	float savedRadius, savedStartAngle, savedEndAngle;

	void Awake () {
		RecalculateMesh ();
	}

	void RecalculateMesh () {
		savedElements = elements;
		savedRadius = radius;
		savedStartAngle = startAngle;
		savedEndAngle = endAngle;

		if (!this.gameObject.GetComponent ("MeshFilter")) {
			this.gameObject.AddComponent<MeshFilter>();
		}
		if (!mesh) {
			mesh = new Mesh ();
			mesh.name = "Circle Mesh for " + this.gameObject.name;
			GetComponent<MeshFilter>().sharedMesh = mesh;
		}
		mesh.Clear ();

		// A centre point and elements + 1 rim points; a start past the end leaves no triangles.
		int count = endAngle > startAngle ? elements : 0;
		Vector3[] vertices = new Vector3[count + 2];
		int[] triangles = new int[count * 3];
		float angleStep = count > 0 ? (endAngle - startAngle) / count : 0f;
		for (int i = 0; i <= count; i++) {
			vertices [i + 1] = Quaternion.AngleAxis (startAngle + angleStep * i, -Vector3.forward) * new Vector3 (0f, radius, 0f);
			if (i < count) {
				triangles [i * 3] = 0;
				triangles [i * 3 + 1] = i + 1;
				triangles [i * 3 + 2] = i + 2;
			}
		}
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.bounds = new Bounds (Vector3.zero, new Vector3 (radius * 2f, radius * 2f, 0.1f));
	}

	void Update () {
		if (elements != savedElements || radius != savedRadius || startAngle != savedStartAngle || endAngle != savedEndAngle || mesh == null) {
			RecalculateMesh ();
		}
	}
}
