/*
 * Turns an object by a game data float. Setup records the starting local Euler angles, and each
 * update normalizes data[0] between the min and max factors.
 */
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.RenroTorDevices.XML;
using UnityEngine;

public class DisplayLayoutElementRotate : DisplayLayoutElementBase
{
    [SerializeField] private GameObject rotateObject;
    [SerializeField] private bool rotX;
    [SerializeField] private bool rotY;
    [SerializeField] private bool rotZ;
    /// <summary>
    /// Each maximum is the turn in degrees at a normalized value of 1. With maxRotZ 270, a value of
    /// 0.5 gives the starting z plus 135.
    /// </summary>
    [SerializeField] private float maxRotX = 360;
    [SerializeField] private float maxRotY = 360;
    [SerializeField] private float maxRotZ = 360;
    [SerializeField] private bool invertRot;
    private Vector3 originalRotation;
    [SerializeField] private float normalizationFactorMin;
    [SerializeField] private float normalizationFactorMax = 1.0f;

    private float newRotX = 1.0f;
    private float newRotY = 1.0f;
    private float newRotZ = 1.0f;
    
    /// <summary>
    /// Maps the normalized value onto the enabled axes, adding it to the rotation captured at
    /// Setup. Axes left off keep their angle from Setup.
    /// </summary>
    protected override void DataUpdated()
    {
        float val = NormalizationUtil.GetNormalizedValue(GameDataMediator.GetGameDataFloat(data[0]), normalizationFactorMin, normalizationFactorMax);
        if (invertRot)
        {
            // Negating turns the object the other way, so 0.5 with a maximum of 270 gives minus
            // 135.
            val = -val;
        }
        newRotX = originalRotation.x;
        newRotY = originalRotation.y;
        newRotZ = originalRotation.z;

        if (rotX)
        {
            newRotX = val * maxRotX + originalRotation.x;
        }

        if (rotY)
        {
            newRotY = val * maxRotY + originalRotation.y;
        }

        if (rotZ)
        {
            newRotZ = val * maxRotZ + originalRotation.z;
        }
        
        rotateObject.transform.localEulerAngles = new Vector3(newRotX, newRotY, newRotZ);
    }

    protected override void Setup()
    {
        if (rotateObject == null)
        {
            rotateObject = gameObject;
            if (rotateObject == null)
            {
                Debug.LogError("DisplayLayoutElementRotate- No rotation element found, disabling gameObject");
                gameObject.SetActive(false);
            }
        }

        // Captured only once, so later changes made to the rotation elsewhere are overwritten on
        // the next update. Unity reports these angles in the 0 to 360 range.
        originalRotation = rotateObject.transform.localEulerAngles;
    }
}
