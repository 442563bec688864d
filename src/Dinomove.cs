/*
 * Flies the player forward at a speed that keeps rising, steering from input or from a
 * ray-sampling autopilot. maxSpeed and score are static, so other scripts share them. Start zeroes
 * maxSpeed, and touching a trigger either resets it or, for a chunk, ends the run. Die scatters
 * the model's parts and records the score, and one second later Reload joins the MarchingCubes
 * thread and loads scene 2.
 */
using UnityEngine;

public class Dinomove : MonoBehaviour {

	public const float baseSpeed = 5;
	public static float maxSpeed = baseSpeed;
	public static float score = 0;
	public float speed = 0;
	public Animator DinoAnim;
	public GameObject brokenCrystal;
	float turnSpeed = 50;
	AudioSource audio;
	int inverted = 1;

	public AudioClip crashClip;
	bool flying = true;

	public AudioSource music, ambience;
	bool musicOn = false;

	public bool autopilot;

	Vector3 bestRotation = Vector3.zero;

	void Start () {
		Cursor.visible = false;
		audio = GetComponent<AudioSource> ();
		maxSpeed = 0;
		// A stored value of 1 keeps vertical input as is, and any other value, including no stored
		// key, flips it.
		inverted = PlayerPrefs.GetInt ("inverted") == 1 ? 1 : -1;
	}
	
	void Update () {
		if (!flying) {
			return;
		}

		if (musicOn) {
			// Music pitch rises with maxSpeed, so a maxSpeed of 30 gives a pitch of 0.9.
			music.pitch = 0.5f + maxSpeed / 75;
		}

		if (Input.GetKeyDown (KeyCode.P)) {
			musicOn = !musicOn;

			if(musicOn) {
				music.Play();
				ambience.Pause();
			}
			else {
				music.Pause();
				ambience.Play();
			}
		}

		// The acceleration grows with the time since load, so maxSpeed climbs roughly with the
		// square of elapsed time.
		maxSpeed += Time.deltaTime * Time.timeSinceLevelLoad * 0.5f;

		transform.Translate (0, 0, maxSpeed * Time.deltaTime);

		// Turning scales with log10(speed + 10), which is 1 at speed 0 and about 1.85 at the cap
		// of 60.
		transform.Rotate (new Vector3 (Input.GetAxis ("Vertical") * inverted, Input.GetAxis ("Horizontal"), Input.GetAxis ("Joystick Rotation")) * Mathf.Log10 (speed + 10) * Time.deltaTime * turnSpeed);

		// speed closes 10% of its gap to maxSpeed each frame and never exceeds 60.
		speed = Mathf.Min(Mathf.Lerp (speed, maxSpeed, 0.1f), 60);

		// A speed of 20 gives the animator a Pitch of 1, and a speed of 40 gives 0.
		DinoAnim.SetFloat ("Pitch", 2 - speed / 20);

		if (Input.GetButton ("Vertical") || Input.GetButton("Horizontal")) {
			// Holding a steering button ramps turnSpeed up by 20 per second to at most 150, and
			// releasing it resets turnSpeed to 50.
			turnSpeed = Mathf.Min (turnSpeed + Time.deltaTime * 20, 150);
		} else {
			turnSpeed = 50;
		}

		audio.volume = (speed - 30) / 100;

		if (autopilot) {
			RaycastHit hit = new RaycastHit ();

			LayerMask mask = 1 << 9;
			float maxAmt = 1000;

			hit.distance = maxAmt;

			int samples = 200;

			float bestScore = 0;
			float worstScore = maxAmt;

			Vector3 bestAngle = Vector3.zero;
			Vector3 worstAngle = Vector3.zero;

			// Scores 200 random directions, each up to 45 degrees off forward on both axes, by how
			// far a ray travels before hitting layer 9, to a limit of 1000.
			for (int i=0;i<samples; i++) {
				float x = Random.Range (-1.0f, 1.0f);
				float y = Random.Range (-1.0f, 1.0f);

				Vector3 pointAngle = transform.TransformDirection (new Vector3 (x, y, 1));

				Physics.Raycast (transform.position, pointAngle, out hit, maxAmt, mask);

				float directionScore = Mathf.Min (maxAmt, hit.collider != null ? hit.distance : maxAmt);

				// A second ray tests every layer. A hit more than one unit closer adds a
				// speed-based bonus, so speed 20 with a hit at 30 adds (80 - 30) * 2 = 100.
				Physics.Raycast (transform.position, pointAngle, out hit, maxAmt);

				if(hit.collider != null && hit.distance < directionScore - 1) {
					directionScore += Mathf.Max(0, speed*4 - hit.distance)*2;
				}

				if(directionScore > bestScore) {
					bestScore = directionScore;
					bestAngle = pointAngle;
				}

				if(directionScore < worstScore) {
					worstScore = directionScore;
					worstAngle = pointAngle;
				}
			}

			// The turn rate is 150 degrees per second in radians, scaled by how close the worst
			// direction is, so a worst score of 250 gives three quarters of the full rate.
			float rotateAmount = (150 / 360f * 2 * Mathf.PI) * (maxAmt-worstScore)/maxAmt * Time.deltaTime;

			Quaternion bankAmount = DinoAnim.transform.rotation;

			Vector3 newLookAngle = Vector3.zero;

			// When the worst direction is nearer than half the speed, the flyer turns away from
			// it; otherwise it turns toward the best direction.
			if(worstScore < speed/2) {
				newLookAngle = Vector3.RotateTowards(transform.TransformDirection(Vector3.forward), -worstAngle, rotateAmount, float.PositiveInfinity);
			} else {
				// With a factor of 1, this takes bestAngle outright.
				bestRotation = Vector3.Slerp (bestRotation, bestAngle, 1);

				newLookAngle = Vector3.RotateTowards(transform.TransformDirection(Vector3.forward), bestRotation, rotateAmount, float.PositiveInfinity);
			}

			Quaternion newRotation = Quaternion.LookRotation(newLookAngle, transform.TransformDirection(Vector3.up));

			transform.rotation = newRotation;

			Quaternion tilted = Quaternion.LookRotation (transform.TransformDirection (Vector3.left), transform.TransformDirection (Vector3.up));

			// The model banks by easing 10% per frame toward a rotation that faces the flyer's
			// left.
			DinoAnim.transform.rotation = Quaternion.Slerp(bankAmount, tilted, 0.1f);
		}
	}
	void OnTriggerStay(Collider other) {
		if (!flying) {
			return;
		}
		// A trigger named Chunk ends the run, and any other trigger is replaced by the broken
		// crystal prefab.
		if (other.name == "Chunk") {
			Die();
			return;
		}
		// maxSpeed is set to 5 plus 0.4 per elapsed second, giving 21 at 40 seconds, which can
		// lower it below its accumulated value.
		maxSpeed = baseSpeed + Time.timeSinceLevelLoad * 0.4f;
		other.transform.parent = null;

		GameObject crystal = Instantiate (brokenCrystal, other.transform.position, other.transform.rotation) as GameObject;
		crystal.transform.localScale = other.transform.localScale;
		crystal.transform.Rotate (90, 0, 0);

		Destroy (other.gameObject);
		foreach (Rigidbody c in crystal.transform.GetComponentsInChildren<Rigidbody>()) {
			// The pieces are pushed away from the flyer with a force that grows with speed.
			c.AddExplosionForce(50 * speed, transform.position, 30);
		}
	}

	void Die() {
		Transform mannequin = transform.Find ("PteranodonGame");

		mannequin.GetComponent<Animator> ().enabled = false;
		
		flying = false;
		
		// The search includes the mannequin itself, so it is detached and given a body as well.
		foreach (Transform child in mannequin.GetComponentsInChildren<Transform>()) {
			child.SetParent(null);
			
			child.gameObject.AddComponent<MeshCollider>();
			
			Rigidbody childBody = child.gameObject.AddComponent<Rigidbody>();
			
			// Gravity is off, so the parts drift instead of falling.
			childBody.useGravity = false;
			
			childBody.AddExplosionForce(speed*5, transform.position + transform.TransformDirection(Vector3.forward * 0.5f), 10);
			
			childBody.AddTorque(Random.insideUnitSphere * 500);
		}
		
		// The score is the seconds survived, rounded to one decimal, so 12.34 becomes 12.3.
		score = Mathf.Round (Time.timeSinceLevelLoad * 10) / 10;
		
		Invoke ("Reload", 1);
		
		AudioSource source = GetComponent<AudioSource>();
		
		source.volume = 0.5f;
		source.clip = crashClip;
		source.Play ();
	}

	void Reload() {
		Cursor.visible = true;
		MarchingCubes.running = false;
		// Joining waits for MarchingCubes.thread to finish before the scene is replaced.
		MarchingCubes.thread.Join ();
		Application.LoadLevel (2);
	}
}
