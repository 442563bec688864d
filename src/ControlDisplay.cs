using UnityEngine;
using UnityEngine.UI;

public class ControlDisplay : MonoBehaviour {

	public Image disp;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// After two seconds the hint fades at 0.5 alpha per second, so full opacity is gone about
		// two seconds later.
		if (Time.timeSinceLevelLoad > 2) {
			Color color = disp.color;
			color.a -= Time.deltaTime * 0.5f;
			disp.color = color;

			if(disp.color.a <= 0) {
				Dinomove.maxSpeed = Dinomove.baseSpeed;
				Destroy(disp.gameObject);
				Destroy(this);
			}
		}
	}
}
