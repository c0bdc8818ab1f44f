/*
 * Scales an object by a game data float normalized between the min and max factors, multiplying
 * the scale recorded at Setup on each enabled axis.
 */
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.RenroTorDevices.XML;
using UnityEngine;

public class DisplayLayoutElementScale : DisplayLayoutElementBase
{
    [SerializeField] private GameObject scaleObject;
    [SerializeField] private bool scaleX;
    [SerializeField] private bool scaleY;
    [SerializeField] private bool scaleZ;
    private Vector3 originalScale;
    [SerializeField] private float normalizationFactorMin;
    [SerializeField] private float normalizationFactorMax = 1.0f;
    
    private float newScaleX = 1.0f;
    private float newScaleY = 1.0f;
    private float newScaleZ = 1.0f;
    protected override void DataUpdated()
    {
        float val = NormalizationUtil.GetNormalizedValue(GameDataMediator.GetGameDataFloat(data[0]), normalizationFactorMin, normalizationFactorMax);
        // Disabled axes are set to 1, not to their Setup scale, so an axis that started at 2 shows
        // 1 after the first update.
        newScaleX = 1.0f;
        newScaleY = 1.0f;
        newScaleZ = 1.0f;

        if (scaleX)
        {
            // With a starting x of 2, a normalized value of 0.25 gives 0.5, and a value of 0
            // collapses that axis to zero.
            newScaleX = val * originalScale.x;
        }

        if (scaleY)
        {
            newScaleY = val * originalScale.y;
        }

        if (scaleZ)
        {
            newScaleZ = val * originalScale.z;
        }
        
        scaleObject.transform.localScale = new Vector3(newScaleX, newScaleY, newScaleZ); 
    }

    protected override void Setup()
    {
        if (scaleObject == null)
        {
            scaleObject = gameObject;
            if (scaleObject == null)
            {
                Debug.LogError("DisplayLayoutElementScale- No scale element found, disabling gameObject");
                gameObject.SetActive(false);
            }
        }

        // Recorded once, so every update scales from this starting size rather than from the
        // current one.
        originalScale = scaleObject.transform.localScale;
    }
}
