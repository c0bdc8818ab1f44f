/*
 * Rotates an object around the selected local axes in proportion to the averaged device input,
 * measured from the angles the object had at Setup.
 */
using UnityEngine;

public class DisplayLayoutElementDeviceInputRotate : DisplayLayoutElementDeviceInputBase
{
    [SerializeField]
    private GameObject rotateObject;

    [SerializeField]
    private float maxRotX = 360;
    [SerializeField]
    private float maxRotY = 360;
    [SerializeField]
    private float maxRotZ = 360;
    [SerializeField]
    private bool rotX;
    [SerializeField]
    private bool rotY;
    [SerializeField]
    private bool rotZ;
    [SerializeField]
    private bool invertRot;
    Vector3 originalRotation;
    [SerializeField]
    private float normalizationFactorMin;
    [SerializeField]
    private float normalizationFactorMax = 1;
    public float currentInput = 0;

    float newRotX = 1;
    float newRotY = 1;
    float newRotZ = 1;

    protected override void Setup()
    {
        // Without an assigned object the component rotates its own GameObject.
        if (rotateObject == null)
        {
            rotateObject = this.gameObject;

            if (rotateObject == null)
            {
                Debug.LogError("DisplayLayoutElementRotate- No rotation element found, disabling gameObject");
                this.gameObject.SetActive(false);
            }
        }

        // These starting local Euler angles are the baseline that every rotation offset is added
        // to.
        originalRotation = rotateObject.transform.localEulerAngles;
    }

    protected override void InputUpdated(float input)
    {
        // The averaged input is converted with NormalizationUtil.GetRawValue between the min and
        // max factors before it is multiplied by the axis maximums.
        currentInput = NormalizationUtil.GetRawValue(input, normalizationFactorMin, normalizationFactorMax, false);

        if (invertRot)
        {
            // A negative input turns the object the opposite way from the same baseline.
            currentInput = -currentInput;
        }

        // Axes not selected keep their original angle.
        newRotX = originalRotation.x;
        newRotY = originalRotation.y;
        newRotZ = originalRotation.z;

        if (rotX)
        {
            // Example: input 0.5, maxRotX 360 and an original x of 10 give 190 degrees.
            newRotX = ((currentInput * maxRotX) + originalRotation.x);
        }
        if (rotY)
        {
            newRotY = ((currentInput * maxRotY) + originalRotation.y);
        }
        if (rotZ)
        {
            newRotZ = ((currentInput * maxRotZ) + originalRotation.z);
        }

        rotateObject.transform.localEulerAngles = new Vector3(newRotX, newRotY, newRotZ);
    }
}
