/*
 * Plays levels through the text commands in Levels and checks the returned status and the saved
 * prefs. The tests share static state (the scene list, Input, PlayerPrefs and the terrain thread),
 * so parallel running is off and each test starts through Load.
 */
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using static Levels;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests {
	static Dinomove Dino => One<Dinomove>();

	// A fresh level, its cave if asked, then the commands.
	static string Load (int level, string commands = "", bool cave = false) {
		// Stops the previous level's terrain thread and waits for it to exit, and clears quit so
		// Run's frame loop is not cut short.
		MarchingCubes.running = Application.quit = false;
		MarchingCubes.thread?.Join();
		Input.axes.Clear();
		Application.LoadLevel(level);
		// This runs two frames: the first builds the level, the second runs every Start and
		// Update.
		Run("wait 0.03");
		// Each empty command runs a frame, in which MarchingCubes moves built chunks from its
		// worker into the scene.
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
		Assert.Contains("speed 2.1  maxSpeed 2.3", Load(1, "hold Vertical 1;wait 3"));
		Assert.True(Dino.transform.position.y > 0);
	}

	[Fact]
	public void Music () {
		Assert.True(Load(1, "press P;").EndsWith("music True") && Dino.music.pitch > 0.5f);
	}

	[Fact]
	public void Hint () {
		Assert.Matches("maxSpeed 5.2 .* hint gone", Load(1, "wait 4.1"));
	}

	[Fact]
	public void Camera () {
		Load(1, "wait 3");
		var cam = One<UnityEngine.Camera>();
		Assert.Equal((50 + Dino.speed, cam.backgroundColor), (cam.fieldOfView, RenderSettings.fogColor));
	}

	[Fact]
	public void Terrain () {
		Load(1, "", true);
		// The cave tube has radius 8 around the origin, so the first layer-9 chunk face straight
		// up lies near 8 units, inside the limit of 9.
		Assert.True(Physics.Raycast(Vector3.zero, Vector3.up, out var hit, 9, 1 << 9) && hit.distance > 5);
	}

	[Fact]
	public void Crystals () {
		Assert.Matches("crystals [1-9]", Load(1, "wait 1", true));
		Dinomove.maxSpeed = 30;
		Object.Instantiate(One<MarchingCubes>().crystal, Dino.transform.position + Vector3.forward * 2, Quaternion.identity);
		Assert.Matches("maxSpeed 5.[3-7]", Run("wait 0.2"));
	}

	[Fact]
	public void Crash () {
		Assert.Matches("^level 2  YOUR SCORE: [4-9](\\.[0-9])?\\n", Load(1, "wait 11", true));
		Assert.False(MarchingCubes.thread.IsAlive);
	}

	[Fact]
	public void Autopilot () {
		// No ray hits: the heading holds.
		Load(1);
		(Dino.autopilot, Dino.transform.position) = (true, Vector3.up * 500);
		Run("wait 1");
		Assert.True(Quaternion.Angle(Quaternion.identity, Dino.transform.rotation) < 1);
		// The static flag reaches the Dinomove only through Flight, so it is set before Load and
		// cleared afterwards.
		autopilot = true;
		Load(1, "wait 12", true);
		autopilot = false;
		Assert.NotNull(Dino.transform.Find("PteranodonGame"));
	}

	[Fact]
	public void ScoreScreen () {
		PlayerPrefs.DeleteAll();
		for (int i = 0; i < 8; i++) {
			PlayerPrefs.SetString("Name_" + i, "n" + i);
			// i / 2 is integer division, giving the scores 9, 9, 8, 8, 7, 7, 6, 6.
			PlayerPrefs.SetFloat("Score_" + i, 9 - i / 2);
		}
		// Best first, a tie once, six lines at most.
		Assert.EndsWith("n0: 9\nn2: 8\nn4: 7\nn6: 6\n: 0\n: 0\nname: n3  taken True  Submit True", Load(2, "type n3"));
		Assert.EndsWith("taken False  Submit False", Run("type "));
		Assert.False(Run("press Return").StartsWith("level 2") || PlayerPrefs.HasKey("Name_8"));
	}

	[Fact]
	public void Saving () {
		PlayerPrefs.DeleteAll();
		Dinomove.score = 50;
		Load(2, "type ann;click Submit");
		Dinomove.score = 7;
		Load(2, "type bob;click Submit");
		Assert.StartsWith("level 0", Load(2, "type ann;press Return"));
		Assert.Equal(("bob", 7f, 7f, false), (PlayerPrefs.GetString("Name_1"), PlayerPrefs.GetFloat("Score_1"), PlayerPrefs.GetFloat("Score_0"), PlayerPrefs.HasKey("Name_2")));
		Load(2, "type _clear;click Submit");
		Assert.False(PlayerPrefs.HasKey("Name_0"));
	}
}
