using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Jobs {
	static Dinomove Dino => Levels.One<Dinomove>();
	static MeshCollider[] Colliders => Object.FindObjectsOfType<MeshCollider>();

	static void Load (int level, bool autopilot = false) {
		MarchingCubes.running = false;
		MarchingCubes.thread?.Join();
		(Levels.autopilot, Application.quit) = (autopilot, false);
		Levels.Register();
		Application.LoadLevel(level);
		Levels.Frames(0.03f);
	}

	static void Press (KeyCode key) {
		Input.down.Add(key);
		Levels.Frames(0.02f);
	}

	// Frames until the terrain thread has built what the flyer sees.
	static MeshCollider[] Cave () {
		MeshCollider[] seen;
		do {
			Levels.Frames(0.02f);
			seen = Colliders;
			Thread.Sleep(500);
			Levels.Frames(0.02f);
		} while (seen.Length == 0 || !seen.SequenceEqual(Colliders));
		return seen;
	}

	[Fact]
	public void Menu () {
		Load(0);
		Levels.Click("Play");
		Press(KeyCode.Escape);
		Assert.True(Application.loadedLevel == 1 && Application.quit);
		Load(0);
		Levels.Click("Quit");
		Assert.True(Application.quit);
	}

	[Fact]
	public void Flight () {
		PlayerPrefs.DeleteAll();
		Load(1);
		Input.axes["Vertical"] = 1;
		Levels.Frames(1.5f);
		// Flipped without the pref, so the nose goes up: 75 degrees at the first rate, which rises.
		Assert.True(Dino.transform.TransformDirection(Vector3.forward).y > 0);
		Assert.InRange(Quaternion.Angle(Quaternion.identity, Dino.transform.rotation), 90, 110);
		Input.axes.Clear();
		Levels.Frames(1.5f);
		Assert.InRange(Dinomove.maxSpeed, 2.2f, 2.4f);
		Assert.Equal((2 - Dino.speed / 20, (Dino.speed - 30) / 100), (Dino.DinoAnim.GetFloat("Pitch"), Dino.GetComponent<AudioSource>().volume));
		Dinomove.maxSpeed = 1000;
		Levels.Frames(0.02f);
		Assert.Equal(60, Dino.speed);
	}

	[Fact]
	public void Music () {
		Load(1);
		Dinomove.maxSpeed = 30;
		Press(KeyCode.P);
		Levels.Frames(0.02f);
		Assert.True(Dino.music.isPlaying && !Dino.ambience.isPlaying);
		Assert.Equal(0.9f, Dino.music.pitch, 2);
		Press(KeyCode.P);
		Assert.True(!Dino.music.isPlaying && Dino.ambience.isPlaying);
	}

	[Fact]
	public void Hint () {
		Load(1);
		Levels.Frames(3);
		Assert.Equal(0.5f, Levels.One<ControlDisplay>().disp.color.a, 1);
		Levels.Frames(1.1f);
		Assert.Null(Levels.One<ControlDisplay>());
		Assert.InRange(Dinomove.maxSpeed, 5, 5.3f);
	}

	[Fact]
	public void Camera () {
		Load(1);
		Levels.Frames(3);
		var cam = Levels.One<UnityEngine.Camera>();
		Assert.Equal((50 + Dino.speed, cam.backgroundColor), (cam.fieldOfView, RenderSettings.fogColor));
		Assert.Equal(-3, cam.transform.position.z - Dino.transform.position.z, 1);
	}

	[Fact]
	public void Terrain () {
		Load(1);
		var chunks = Cave().Where(c => c.name == "Chunk").ToArray();
		Assert.All(chunks, c => Assert.True(c.gameObject.layer == 9 && c.sharedMesh.triangles.Length > 0));
		Assert.Equal(2, chunks.Select(c => c.sharedMesh.uv2[0].y).Distinct().Count());
		Assert.DoesNotContain(new[] { Vector3.forward, Vector3.up, -Vector3.up, new Vector3(1, 0, 0), new Vector3(-1, 0, 0) }, d => Physics.Raycast(Vector3.zero, d, out _, 5));
		// Two turns of the cave on, nothing of the start is left.
		Dino.enabled = false;
		Dino.transform.position = new Vector3(0, -177.7f, 177.7f);
		Assert.Empty(Cave().Intersect(chunks));
		MarchingCubes.running = false;
		Assert.True(MarchingCubes.thread.Join(5000));
	}

	[Fact]
	public void Crystals () {
		Load(1);
		Assert.Contains(Cave(), c => c.name == "Crystal" && c.transform.parent.name == "Chunk");
		Levels.Frames(1);
		Dinomove.maxSpeed = 30;
		var crystal = (GameObject)Object.Instantiate(Levels.One<MarchingCubes>().crystal, Dino.transform.position + Vector3.forward * 2, Quaternion.identity);
		Levels.Frames(0.2f);
		Assert.DoesNotContain(crystal.GetComponent<MeshCollider>(), Colliders);
		Assert.InRange(Dinomove.maxSpeed, 5.4f, 5.6f);
		Assert.Equal(4, Object.FindObjectsOfType<Rigidbody>().Count(r => r.velocity.magnitude > 0));
	}

	[Fact]
	public void Crash () {
		Load(1);
		Cave();
		var dino = Dino;
		while (dino.transform.Find("PteranodonGame") != null && Time.timeSinceLevelLoad < 15) {
			Levels.Frames(0.02f);
		}
		Assert.InRange(Dinomove.score, 5, 10);
		Assert.Equal(Mathf.Round(Time.timeSinceLevelLoad * 10) / 10, Dinomove.score);
		Assert.Equal((dino.crashClip, 2), (dino.GetComponent<AudioSource>().clip, Object.FindObjectsOfType<Rigidbody>().Count(r => r.angularVelocity.magnitude > 0)));
		Levels.Frames(1.1f);
		Assert.False(Application.loadedLevel != 2 || MarchingCubes.thread.IsAlive);
	}

	[Fact]
	public void Autopilot () {
		Load(1, true);
		Cave();
		Levels.Frames(12);
		Assert.NotNull(Dino.transform.Find("PteranodonGame"));
	}

	static Highscore Score (string name) {
		Load(2);
		Levels.One<Highscore>().nameField.text = name;
		Levels.Frames(0.02f);
		return Levels.One<Highscore>();
	}

	[Fact]
	public void ScoreScreen () {
		PlayerPrefs.DeleteAll();
		float[] scores = { 3, 9, 9, 1, 7, 5, 8, 2 };
		for (int i = 0; i < scores.Length; i++) {
			PlayerPrefs.SetString("Name_" + i, "n" + i);
			PlayerPrefs.SetFloat("Score_" + i, scores[i]);
		}
		Dinomove.score = 12.3f;
		var score = Score("n3");
		Assert.Equal("YOUR SCORE: 12.3", score.scoreDisp.text);
		// Best first, a tie once, six at most.
		Assert.Equal("n1: 9\nn6: 8\nn4: 7\nn5: 5\nn0: 3\nn7: 2", score.highScoreDisp.text);
		Assert.True(score.nameTaken.activeSelf && score.submitButton.interactable);
		score.nameField.text = "";
		Press(KeyCode.Return);
		Assert.False(score.nameTaken.activeSelf || score.submitButton.interactable || PlayerPrefs.HasKey("Name_8"));
		Assert.Equal(0, Application.loadedLevel);
	}

	[Fact]
	public void Saving () {
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("Name_0", "ann");
		PlayerPrefs.SetFloat("Score_0", 50);
		Dinomove.score = 7;
		Score("bob");
		Levels.Click("Submit");
		Score("ann");
		Press(KeyCode.Return);
		Assert.Equal(("bob", 7f, 7f, 0), (PlayerPrefs.GetString("Name_1"), PlayerPrefs.GetFloat("Score_1"), PlayerPrefs.GetFloat("Score_0"), Application.loadedLevel));
		Assert.False(PlayerPrefs.HasKey("Name_2"));
		Score("_clear");
		Levels.Click("Submit");
		Assert.False(PlayerPrefs.HasKey("Name_0"));
	}
}
