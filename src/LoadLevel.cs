/*
 * Button hooks that load the scene set in level or quit the application, and Escape quits from any
 * scene using this script.
 */
using UnityEngine;

public class LoadLevel : MonoBehaviour {

	public int level;

	void Update() {
		if (Input.GetKeyDown (KeyCode.Escape)) {
			Application.Quit();
		}
	}

	public void Load () {
		Application.LoadLevel (level);
	}

	public void Quit() {
		Application.Quit ();
	}
}
