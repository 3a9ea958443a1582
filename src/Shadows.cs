/*
 * Draws each registered ShadowInstance as a flat quad inside one skinned mesh. Each quad is
 * weighted fully to its own bone, so moving a shadow's transform moves its quad without
 * rebuilding. AddShadow registers instances that pass the LOD limit. Update calls Generate when
 * the bone and shadow lists differ in length or a bone is destroyed, and Generate rebuilds every
 * buffer from scratch. DoRemove points missing entries at a zero-scaled placeholder bone, which
 * hides them until the next rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(SkinnedMeshRenderer))]
[ExecuteInEditMode]
public class Shadows : MonoBehaviour {
	static Shadows ms_instance;

	public ShadowAtlas m_atlas;

	Mesh m_mesh;
	List<ShadowInstance> m_shadows;
	List<Transform> m_bones;
	SkinnedMeshRenderer m_skin;
	private Transform nullShadow;

	public void DoRemove() {
		for (int i = 0; i < m_bones.Count; ++i)
			if (m_bones[i] == null || m_shadows[i] == null)
				m_bones[i] = nullShadow;
		m_skin.bones = m_bones.ToArray();
	}

	public void Generate() {
		if (m_mesh != null) {
			DestroyImmediate(m_mesh);
			m_skin.sharedMesh = m_mesh = null;
		}

		// Drops entries whose bone is gone or is the placeholder, or whose shadow is destroyed;
		// i-- rechecks the index that the removal shifted.
		for (int i = 0; i < m_bones.Count; ++i)
			if (m_bones[i] == null || m_bones[i] == nullShadow || m_shadows[i] == null) {
				m_shadows.RemoveAt(i);
				m_bones.RemoveAt(i);
				i--;
			}

		// Shadows added since the last rebuild have no bone yet, so nulls past the bone count are
		// removed here.
		for (int i = 0; i < m_shadows.Count; ++i)
			if (m_shadows[i] == null) {
				m_shadows.RemoveAt(i);
				i--;
			}

		// Bones are rebuilt from the surviving shadows, so both lists stay aligned by index.
		m_bones.Clear();
		if (m_shadows.Count == 0) {
			m_skin.enabled = false;
			return;
		}

		// Gather bone transforms.
		for (int i = 0; i < m_shadows.Count; ++i) {
			ShadowInstance s = m_shadows[i];
			Transform t = s.transform;
			if (s.m_useParentTransform && t.parent != null)
				t = t.parent;

			// Unparenting, setting the scale to one and reparenting leaves the bone at unit world
			// scale, so quad size comes only from m_scale.
			Transform saveParent = t.transform.parent;
			t.transform.parent = null;
			t.transform.localScale = Vector3.one;
			t.transform.parent = saveParent;

			m_bones.Add(t);
		}

		// Allocate buffers.
		Vector3[] vertices = new Vector3[m_bones.Count * 4];
		Vector2[] uv = new Vector2[m_bones.Count * 4];
		BoneWeight[] weights = new BoneWeight[m_bones.Count * 4];
		Matrix4x4[] bindPose = new Matrix4x4[m_bones.Count];
		int[] triangles = new int[m_bones.Count * 6];

		// Create mesh.
		m_mesh = new Mesh();
		// The generated mesh is kept out of saved scenes because OnEnable rebuilds it.
		m_mesh.hideFlags = HideFlags.DontSave;

		// Populate buffers.
		int v = 0;
		int ti = 0;
		int b = 0;
		for (int i = 0; i < m_bones.Count; ++i) {
			float scale = m_shadows[i].m_scale;

			// The quad lies in the bone's XZ plane from -scale to +scale, so scale 1 gives a 2x2
			// square.
			vertices[v] = new Vector3(-scale, 0, -scale);
			vertices[v + 1] = new Vector3(scale, 0, -scale);
			vertices[v + 2] = new Vector3(-scale, 0, scale);
			vertices[v + 3] = new Vector3(scale, 0, scale);

			// The UV corners are the atlas rect's corners, listed in the same order as the
			// vertices.
			Rect rect = m_atlas.m_rects[m_shadows[i].m_id];
			Vector2 offX = new Vector2(rect.width * .5f, 0);
			Vector2 offY = new Vector2(0, rect.height * .5f);
			uv[v] = rect.center - offX - offY;
			uv[v + 1] = rect.center + offX - offY;
			uv[v + 2] = rect.center - offX + offY;
			uv[v + 3] = rect.center + offX + offY;

			// With full weight and an identity bind pose, the bone's transform alone places the
			// quad.
			weights[v].boneIndex0 = b;
			weights[v + 1].boneIndex0 = b;
			weights[v + 2].boneIndex0 = b;
			weights[v + 3].boneIndex0 = b;
			weights[v].weight0 = 1;
			weights[v + 1].weight0 = 1;
			weights[v + 2].weight0 = 1;
			weights[v + 3].weight0 = 1;

			// Winding v, v+2, v+1 and v+1, v+2, v+3 is clockwise seen from above, so the quad
			// faces +Y.
			triangles[ti++] = v;
			triangles[ti++] = v + 2;
			triangles[ti++] = v + 1;
			triangles[ti++] = v + 1;
			triangles[ti++] = v + 2;
			triangles[ti++] = v + 3;

			bindPose[b] = Matrix4x4.identity;
			++b;
			v += 4;
		}

		// Apply mesh.
		m_mesh.vertices = vertices;
		m_mesh.uv = uv;
		m_mesh.boneWeights = weights;
		m_mesh.bindposes = bindPose;
		m_mesh.SetTriangles(triangles, 0);
		m_skin.sharedMesh = m_mesh;
		m_skin.bones = m_bones.ToArray();
		m_skin.enabled = true;
	}

	void OnEnable() {
		Generate();
	}

	void OnDisable() {
		DestroyImmediate(m_mesh);
		m_skin.sharedMesh = m_mesh = null;
	}

	void Awake() {
		m_skin = gameObject.GetComponent<SkinnedMeshRenderer>();
		m_bones = new List<Transform>();
		m_shadows = new List<ShadowInstance>();

		ms_instance = this;
		if (Application.isPlaying) {
			// In play mode, material gives a per-instance copy so the shared asset stays
			// untouched.
			renderer.material.mainTexture = m_atlas.m_atlas;
		} else {
			renderer.sharedMaterial.mainTexture = m_atlas.m_atlas;
		}

		// Any quad skinned to this zero-scale transform collapses to a point.
		nullShadow = new GameObject("Empty").transform;
		nullShadow.localScale = Vector3.zero;
	}

	void Update() {
		// A length mismatch means shadows were added or removed since the last rebuild.
		if (m_bones.Count != m_shadows.Count || m_bones.Exists(x => x == null))
			Generate();
	}

	public void AddShadow(ShadowInstance s) {
		// Shadows above the quality setting's maximum LOD level are ignored.
		if (s.m_lod <= QualitySettings.maximumLODLevel)
			m_shadows.Add(s);
	}

	public static Shadows Instance {
		get { return ms_instance; }
	}
}
