/*
 * Each frame, averages the listed device inputs and passes the result to an overridable
 * InputUpdated hook; Setup runs once at Start.
 */
using MyBox;
using ServicesAndManagers;
using System.Collections.Generic;
using UnityEngine;

public class DisplayLayoutElementDeviceInputBase : MonoBehaviour
{
    [SearchableEnum]
    [SerializeField]
    protected List<DeviceInputType> inputs;

    protected bool overrideElementData;

    private float currentInputCombined;
    private void Start()
    {
        Setup();
    }

    private void Update()
    {
        GetInput();
    }

    private void GetInput()
    {
        currentInputCombined = 0;
        foreach (DeviceInputType input in inputs)
        {
            currentInputCombined += DeviceInputService.GetDeviceInput(input);
        }

        // The sum is divided by the input count, e.g. inputs 0.2 and 0.6 give 0.4.
        InputUpdated(currentInputCombined / inputs.Count);
    }

    protected virtual void InputUpdated(float input)
    {
        Debug.LogError("Base input updated implementation called. Did you forget to override?");
    }

    protected virtual void Setup()
    {

    }

    public void OverrideTest(bool enable)
    {
        overrideElementData = enable;
    }

    public virtual void SetColor(Color color)
    {
        Debug.LogWarning("Display Layout Element - attempted to set color, but this element has no SetColor implementation.");
    }
}
