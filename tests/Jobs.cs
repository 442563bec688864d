using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using static Levels;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Jobs {
	static Dinomove Dino => One<Dinomove>();

	// Loads a level, lets the terrain thread build the cave if asked, then runs the commands.
	static string Load (int level, string commands = "", bool cave = false) {
		MarchingCubes.running = Application.quit = false;
		MarchingCubes.thread?.Join();
		Input.axes.Clear();
		Register();
		Application.LoadLevel(level);
		Run("wait 0.03");
		while (cave && Count("Chunk") < 60) {
			Thread.Sleep(100);
			Run("");
		}
		return commands.Split(';').Select(Run).ToList().Last();
	}

	[Fact]
	public void Menu () {
		Assert.True(Load(0, "click Play;press Escape").StartsWith("level 1") && Application.quit);
	}

	[Fact]
	public void Flight () {
		PlayerPrefs.DeleteAll();
		Load(1, "hold Vertical 1;wait 1");
		// Flipped without the pref, the nose goes up.
		Assert.True(Dino.transform.TransformDirection(Vector3.forward).y > 0);
		Assert.Contains("speed 2.1  maxSpeed 2.3", Load(1, "wait 3"));
		Dinomove.maxSpeed = 1000;
		Assert.Contains("speed 60.0", Run(""));
	}

	[Fact]
	public void Music () {
		Load(1, "press P");
		Dinomove.maxSpeed = 30;
		Assert.True(Run("").EndsWith("music True") && Dino.music.pitch == 0.9f && Run("press P").EndsWith("music False"));
	}

	[Fact]
	public void Hint () {
		Assert.Contains("hint 0.4", Load(1, "wait 3"));
		Assert.Matches("maxSpeed 5.2 .* hint gone", Run("wait 1.1"));
	}

	[Fact]
	public void Camera () {
		Load(1, "wait 3");
		var cam = One<UnityEngine.Camera>();
		Assert.Equal((50 + Dino.speed, cam.backgroundColor, -3f), (cam.fieldOfView, RenderSettings.fogColor, Mathf.Round(cam.transform.position.z - Dino.transform.position.z)));
	}

	[Fact]
	public void Terrain () {
		Load(1, "", true);
		var chunks = Object.FindObjectsOfType<MeshCollider>().Where(c => c.name == "Chunk").ToArray();
		Assert.All(chunks, c => Assert.Equal(9, c.gameObject.layer));
		Assert.Equal(2, chunks.Select(c => c.sharedMesh.uv2[0].x).Distinct().Count());
		Assert.False(Physics.Raycast(Vector3.zero, Vector3.up, out _, 5, 1 << 9));
		// Two turns of the cave on, nothing of the start is left.
		Dino.enabled = false;
		Dino.transform.position = new Vector3(0, -177.7f, 177.7f);
		Run("");
		Thread.Sleep(2000);
		Run("");
		Assert.Empty(chunks.Intersect(Object.FindObjectsOfType<MeshCollider>()));
	}

	[Fact]
	public void Crystals () {
		Load(1, "wait 1", true);
		Assert.Contains(Object.FindObjectsOfType<MeshCollider>(), c => c.name == "Crystal" && c.transform.parent.name == "Chunk");
		Dinomove.maxSpeed = 30;
		Object.Instantiate(One<MarchingCubes>().crystal, Dino.transform.position + Vector3.forward * 2, Quaternion.identity);
		Run("wait 0.2");
		Assert.InRange(Dinomove.maxSpeed, 5.3f, 5.8f);
		Assert.Equal(4, Object.FindObjectsOfType<Rigidbody>().Count(r => r.velocity.magnitude > 0));
	}

	[Fact]
	public void Crash () {
		Load(1, "", true);
		while (Dino.transform.Find("PteranodonGame") != null && Time.timeSinceLevelLoad < 15) {
			Run("");
		}
		Assert.Equal(Mathf.Round(Time.timeSinceLevelLoad * 10) / 10, Dinomove.score);
		Assert.StartsWith("level 2  YOUR SCORE: " + Dinomove.score, Run("wait 1.1"));
		Assert.False(Dinomove.score > 10 || MarchingCubes.thread.IsAlive);
	}

	[Fact]
	public void Autopilot () {
		autopilot = true;
		Load(1, "", true);
		autopilot = false;
		Run("wait 12");
		Assert.NotNull(Dino.transform.Find("PteranodonGame"));
	}

	[Fact]
	public void ScoreScreen () {
		PlayerPrefs.DeleteAll();
		float[] scores = { 3, 9, 9, 1, 7, 5, 8, 2 };
		for (int i = 0; i < 8; i++) {
			PlayerPrefs.SetString("Name_" + i, "n" + i);
			PlayerPrefs.SetFloat("Score_" + i, scores[i]);
		}
		Dinomove.score = 12.3f;
		// Best first, a tie once, six at most.
		Assert.EndsWith("YOUR SCORE: 12.3\nn1: 9\nn6: 8\nn4: 7\nn5: 5\nn0: 3\nn7: 2\nname: n3  taken True  Submit True", Load(2, "type n3"));
		Assert.EndsWith("taken False  Submit False", Run("type "));
		Assert.False(Run("press Return").StartsWith("level 2") || PlayerPrefs.HasKey("Name_8"));
	}

	[Fact]
	public void Saving () {
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("Name_0", "ann");
		PlayerPrefs.SetFloat("Score_0", 50);
		Dinomove.score = 7;
		Load(2, "type bob;click Submit");
		Assert.StartsWith("level 0", Load(2, "type ann;press Return"));
		Assert.Equal(("bob", 7f, 7f, false), (PlayerPrefs.GetString("Name_1"), PlayerPrefs.GetFloat("Score_1"), PlayerPrefs.GetFloat("Score_0"), PlayerPrefs.HasKey("Name_2")));
		Load(2, "type _clear;click Submit");
		Assert.False(PlayerPrefs.HasKey("Name_0"));
	}
}
