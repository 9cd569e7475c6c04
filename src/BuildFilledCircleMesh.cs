/*
 * Builds a flat disc mesh as a triangle fan, with one center vertex plus one rim vertex per
 * segment, each triangle joining the center to two neighbouring rim points. Awake can detach the
 * MeshFilter's current mesh so this object builds a fresh one. Update rebuilds whenever radius or
 * segment count differs from the values saved at the last build, or the mesh is gone.
 * ExecuteInEditMode makes inspector edits rebuild in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent (typeof(MeshRenderer))]
public class BuildFilledCircleMesh : MonoBehaviour {

	public int elements = 16;
	public float radius = 50f;
	public Vector2 uv1 = new Vector2 (0f, 0f);
	public Vector2 uv2 = new Vector2 (0f, 1f);
	public bool createNewMeshInAwake = true;
	public bool generateNormals = true;

	Vector3[] allVertices = new Vector3[0];
	Vector2[] allUVs = new Vector2[0];
	int[] allTriangles = new int[0];
	Vector3[] allNormals = new Vector3[0];

	/// <summary>
	/// Values from the last build; Update compares against these to decide when to rebuild.
	/// </summary>
	int savedElements = 0;
	float savedRadius = 0f;
	public Mesh mesh;
	/// <summary>
	/// Reentry guard: a call made while a build is running returns at once.
	/// </summary>
	bool busy = false;

	void Awake () {
		if (createNewMeshInAwake) {
			MeshFilter mf = transform.GetComponent<MeshFilter>();
			if (mf) {
				mf.sharedMesh = null;
			}
			mesh = null;
			RecalculateMesh ();
		}
	}

	void RecalculateMesh () {

		if (busy) {
			return;
		}
		busy = true;

		// Saved before clamping: with elements 2, savedElements stays 2 while elements becomes 3,
		// so the next Update sees a difference and rebuilds once more with both at 3.
		savedRadius = radius;
		savedElements = elements;

		if (elements <= 2) {
			Debug.LogWarning ("Number of elements can't be < 3", this.gameObject);
			elements = 3;
		}

		allVertices = new Vector3[elements + 1];
		allUVs = new Vector2[elements + 1];
		// The loop below writes only the first elements*3 entries.
		allTriangles = new int[elements * 6];
		
		if (generateNormals) {
			allNormals = new Vector3[elements+1];
		}
		
		if (!this.gameObject.GetComponent ("MeshFilter")) {
			this.gameObject.AddComponent<MeshFilter>();
		}
		
		if (!this.gameObject.GetComponent ("MeshRenderer")) {
			this.gameObject.AddComponent<MeshRenderer>();
		}

		// A mesh already on the filter is reused and refilled before a new one is created.
		if (!mesh) {
			mesh = GetComponent<MeshFilter>().sharedMesh;
		}

		if (!mesh) {
			mesh = new Mesh();
			mesh.name = "Filled Circle Mesh for " + this.gameObject.name;
			GetComponent<MeshFilter>().sharedMesh = mesh;
		}
		
		//create a filled circle - loop through and create a triangle between
		//the previous point and center for each segment
		
		mesh.Clear();
		
		allVertices[0] = Vector3.zero;

		if (generateNormals) {
			allNormals [0] = Vector3.forward;
		}
		
		allUVs [0] = uv1;
		
		// With 16 elements each segment spans 22.5 degrees.
		float angleStep = 360f / elements;
		
		float tmpAngle = 0f;
		
		Quaternion rot = Quaternion.identity;
		for (int i = 1; i <= elements; i++) {
			// Rim points start at (0, radius, 0) and step by angleStep about the negative Z axis.
			rot = Quaternion.AngleAxis(tmpAngle, -Vector3.forward);
			allVertices [i] = rot * new Vector3 (0f, radius, 0f);

			if (generateNormals) {
				allNormals [i] = Vector3.forward;
			}
			allUVs [i] = uv2;
			allTriangles [(i - 1) * 3] = 0;
			allTriangles [(i - 1) * 3 + 1] = i;
			// The last triangle wraps to vertex 1 to close the fan; with 3 elements the triangles
			// are (0,1,2), (0,2,3) and (0,3,1).
			if (i + 1 <= elements) {
				allTriangles [(i - 1) * 3 + 2] = i + 1;
			} else {
				allTriangles [(i - 1) * 3 + 2] = 1;
			}
			tmpAngle += angleStep;
		}
		
		mesh.vertices = allVertices;
		mesh.uv = allUVs;
		mesh.triangles = allTriangles;
		if (generateNormals) {
			mesh.normals = allNormals;
		}
		
		// Bounds are set directly: a square twice the radius wide, 0.1 deep.
		mesh.bounds = new Bounds(Vector3.zero, new Vector3(radius * 2f, radius * 2f, 0.1f));
		busy = false;
		
	}

	void Update () {
		if (radius != savedRadius || elements != savedElements ||mesh == null) {
			RecalculateMesh();
		}
	}

}
