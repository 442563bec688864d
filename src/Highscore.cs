/*
 * Shows the last run's score and a ranked table of saved scores, and saves a name with the score.
 * Entries are numbered Name_ and Score_ pairs in PlayerPrefs, read from index 0 up to the first
 * missing index. n counts the entries, and a new name is written at index n. Submitting, or
 * pressing Enter with an empty name, loads scene 0.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Highscore : MonoBehaviour {

	Dictionary<string, float> scores = new Dictionary<string, float>();

	const int scoresToDisplay = 6;

	int n = 0;

	public Text scoreDisp, highScoreDisp, nameField;
	public GameObject nameTaken;

	public Button submitButton;
	public Text submitText;

	Color enabledColor, disabledColor;

	void Start () {
		enabledColor = submitText.color;

		disabledColor = enabledColor;
		disabledColor.a = 0.2f;

		scoreDisp.text = "YOUR SCORE: " + Dinomove.score;

		n = 0;

		while (PlayerPrefs.HasKey("Name_" + n)) {
			// If a name appears at several indices, the later index's score wins in the
			// dictionary.
			scores[PlayerPrefs.GetString("Name_" + n)] = PlayerPrefs.GetFloat("Score_" + n);
			n++;
		}

		string text = string.Empty;

		float last = float.PositiveInfinity;

		// Each pass picks the highest score strictly below the previous one, up to six rows. Tied
		// scores show a single name, and scores of 0 or less are never picked.
		for (int ix=0; ix<n && ix < scoresToDisplay; ix++) {
			float max = 0;

			string name = string.Empty;

			foreach(var s in scores.Keys) {
				float score = scores[s];

				if(score > max && score < last) {
					max = score;
					name = s;
				}
			}

			last = max;

			text += name + ": " + max;
			// The sixth row gets no trailing newline.
			if(ix <5) {
				text += "\n";
			}
		}

		highScoreDisp.text = text;
	}

	public void Update() {
		// A warning shows while the typed name already has a saved score.
		nameTaken.SetActive (scores.ContainsKey (nameField.text));

		if (nameField.text == string.Empty) {
			submitText.color = disabledColor;
			submitButton.interactable = false;

			if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
				Application.LoadLevel (0);
			}
		} else {
			submitText.color = enabledColor;
			submitButton.interactable = true;

			if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
				SubmitName();
			}
		}
	}

	public void SubmitName() {
		// The name _clear wipes all saved preferences instead of saving a score.
		if (nameField.text == "_clear") {
			PlayerPrefs.DeleteAll ();
			Application.LoadLevel(0);
			return;
		}

		for(int ix=0; ix<n; ix++){

			// An existing name has its score replaced, even when the new score is lower.
			if(PlayerPrefs.GetString("Name_" + ix) == nameField.text) {
				PlayerPrefs.SetFloat("Score_" + ix, Dinomove.score);
				Application.LoadLevel(0);
				return;
			}
		}

		PlayerPrefs.SetString ("Name_" + n, nameField.text);
		PlayerPrefs.SetFloat ("Score_" + n, Dinomove.score);

		Application.LoadLevel (0);
	}
}
