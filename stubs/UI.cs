// Stand-in for Unity's UI and image effects.
namespace UnityEngine.UI {
	public class Image : Behaviour { public Color color = new(1, 1, 1); }
	public class Text : Behaviour { public string text = ""; public Color color = new(1, 1, 1); }
	/// <summary>
	/// onClick is a single delegate here, not Unity's event list.
	/// </summary>
	public class Button : Behaviour { public bool interactable = true; public System.Action onClick; }
}

namespace UnityStandardAssets.ImageEffects {
	public class VignetteAndChromaticAberration : UnityEngine.MonoBehaviour { }
}
