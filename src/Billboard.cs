using UnityEngine;

/// <summary>
/// Turns this object toward cam in LateUpdate, after objects have moved in Update. Locked axes keep
/// their Euler angle from before the turn.
/// </summary>
public class Billboard : MonoBehaviour {
	public Transform cam;
	private Vector3 tempEuler;
	private Vector3 tempEulerLookAt;
	private Vector3 tempEulerNewPos;

	public bool
		lockX, lockY, lockZ; //Check if any axis of rotation should maintain its Euler angle, along with its local offset

	public bool
		UseLocalSpace; //Use local space instead of global space for Euler angles (prevents rotation relative to parent object)

	private float tempEulerNewPosX;
	private float tempEulerNewPosY;
	private float tempEulerNewPosZ;

	public bool visibilityCheck;

	//Raycasted via Physics
	private RaycastHit hit;

	private void Start() {
		if (cam == null && Camera.main != null) {
			cam = Camera.main.gameObject.transform;
		}
	}

	private void LateUpdate() {
		if (cam == null) {
			// Disabling itself means the warning is logged only once instead of every frame.
			enabled = false;
			Debug.LogWarning("Billboard couldn't find camera. Did you forget to set it?");
			return;
		}

		// With visibilityCheck, when something other than the camera blocks the line, forward is
		// set to point from the camera toward this object and the locks are ignored.
		if (visibilityCheck && Physics.Linecast(transform.position, cam.position, out hit))
			if (hit.transform.gameObject.GetInstanceID() != cam.gameObject.GetInstanceID()) {
				transform.rotation = Quaternion.LookRotation(transform.position - cam.position);
				return; //Don't execute old code once we find something
			}

		if (!lockX && !lockY && !lockZ) {
			//No locking/maintaining local rotation checked, carry on as normal
			transform.LookAt(cam);
		}
		else {
			//Lock/maintain local rotation checked, we have more work to do...
			if (UseLocalSpace) {
				//Apply local rotation settings instead of global rotation settings...
				tempEuler = transform.localEulerAngles;
			}
			else {
				//Use global rotation settings (as always)...
				tempEuler = transform.eulerAngles;
			}

			// LookAt has to sit between the two reads. The first keeps the angles before turning,
			// the second the turned ones, and each axis takes one of them.
			transform.LookAt(cam);

			if (UseLocalSpace) {
				//Using local rotation settings for locks (not world rotation)...
				tempEulerLookAt = transform.localEulerAngles;
			}
			else {
				//Using world rotation settings for locks (not local rotation)...
				tempEulerLookAt = transform.eulerAngles;
			}

			if (lockX)
				tempEulerNewPosX = tempEuler.x;
			else
				tempEulerNewPosX = tempEulerLookAt.x;

			if (lockY)
				tempEulerNewPosY = tempEuler.y;
			else
				tempEulerNewPosY = tempEulerLookAt.y;

			if (lockZ)
				tempEulerNewPosZ = tempEuler.z;
			else
				tempEulerNewPosZ = tempEulerLookAt.z;

			tempEulerNewPos.Set(tempEulerNewPosX, tempEulerNewPosY, tempEulerNewPosZ);

			// All three angles are set together, in the space they were read in. For example, with
			// lockY and a pre-turn y of 30, y stays 30 while x and z follow the camera.
			if (UseLocalSpace)
				transform.localEulerAngles = tempEulerNewPos;
			else
				transform.eulerAngles = tempEulerNewPos;
		}
	}
}
