/*
 * Trails the camera behind a target and widens its field of view as the linked mover speeds up.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CamFollow : MonoBehaviour {

	public Transform lookTarget;
	public Dinomove mover;

	Vector3 displaceVector = Vector3.zero; 
	Vector3 upVector = Vector3.zero;
	Camera cam;
	VignetteAndChromaticAberration fx;

	void Start () {
		// The fog takes the camera's background colour, so distant geometry fades into the
		// backdrop.
		RenderSettings.fogColor = GetComponent<Camera>().backgroundColor;
		cam = GetComponent<Camera> ();
		fx = GetComponent<VignetteAndChromaticAberration> ();
	}

	void Update () {
		cam.fieldOfView = 50 + mover.speed;
	}

	void LateUpdate () {
		// Each frame closes 5% of the gap to a point three units behind the target, so the camera
		// follows turns smoothly instead of snapping.
		displaceVector = Vector3.Lerp (displaceVector, lookTarget.TransformDirection(Vector3.forward) * -3, 0.05f);
		upVector = Vector3.Lerp (upVector, lookTarget.TransformDirection (Vector3.up), 0.05f);

		transform.position = lookTarget.position + displaceVector;

		transform.LookAt (lookTarget, upVector);
	}
}
