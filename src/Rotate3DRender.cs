/*
 * Rotates the object about its local up axis when the mouse is dragged horizontally. While the
 * pointer is held, it keeps an RTT camera enabled, keyed by this instance's id.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Rotate3DRender : MonoBehaviour {
	private float ScreenWidth;
	private Vector3 PressPoint;
	private Quaternion startRotation;

	private float offsetRotation;
	public RectTransform MousePanel;

	public bool mousePressedinsideZone;

	private bool firstFrameDone = false;

	// Start is called before the first frame update
	private void Start() {
		StartCoroutine(RTT3DCameraUtil.Render1Frame());

		// Read only here, so a later window resize keeps the old width.
		ScreenWidth = Screen.width;
		firstFrameDone = true;
	}

	/// <summary>
	///     PointerListenerOneShotDisable event trigger
	/// </summary>
	public void PointerClicked() {
		mousePressedinsideZone = true;
		PressPoint = Input.mousePosition;
		startRotation = transform.rotation;
		RTT3DCameraUtil.EnableRTT3DCamera(GetInstanceID());
	}

	/// <summary>
	///     PointerListenerUp event trigger
	/// </summary>
	public void PointerUp() {
		mousePressedinsideZone = false;
		RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
	}

	/// <summary>
	///     Used from event trigger in editor
	/// </summary>
	public void PointerRotationCheck() {
		if (Input.GetMouseButton(0)) {
			var offsetDrag = Input.mousePosition - PressPoint;
			// A drag across the full screen width is one turn. With width 1920, a 480 pixel drag
			// right gives 90, applied as -90 degrees about the local up axis.
			offsetRotation = offsetDrag.x / ScreenWidth * 360;

			transform.rotation = startRotation * Quaternion.Euler(Vector3.up * -offsetRotation);
		}
	}

	private void OnEnable() {
		if (firstFrameDone) {
			StartCoroutine(RTT3DCameraUtil.Render1Frame());
		}
	}

	/// <summary>
	/// Releasing the camera on disable and destroy keeps it from staying enabled if the pointer-up
	/// event never arrives.
	/// </summary>
	private void OnDisable() {
		RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
	}

	private void OnDestroy() {
		RTT3DCameraUtil.DisableRTT3DCamera(GetInstanceID());
	}
}
