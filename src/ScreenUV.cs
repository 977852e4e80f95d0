/*
 * Locates a screen mesh's rectangle from its UVs and places marker objects around it. Init picks
 * the vertex nearest each UV corner, averages those four for screenCenter and screenForward,
 * derives screenUp from the top edge, and then creates four child transforms named for the left
 * and right speakers and the top and bottom bezels. In debug mode Update draws the corner normals
 * and the screen outline each frame, and the markers are visible spheres.
 */
using UnityEngine;

public class ScreenUV : MonoBehaviour {
	/// <summary>
	/// Vertex indices for top-left, top-right, bottom-left and bottom-right, matching UVs (0,1),
	/// (1,1), (0,0) and (1,0).
	/// </summary>
	int[] corners = new int[4];

	GameObject screen;
	Mesh screenMesh;
	public Vector3 screenCenter;
	public Vector3 screenForward;
	public Vector3 screenUp;

	bool debugMode = false;

	//getting closest corners to uv of (0,1), (1,1), (0,0) and (1,0),
	//which should be on the mesh vertices that are top left, top right, bottom left and bottom right
	public void Init(GameObject screen, Material screenMaterial) {
		this.screen = screen;
		this.screenMesh = screen.GetComponent<MeshFilter>().mesh;
		Vector2[] uv = screenMesh.uv;

		// Every index starts at vertex 0 and is replaced only by a strictly closer UV, so ties
		// keep the earlier vertex.
		for (int i = 0; i < uv.Length; i++) {
			if (Vector2.Distance(uv[i], Vector2.up) < Vector2.Distance(uv[corners[0]], Vector2.up)) {
				corners[0] = i;
			}
			if (Vector2.Distance(uv[i], Vector2.one) < Vector2.Distance(uv[corners[1]], Vector2.one)) {
				corners[1] = i;
			}
			if (Vector2.Distance(uv[i], Vector2.zero) < Vector2.Distance(uv[corners[2]], Vector2.zero)) {
				corners[2] = i;
			}
			if (Vector2.Distance(uv[i], Vector2.right) < Vector2.Distance(uv[corners[3]], Vector2.right)) {
				corners[3] = i;
			}
		}

		// Center and forward are mesh-local averages of the four corner vertices only, and forward
		// is not normalized.
		for (int i = 0; i < corners.Length; i++) {
			screenCenter += screenMesh.vertices[corners[i]];
			screenForward += screenMesh.normals[corners[i]];
		}

		screenCenter /= 4; //center average
		screenForward /= 4; //forward average
		// Up points from the center to the top edge's midpoint, e.g. corners at y = 1 and y = -1
		// around a zero center give (0,1,0).
		screenUp = Vector3.Normalize((screenMesh.vertices[corners[0]] + screenMesh.vertices[corners[1]]) / 2 - screenCenter);

		CreateMarkers();
	}

	void Update() {
		if (debugMode) {
			Vector3[] normals = screenMesh.normals;
			Vector3[] vertices = screenMesh.vertices;

			DrawRay(vertices[corners[0]], normals[corners[0]] * 1.75f, Color.red);
			DrawRay(vertices[corners[1]], normals[corners[1]] * 1.5f, Color.green);
			DrawRay(vertices[corners[2]], normals[corners[2]] * 1.25f, Color.blue);
			DrawRay(vertices[corners[3]], normals[corners[3]], Color.yellow);

			DrawScreenRectangle();
		}
	}

	void CreateMarkers() {
		// 0 = left speaker, 1 = right speaker, 2 = top bezel, 3 = bottom bezel
		Vector3[] singlePoints = new Vector3[4];
		singlePoints[0] = (screenMesh.vertices[corners[0]] + screenMesh.vertices[corners[2]]) / 2; // left
		singlePoints[1] = (screenMesh.vertices[corners[1]] + screenMesh.vertices[corners[3]]) / 2; // right
		// Pushes each speaker point 20% further from the center, e.g. a left midpoint at (-1,0,0)
		// with the center at the origin moves to (-1.2,0,0).
		singlePoints[0] = singlePoints[0] + (singlePoints[0] - screenCenter) * 0.2f; //add offset so that the speakers will be placed in more correct positions
		singlePoints[1] = singlePoints[1] + (singlePoints[1] - screenCenter) * 0.2f;
		singlePoints[2] = (screenMesh.vertices[corners[0]] + screenMesh.vertices[corners[1]]) / 2; // top
		singlePoints[3] = (screenMesh.vertices[corners[2]] + screenMesh.vertices[corners[3]]) / 2; // bottom

		Transform[] transforms = new Transform[4];
		for (int i = 0; i < transforms.Length; i++) {
			if (debugMode) {
				transforms[i] = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
				transforms[i].GetComponent<SphereCollider>().enabled = false;
				transforms[i].localScale = new Vector3(0.1f, 0.1f, 0.1f); //size of points
			} else {
				transforms[i] = new GameObject().transform;
			}
			// Mesh-local points are scaled by lossyScale, rotated and offset into world space;
			// parenting afterward keeps that world position.
			transforms[i].position = screen.transform.position + screen.transform.rotation * Vector3.Scale(singlePoints[i], screen.transform.lossyScale);
			transforms[i].parent = screen.transform;
			transforms[i].localRotation = Quaternion.identity;
		}
		transforms[0].name = "left_speaker";
		transforms[1].name = "right_speaker";
		transforms[2].name = "top_bezel";
		transforms[3].name = "bottom_bezel";
	}

	/// <summary>
	/// Maps the vertex to world space as the markers are mapped; the normal is only rotated and
	/// shortened to 0.2 of its length, not scaled with the object.
	/// </summary>
	void DrawRay(Vector3 vertice, Vector3 normal, Color? color = null) {
		vertice = screen.transform.position + screen.transform.rotation * Vector3.Scale(vertice, screen.transform.lossyScale);
		normal = vertice + screen.transform.rotation * normal * 0.2f;

		Debug.DrawLine(vertice, normal, color != null ? (Color)color : Color.red);
	}

	void DrawLine(Vector3 start, Vector3 end, Color? color = null) {
		start = screen.transform.position + screen.transform.rotation * Vector3.Scale(start, screen.transform.lossyScale);
		end = screen.transform.position + screen.transform.rotation * Vector3.Scale(end, screen.transform.lossyScale);

		Debug.DrawLine(start, end, color != null ? (Color)color : Color.green);
	}

	void DrawScreenRectangle() {
		DrawRay(screenCenter, screenForward, Color.magenta);
		DrawRay(screenCenter, screenUp, Color.cyan);
		// The outline is offset 0.05 along mesh-local forward before conversion, so it is drawn
		// apart from the surface.
		Vector3 z = Vector3.forward * 0.05f;
		DrawLine(screenMesh.vertices[corners[0]] + z, screenMesh.vertices[corners[1]] + z);
		DrawLine(screenMesh.vertices[corners[1]] + z, screenMesh.vertices[corners[3]] + z);
		DrawLine(screenMesh.vertices[corners[3]] + z, screenMesh.vertices[corners[2]] + z);
		DrawLine(screenMesh.vertices[corners[2]] + z, screenMesh.vertices[corners[0]] + z);
	}
}
