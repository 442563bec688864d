/*
 * Plain containers for terrain chunks. Chunk holds a position, a level of detail and a game object
 * that starts as none. ChunkData carries only position and detail level. MeshData bundles
 * generated mesh arrays with the chunk they belong to.
 */
using UnityEngine;

public struct MeshData {
	public Vector3[] verts;
	public int[] tris;
	public Vector2[] uvs;
	public Vector2[] uv2s;
	public Color[] colors;
	public Vector3 pos;
	public Chunk chunk;
	public int lod;

	public MeshData (Vector3[] v, int[] t, Vector3 p, Chunk c, Vector2[] u, Vector2[] u2, int l, Color[] cs) {
		verts = v;
		tris = t;
		pos = p;
		chunk = c;
		uvs = u;
		uv2s = u2;
		lod = l;
		colors = cs;
	}
}

public struct ChunkData {
	public Vector3 pos;
	public int lod;

	public ChunkData (Vector3 p, int l) {
		pos = p;
		lod = l;
	}
}

public class Chunk {
	public Vector3 pos;
	public GameObject obj;
	public int lod;

	public Chunk (Vector3 p, int l) {
		pos = p;
		lod = l;
		obj = null;
	}
}
