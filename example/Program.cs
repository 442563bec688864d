// The start: the Unity host's part, with blank art.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds each scene from code out of bare components and runs the game one text command at a time,
/// returning a status line after each command.
/// </summary>
public static class Levels {
	/// <summary>
	/// autopilot is copied into each Dinomove that Flight creates. paced makes every frame in Run
	/// sleep 16 ms.
	/// </summary>
	public static bool autopilot, paced;

	/// <summary>
	/// The array order gives the level numbers: 0 is the menu, 1 is flight and 2 is the score
	/// screen. These are the numbers LoadLevel and the Play button use.
	/// </summary>
	static Levels () => Application.levels = new System.Action[] { Menu, Flight, Score };

	// Prefabs are inactive objects.
	static T Add<T> (string name, Component parent = null, bool active = true) where T : Component, new() {
		var g = new GameObject (name);
		g.transform.parent = parent?.transform;
		g.SetActive (active);
		return g.AddComponent<T> ();
	}

	public static void Menu () {
		var load = Add<LoadLevel> ("Menu");
		(load.level, Add<Button> ("Play").onClick, Add<Button> ("Quit").onClick) = (1, load.Load, load.Quit);
	}

	public static void Flight () {
		var dino = Add<Dinomove> ("Dino");
		(dino.autopilot, dino.music, dino.ambience) = (autopilot, Add<AudioSource> ("Music"), Add<AudioSource> ("Ambience"));
		dino.gameObject.AddComponent<AudioSource> ();
		dino.DinoAnim = Add<Animator> ("PteranodonGame", dino);
		var broken = Add<MeshFilter> ("BrokenCrystal", null, false);
		// The broken-crystal prefab holds four shards at random offsets within a unit radius.
		for (int i = 0; i < 4; i++) {
			Add<Rigidbody> ("Shard", broken).transform.localPosition = Random.insideUnitSphere;
		}
		dino.brokenCrystal = broken.gameObject;
		var follow = Add<CamFollow> ("Camera");
		(follow.lookTarget, follow.mover) = (dino.transform, dino);
		follow.gameObject.AddComponent<Camera> ().backgroundColor = new Color (0.1f, 0.1f, 0.2f);
		follow.gameObject.AddComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration> ();
		Add<ControlDisplay> ("Controls").disp = Add<Image> ("Hint");
		// The crystal prefab gets a one-triangle collider so raycasts can hit it. It stays
		// inactive, so Count("Crystal") sees only its clones.
		var crystal = Add<MeshCollider> ("Crystal", null, false);
		crystal.sharedMesh = new Mesh { vertices = new[] { new Vector3 (-1, -1, 0), new Vector3 (1, -1, 0), Vector3.up }, triangles = new[] { 0, 1, 2 } };
		var terrain = Add<MarchingCubes> ("Terrain");
		(terrain.player, terrain.material, terrain.crystal) = (dino.transform, new Material (), crystal.gameObject);
		Add<LoadLevel> ("Level");
	}

	public static void Score () {
		var score = Add<Highscore> ("Highscore");
		(score.scoreDisp, score.highScoreDisp, score.nameField, score.submitText, score.nameTaken) = (Add<Text> ("Score"), Add<Text> ("Highscores"), Add<Text> ("Name"), Add<Text> ("SubmitText"), new GameObject ("NameTaken"));
		(score.submitButton = Add<Button> ("Submit")).onClick = score.SubmitName;
		Add<LoadLevel> ("Level");
	}

	/// <summary>
	/// Only active objects are searched, and the result is null when none is found.
	/// </summary>
	public static T One<T> () => Object.FindObjectsOfType<T> ().FirstOrDefault ();
	public static int Count (string name) => Object.FindObjectsOfType<MeshCollider> ().Count (c => c.name == name);

	/// <summary>
	/// "hold Vertical 1" sets the axis named before the last space to the number after it, and the
	/// axis stays held until set again. "press" marks a key down for one frame. "type" fills the
	/// score screen's name field. "click" calls an interactable button found by name.
	/// </summary>
	public static string Run (string line) {
		string command = line.Split (' ')[0], rest = line.Substring (command.Length).Trim ();
		if (command == "hold") {
			Input.axes[rest[..rest.LastIndexOf (' ')]] = float.Parse (rest[rest.LastIndexOf (' ')..]);
		} else if (command == "press") {
			Input.down.Add (System.Enum.Parse<KeyCode> (rest));
		} else if (command == "type") {
			One<Highscore> ()?.nameField.text = rest;
		} else if (command == "click") {
			Object.FindObjectsOfType<Button> ().FirstOrDefault (b => b.name == rest && b.interactable)?.onClick ();
		}
		// "wait s" runs s times 60 frames and any other line runs one frame. For example, "wait
		// 0.03" gives 1.8, so two frames run. Quitting ends the loop early.
		for (int i = 0; i < (command == "wait" ? float.Parse (rest) * 60 : 1) && !Application.quit; i++) {
			Application.Frame ();
			System.Threading.Thread.Sleep (paced ? 16 : 0);
		}
		// The status shows flight values when a Dinomove exists, the menu's buttons when neither a
		// Dinomove nor a Highscore does, and otherwise the score screen's texts.
		var (dino, score, hint) = (One<Dinomove> (), One<Highscore> (), One<ControlDisplay> ());
		return $"level {Application.loadedLevel}  " + (dino != null ? $"time {Time.timeSinceLevelLoad:0.0}  speed {dino.speed:0.0}  maxSpeed {Dinomove.maxSpeed:0.0}  position {dino.transform.position}  fov {One<Camera> ().fieldOfView:0}  chunks {Count ("Chunk")}  crystals {Count ("Crystal")}  hint {hint?.disp.color.a.ToString ("0.00") ?? "gone"}  music {dino.music.isPlaying}"
			: score == null ? "menu: Play  Quit" : $"{score.scoreDisp.text}\n{score.highScoreDisp.text}\nname: {score.nameField.text}  taken {score.nameTaken.activeSelf}  Submit {score.submitButton.interactable}");
	}

	static void Main (string[] args) {
		(autopilot, paced) = (args.Contains ("--autopilot"), true);
		// This only sets the pending level. The first Run, given the empty first line, builds it
		// at the end of its frame.
		Application.LoadLevel (0);
		for (string line = ""; !Application.quit && line != null; line = System.Console.ReadLine ()) {
			System.Console.WriteLine (Run (line));
		}
	}
}
