/*
 * Scales a transform on the selected axes by the averaged device input, multiplying the scale it
 * had at Setup.
 */
using ServicesAndManagers;
using UnityEngine;

public class DisplayLayoutElementDeviceInputScale : DisplayLayoutElementDeviceInputBase
{
    [SerializeField]
    private Transform transformObj;

    [SerializeField]
    private bool x;
    [SerializeField]
    private bool y;
    [SerializeField]
    private bool z;

    [SerializeField]
    private bool InvertInput;

    public Vector3 originalScale;
    public float currentInput = 0;

    /// <summary>
    /// Per-axis factors start at 1, so unselected axes keep their original scale.
    /// </summary>
    float currentX = 1;
    float currentY = 1;
    float currentZ = 1;

    protected override void InputUpdated(float input)
    {
        currentInput = input;

        if (InvertInput)
        {
            // Example: input 0.25 inverted gives 0.75; with only x selected and an original scale
            // of (2,2,2) the result is (1.5,2,2).
            currentInput = 1 - currentInput;
        }

        if (x)
        {
            currentX = currentInput;
        }
        if (y)
        {
            currentY = currentInput;
        }
        if (z)
        {
            currentZ = currentInput;
        }
        transformObj.localScale = new Vector3(currentX * originalScale.x, currentY * originalScale.y, currentZ * originalScale.z);
    }

    protected override void Setup()
    {
        if (transformObj == null)
        {
            transformObj = this.gameObject.GetComponent<Transform>();

            if (transformObj == null)
            {
                Debug.LogError("Can't get transform component. Disabling self.");
                enabled = false;
                return;
            }
        }

        // The scale at Setup becomes the baseline, and every frame overwrites localScale from it.
        originalScale = transformObj.localScale;
    }
}
