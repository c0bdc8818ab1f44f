/*
 * Controls a 3D pedal model shown through a render-to-texture camera. It places the model at a
 * base or fixed pose with the matching scene light and scrubs the clutch, brake and throttle
 * animations to a 0 to 1 press depth. It also shifts the model holder when the current pedal has
 * no clutch. Clutch state is polled every frame from MediatorPedalsMaster.CurrentPedal and applied
 * only on change. Each visible change starts RTT3DCameraUtil.Render1Frame so the rendered image
 * updates.
 */
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable StringLiteralTypo

public class ModelHandlerPedals : MonoBehaviour {
	public Transform baseTransform;
	public Transform fixedTransform;
	public Transform pedal3DRenderHolderTransform;
	public Transform pedalModelTransform;
	public Transform PedalModelHolderTransform;
	public Transform PedalModelHolderTransformIfNoClutch;
	public Transform pedalModelHolderDefaultPosition;

	public Animation clutchAnimation;
	public Animation brakeAnimation;
	public Animation speederAnimation;

	public GameObject clutchModel;
	public GameObject shadowBlobDefault;
	public GameObject shadowBlobNoClutch;

	public GameObject sceneLightBase;
	public GameObject sceneLightFixed;

	public ReflectionProbe baseLighting;
	public ReflectionProbe fixedLighting;

	public float test;
	public bool enableTest;

	public bool testDirection = true;
	private bool clutchEnabled = true;

	private bool firstRun = true;

	// Start is called before the first frame update
	private void Start() {
		// The default holder position must be stored before the clutch check. That check may move
		// the holder to the no-clutch position, and this stored one is needed to move it back.
		pedalModelHolderDefaultPosition.position = PedalModelHolderTransform.position;

		CheckIfClutchExists();
	}

	public void MoveToBaseTransform() {
		// Both pose methods show the holder and start a render before moving. The light swap
		// leaves one of the two scene lights active.
		PedalModelSetActive(true);
		pedalModelTransform.position = baseTransform.position;
		pedalModelTransform.rotation = baseTransform.rotation;

		sceneLightBase.SetActive(true);
		sceneLightFixed.SetActive(false);
    }

	public void MoveToFixedTransform() {
		PedalModelSetActive(true);
		pedalModelTransform.position = fixedTransform.position;
		pedalModelTransform.rotation = fixedTransform.rotation;

		sceneLightBase.SetActive(false);
		sceneLightFixed.SetActive(true);
    }

	public void PedalModelSetActive(bool state) {
		//Only render and toggle when the model and its render holder are visible
		if (!pedalModelTransform.gameObject.activeSelf || !pedal3DRenderHolderTransform.gameObject.activeSelf) {
			return;
		}

		StartCoroutine(RTT3DCameraUtil.Render1Frame());

		//Hides pedal if state false
		PedalModelHolderTransform.gameObject.SetActive(state);
	}

	/// <summary>
	/// A pedal pin outside the three cases changes no animation but still starts a render.
	/// </summary>
	public void SetPedalAnimationScale(float scale, PedalPin pedalPin) {
		//https://docs.unity3d.com/ScriptReference/AnimationState-normalizedTime.html
		//https://forum.unity.com/threads/is-there-a-way-to-scrub-an-animation-in-editmode.711238/
		//https://forum.unity.com/threads/clamping-an-animation-to-a-loop.366345/
		//https://answers.unity.com/questions/1043964/set-animation-frame-in-editor.html
		//https://answers.unity.com/questions/1113148/animation-clip-speed-to-scale-not-equal-time-howev.html

		switch (pedalPin) {
			case PedalPin.Throttle:
				SetThrottleAnimationScale(scale);
				break;
			case PedalPin.Brake:
				SetBrakeAnimationScale(scale);
				break;
			case PedalPin.Clutch:
				SetClutchAnimationScale(scale);
				break;
		}

		//Below not needed if internal and automatic render director is used for rendering pedals. External code like in VncHidClient calls the manual SetPedalAnimationScale
		//Where it also runs "StartCoroutine(RTT3DCameraUtil.Render1Frame());"
		//So without this internal render below, external manual renders on external calls
		StartCoroutine(RTT3DCameraUtil.Render1Frame());
	}

	private void OnEnable() {
		// OnEnable runs before Start on the first enable, so that call is skipped and Start does
		// the clutch check. Later re-enables re-check it.
		if (firstRun) {
			firstRun = false;
			return;
		}

		CheckIfClutchExists();
	}

	private void CheckIfClutchExists() {
		if (MediatorPedalsMaster.CurrentPedal == null) {
			return;
		}

		// Does not update clutchEnabled, so the Update poll keeps comparing against its own cached
		// value.
		ClutchModelEnabled(MediatorPedalsMaster.CurrentPedal.ClutchConnected);
	}

	private void SetClutchAnimationScale(float scale) {
		// Clamps to the clip's range, e.g. 1.3 becomes 1 (end of the clip) and -0.2 becomes 0. The
		// brake and throttle setters do the same.
		if (scale > 1f) {
			scale = 1;
		}else if (scale < 0) {
			scale = 0;
		}
		
		foreach (AnimationState state in clutchAnimation) {
			// Setting normalizedTime with speed 0 freezes the clip at that point, and Play then
			// applies the pose.
			state.normalizedTime = scale;
			state.speed = 0;
		}
		
		clutchAnimation.Play();
	}

	private void SetBrakeAnimationScale(float scale) {
		if (scale > 1f) {
			scale = 1;
		}else if (scale < 0) {
			scale = 0;
		}
		
		foreach (AnimationState state in brakeAnimation) {
			state.normalizedTime = scale;
			state.speed = 0;
		}
		
		brakeAnimation.Play();
	}

	private void SetThrottleAnimationScale(float scale) {
		if (scale > 1f) {
			scale = 1;
		}else if (scale < 0) {
			scale = 0;
		}
		
		foreach (AnimationState state in speederAnimation) {
			state.normalizedTime = scale;
			state.speed = 0;
		}
		
		speederAnimation.Play();
	}

	//test == dev only
	private void PedalAnimationScaleTesting() {
		// Moves test by 0.01 per frame and flips direction once it passes 1 or drops below 0, so
		// it overshoots by one step. The setters clamp it.
		if (testDirection) {
			test += 0.01f;
		}else {
			test -= 0.01f;
		}

		if (test > 1f) {
			testDirection = !testDirection;
		}else if (test < 0) {
			testDirection = !testDirection;
		}

		SetClutchAnimationScale(test);
		SetBrakeAnimationScale(test);
		SetThrottleAnimationScale(test);
	}

	// Update is called once per frame
	private void Update() {
		if (enableTest) {
			PedalAnimationScaleTesting();
		}

		CheckClutchEnabled();
	}

	// ######################################

	// ############ CLUTCH ##################

	// ######################################

	private void CheckClutchEnabled() {
		if (MediatorPedalsMaster.CurrentPedal == null) {
			return;
		}

		// clutchEnabled starts true, so a pedal without a clutch causes one change on the first
		// poll.
		if (clutchEnabled == MediatorPedalsMaster.CurrentPedal.ClutchConnected)
			return;

		clutchEnabled = MediatorPedalsMaster.CurrentPedal.ClutchConnected;
		ClutchModelEnabled(clutchEnabled);
	}

	/// <summary>
	///     Enables or disables clutch model rendering
	/// </summary>
	private void ClutchModelEnabled(bool state) {
		// With a clutch, the holder returns to the stored default position. Without one, it moves
		// to the no-clutch anchor, and the shadow blob is swapped to match.
		if (state) {
			PedalModelHolderTransform.position = pedalModelHolderDefaultPosition.position;
			clutchModel.SetActive(true);
			shadowBlobDefault.SetActive(true);
			shadowBlobNoClutch.SetActive(false);
		}
		else {
			PedalModelHolderTransform.position = PedalModelHolderTransformIfNoClutch.position;
			clutchModel.SetActive(false);
			shadowBlobDefault.SetActive(false);
			shadowBlobNoClutch.SetActive(true);
		}

		StartCoroutine(RTT3DCameraUtil.Render1Frame());
	}
}
