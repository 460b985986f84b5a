using UnityEngine;

// 물 토큰의 UV 매핑 처리 클래스
// 카운터 값에 따라 16단 텍스쳐의 행을 선택해 표시한다.
public class WaterTokenCounter : MonoBehaviour
{
	int			_counter = 0;
	Vector2[]	uvVerts = new Vector2[4];
	Vector2[]	modifyVerts = new Vector2[4];

	public int counter {
		get { return _counter; }
		set {
			_counter = value;
			UpdateUV();
		}
	}

	// Use this for initialization
	void Start()
	{
		// Runs before UpdateUV because uvVerts holds zeros until it is filled in here.
		SetupVertices();
		UpdateUV();
	}

	// 카운터 값에 따른 UV 변경.
	void UpdateUV()
	{
		// 카운터 값으로 16단 중 한 행을 uv2로 선택
		for (int i = 0; i < modifyVerts.Length; i++)
		{
			modifyVerts[i].x = uvVerts[i].x;
			// Maps y into row (15 - counter) of the 16-row strip, so counter 0 gives 15/16..1 and
			// counter 15 gives 0..1/16. Values outside 0..15 fall outside that range.
			modifyVerts[i].y = (uvVerts[i].y + (15 - _counter )) / 16f;
		}
		Mesh	mesh = GetComponent<MeshFilter>().mesh;
		mesh.uv2 = modifyVerts;
	}
	// UV 변경 정보 초기화
	void SetupVertices()
	{
		Mesh	mesh = GetComponent<MeshFilter>().mesh;
		uvVerts[0].x = 1.0f; uvVerts[0].y = 1.0f;
		uvVerts[1].x = 0.0f; uvVerts[1].y = 0.0f;
		uvVerts[2].x = 0.0f; uvVerts[2].y = 1.0f;
		uvVerts[3].x = 1.0f; uvVerts[3].y = 0.0f;
		Vector3[]	verts = new Vector3[4];
		Color[]		colors = new Color[4];
		for (int i = 0; i < 4; i++)
		{
			// Squeezes the corner UVs from 0..1 into 0.25..0.75 for the red and green channels, so
			// 0 becomes 0.25 and 1 becomes 0.75.
			colors[i].r = (uvVerts[i].x - 0.5f) * 0.5f + 0.5f;
			colors[i].g = (uvVerts[i].y - 0.5f) * 0.5f + 0.5f;
			colors[i].b = 0.5f;
			colors[i].a = 0.0f;
		}
		mesh.vertices	= verts;
		mesh.colors		= colors;
		mesh.RecalculateBounds();
	}
}
