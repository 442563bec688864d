using UnityEngine;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static System.MathF;

/// <summary>
/// A worker thread builds the cave around the player in chunks by marching tetrahedra, finer near.
/// </summary>
public class MarchingCubes : MonoBehaviour {

	public static bool running;
	public static Thread thread;

	public Transform player;
	public Material material;
	public GameObject crystal;

	const int size = 16, view = 5;
	Vector3 center;
	// Built chunks, and dropped ones without verts.
	ConcurrentQueue<MeshData> built = new ConcurrentQueue<MeshData> ();

	void Start () {
		running = true;
		thread = new Thread (Work) { IsBackground = true };
		thread.Start ();
	}

	void Update () {
		center = player.position;
		MeshData m;
		while (built.TryDequeue (out m)) {
			if (m.verts == null) {
				Destroy (m.chunk.obj);
				continue;
			}
			Mesh mesh = new Mesh { vertices = m.verts, triangles = m.tris, uv = m.uvs, uv2 = m.uv2s, colors = m.colors };
			GameObject obj = m.chunk.obj = new GameObject ("Chunk") { layer = 9 };
			obj.transform.position = m.pos;
			obj.AddComponent<MeshFilter> ().sharedMesh = mesh;
			obj.AddComponent<MeshRenderer> ().material = material;
			obj.AddComponent<MeshCollider> ().sharedMesh = mesh;
			for (int i = 0; i < 2; i++) {
				(Instantiate (crystal, m.pos + m.verts[m.verts.Length * i / 2], Quaternion.identity) as GameObject).transform.parent = obj.transform;
			}
		}
	}

	void Work () {
		var chunks = new Dictionary<ChunkData, Chunk> ();
		while (running) {
			Vector3 c = center * (1f / size);
			var wanted = (from i in Enumerable.Range (0, 1331)
				let p = new Vector3 (Floor (c.x) + i % 11 - view, Floor (c.y) + i / 11 % 11 - view, Floor (c.z) + i / 121 - view)
				let d = (p + new Vector3 (0.5f, 0.5f, 0.5f) - c).magnitude
				where d <= view
				orderby d
				select new ChunkData (p * size, d < 2 ? 0 : 1)).ToList ();
			foreach (ChunkData w in wanted.Where (w => !chunks.ContainsKey (w)).TakeWhile (w => running)) {
				MeshData m = Build (chunks[w] = new Chunk (w.pos, w.lod));
				if (m.verts.Length > 0) {
					built.Enqueue (m);
				}
			}
			foreach (ChunkData w in chunks.Keys.Except (wanted).ToList ()) {
				built.Enqueue (new MeshData { chunk = chunks[w] });
				chunks.Remove (w);
			}
			Thread.Sleep (10);
		}
	}

	// Solid where positive: a tube round a helix that leaves the origin.
	static float Density (Vector3 p) {
		float dx = p.x - 20 * (Cos (p.z / 20) - 1), dy = p.y - 20 * Sin (p.z / 20);
		return Sqrt (dx * dx + dy * dy) - 8;
	}

	static MeshData Build (Chunk chunk) {
		// Coarse chunks reach a cube into their neighbours: no gap opens between lods.
		int step = 2 << chunk.lod, n = size / step + 2 * chunk.lod;
		var verts = new List<Vector3> ();
		for (int i = 0; i < n * n * n; i++) {
			// Corner k of the cube lies at its bits: 1 in x, 2 in y, 4 in z.
			System.Func<int, Vector3> at = k => new Vector3 (i % n + (k & 1) - chunk.lod, i / n % n + (k >> 1 & 1) - chunk.lod, i / n / n + (k >> 2 & 1) - chunk.lod) * step;
			float[] dens = Enumerable.Range (0, 8).Select (k => Density (chunk.pos + at (k))).ToArray ();
			System.Func<int, int, Vector3> edge = (a, b) => at (a) + (at (b) - at (a)) * (dens[a] / (dens[a] - dens[b]));
			// Six tetrahedra around the diagonal from corner 0 to 7.
			for (int t = 0; t < 9; t++) {
				int[] tet = { 0, 1 << t / 3, 1 << t / 3 | 1 << t % 3, 7 };
				int[] solid = tet.Where (k => dens[k] > 0).ToArray (), open = tet.Except (solid).ToArray ();
				if (t / 3 == t % 3 || solid.Length % 4 == 0) {
					continue;
				}
				// A point on each edge from solid to open: a triangle, or a quad.
				Vector3[] e = (from s in solid from o in open select edge (s, o)).ToArray ();
				verts.AddRange (e.Length == 3 ? e : new[] { e[0], e[1], e[3], e[0], e[3], e[2] });
			}
		}
		var blank = new Vector2[verts.Count];
		return new MeshData (verts.ToArray (), Enumerable.Range (0, verts.Count).ToArray (), chunk.pos, chunk, blank, blank, chunk.lod, new Color[verts.Count]);
	}
}
