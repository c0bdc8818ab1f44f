/*
 * Base component for display layout elements; subclasses extend it through its virtual hooks. On
 * Start it records whether its GameObject is active and runs Setup. Unless automatic registration
 * is turned off, it then registers an identifier with LEDEffectService. That identifier carries
 * the name, device and element type, state, color pattern and data identifiers, plus delegates
 * back to SetState, SetStateTemp, OverrideTest, SetColorWithList and StopEffect. Each frame it
 * calls DataUpdated and counts down any timed override, ending it with OverrideStateEnd.
 */
using QuavaVex.RenroTorDevices;
using MyBox;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using System;
using System.Collections.Generic;
using UnityEngine;


public class DisplayLayoutElementBase : MonoBehaviour
{
    [SerializeField]
    private DisplayLayoutElementType DisplayLayoutElementType;

    [SearchableEnum]
    [SerializeField]
    protected List<GameDataIdentifier> data;

    [SerializeField]
    private SimDeviceType simDeviceType;
    [SerializeField]
    private string overrideName = String.Empty;
    [SerializeField]
    private bool registerSelfAuto = true;

    /// <summary>
    /// Override flag and its remaining seconds; a positive time makes Update end the override
    /// automatically.
    /// </summary>
    protected bool overrideElementData = false;
    protected float overrideElementTime;
    /// <summary>
    /// Persistent on/off state reported to the effect service; SetStateTemp toggles the GameObject
    /// without changing it.
    /// </summary>
    protected bool active;

    public SimDeviceType SimDeviceType
    {
        get => simDeviceType;
    }
    private void Start()
    {
        active = this.gameObject.activeSelf;
        Setup();

        if (registerSelfAuto)
            RegisterSelf();
    }

    private void Update()
    {
        // Subclasses must override DataUpdated, because the base version logs an error every
        // frame.
        DataUpdated();

        // Update runs only while the GameObject is active, so the countdown pauses while it is
        // disabled.
        if (overrideElementTime > 0)
        {
            // Example: OverrideTest(true, 2) sets 2 s; once the frame times add up past 2 s the
            // flag clears and OverrideStateEnd runs once.
            overrideElementTime -= Time.deltaTime;
            if (overrideElementTime <= 0)
            {
                overrideElementData = false;
                OverrideStateEnd();
            }
        }
    }

    protected virtual void DataUpdated()
    {
        Debug.LogError("Display Layout Element base data updated implementation called. Did you forget to override?");
    }

    protected virtual void Setup()
    {

    }

    protected virtual void ObjectStateChanged()
    {

    }

    protected virtual void OverrideStateStart(float timeToOverride)
    {

    }
    protected virtual void OverrideStateEnd()
    {

    }

    public void OverrideTest(bool enable, float enableTime = 0)
    {
        overrideElementData = enable;

        // A time of 0 leaves any running countdown untouched, so the override may still end at an
        // earlier deadline.
        if (enableTime > 0)
        {
            overrideElementTime = enableTime;
        }

        if (enable)
            OverrideStateStart(enableTime);
        else
            OverrideStateEnd();
    }

    protected virtual void StopEffect()
    {
    }

    public virtual void SetColor(Color color)
    {
        Debug.LogWarning("Display Layout Element - attempted to set color, but this element has no SetColor implementation.");
    }
    public virtual void SetColorWithList(List<Color> color)
    {
        Debug.LogWarning("Display Layout Element - attempted to set color with list, but this element has no SetColor implementation.");
    }

    public virtual List<Color> GetColorPattern()
    {
        // A single black entry by default, used as the identifier's color pattern.
        return new List<Color>() { Color.black };
    }

    public virtual Color GetColor()
    {
        Debug.LogWarning("Display Layout Element - attempted to get color, but this element has no GetColor implementation.");
        return Color.black;
    }



    public void RegisterSelf()
    {
        LEDEffectService.RegisterEffect(GetIdentifier(), this);
    }

    public virtual string GenerateName()
    {
        if (overrideName!=string.Empty)
        {
            return overrideName;
        }

        // Without data the name is the device type, a space and the element type; with data, the
        // localized name of the first identifier and a space come first.
        string name = string.Empty;
        if (data.Count > 0)
        {
            name += GameDataMediator.GetGameDataIdentifierHumanFriendlyName(data[0]).GetLocalizedString();
            name += " ";

        }

        name += simDeviceType.ToString();
        name += " ";

        name += DisplayLayoutElementType.ToString();

        return name;
    }

    private DisplayLayoutElementIdentifier GetIdentifier()
    {
        DisplayLayoutElementIdentifier returnIdentifier = new DisplayLayoutElementIdentifier();

        returnIdentifier.Serializables.name = GenerateName();
        returnIdentifier.overrideName = overrideName;
        returnIdentifier.Serializables.SimDeviceType = simDeviceType;
        returnIdentifier.Serializables.DisplayLayoutElementType = DisplayLayoutElementType;
        returnIdentifier.Serializables.state = active;
        returnIdentifier.setStateAction = SetState;
        returnIdentifier.setStateTempAction = SetStateTemp;
        returnIdentifier.overrideDataAction = OverrideTest;
        returnIdentifier.Serializables.Color = GetColorPattern();
        returnIdentifier.setColorAction = SetColorWithList;
        returnIdentifier.stopEffectAction = StopEffect;

        // An empty data list is replaced by a one-entry list holding GameDataIdentifier.None; a
        // non-empty list is shared by reference, not copied.
        if (data.Count > 0)
        {
            returnIdentifier.Serializables.GameDataIdentifiers = data;
        } else
        {
            List<GameDataIdentifier> gameDataIdentifiers = new List<GameDataIdentifier>();   
            gameDataIdentifiers.Add(GameDataIdentifier.None);
            returnIdentifier.Serializables.GameDataIdentifiers = gameDataIdentifiers;
        }

        return returnIdentifier;
    }
    public void SetupFromSerializables(DisplayLayoutElementIdentifierSerializables serializables)
    {
        // Applies a saved state without notifying LEDEffectService, unlike SetState.
        this.gameObject.SetActive(serializables.state);
        active = serializables.state;
        ObjectStateChanged();
    }

    public void SetState(bool state)
    {
        this.gameObject.SetActive(state);
        active = state;
        // Only persistent changes notify the effect service.
        LEDEffectService.EffectUpdated();
        ObjectStateChanged();
    }

    public void SetStateTemp(bool state)
    {
        this.gameObject.SetActive(state);
        ObjectStateChanged();
    }
}
