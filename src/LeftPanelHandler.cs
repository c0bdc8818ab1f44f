/*
 * Keeps the left-panel buttons' enabled state in step with connected devices. On Start every
 * button is deactivated, the configured always-active panels are activated again, and the handler
 * subscribes to GlobalDeviceManager device events. An added device activates each button that
 * lists its type. A removed device makes each device-bound button check itself again against all
 * devices still connected. Debug builds and the editor also run DeviceTest, and the toggle helpers
 * set which button shows as selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Manager;
using UnityEngine;

public class LeftPanelHandler : MonoBehaviour
{
    [SerializeField] public LeftPanelButton[] leftPanelButtons;
    /// <summary>
    /// Buttons for these panel types are activated on Start whatever devices are connected.
    /// DeviceDeactivate can still turn them off if they list device types other than None.
    /// </summary>
    [SerializeField] private List<ContentPanelType> alwaysActiveButtons;
    public SimDeviceType testDevice = SimDeviceType.None;
    public bool testAllDevices = false;

    void Start()
    {
        DeviceDeactivateAll();
        ActivateAlwaysActiveButtons();
        GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;

        if (Debug.isDebugBuild || Application.isEditor)
        {
            DeviceTest();
        }
    }

    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs e)
    {
        if (e.eventType == DeviceChangedEventType.Added)
        {
            DeviceActivate(e.deviceIdentifier.DeviceType);
        }
        else if (e.eventType == DeviceChangedEventType.Removed)
        {
            DeviceDeactivate(e.deviceIdentifier.DeviceType);
        }
    }

    void ActivateAlwaysActiveButtons()
    {
        foreach (var btn in leftPanelButtons)
        {
            if (alwaysActiveButtons.Contains(btn.panelType)){btn.ButtonActivate();}
        }
    }

    public void DeviceActivate(SimDeviceType type = SimDeviceType.None, ContentPanelType contentType = ContentPanelType.NONE)
    {
        Debug.Log("Attempting to activate device with type " + type);
        foreach (var btn in leftPanelButtons)
        {
            foreach (var deviceType in btn.deviceType)
            {
                // The panelType test sits inside the device-type loop, so a button with an empty
                // deviceType list is never activated here. With the default contentType NONE, any
                // button whose panelType is NONE also matches. ButtonActivate runs once for each
                // matching entry.
                if (deviceType == type || btn.panelType == contentType)
                {
                    btn.ButtonActivate();
                }
            }
        }
    }

    public void DeviceDeactivate(SimDeviceType type = SimDeviceType.None, ContentPanelType contentType = ContentPanelType.NONE)
    {
        // Check each currently activated button first, see if that type of button has a device that is active/connected, if not, deactivate
        // Let's first make a list of all the types that have a currently active device.
        IEnumerable<SimDeviceType> activeTypesEnumerable = GlobalDeviceManager.ConnectedRenroTorDevices.Values.Select(x => x.GetDeviceIdentifier().DeviceType).Distinct();

        foreach (var btn in leftPanelButtons)
        {
            var deactivate = true;
            
            // Buttons that list None are never deactivated here.
            if (!btn.deviceType.Contains(SimDeviceType.None))
            {
                foreach (var buttonType in btn.deviceType)
                {
                    foreach (var activeType in activeTypesEnumerable)
                    {
                        // The removed type itself is not used. The decision rests only on the
                        // connected devices and contentType.
                        if (buttonType == activeType || 
                            btn.panelType == contentType)
                        {
                            deactivate = false;
                        }
                    }
                }
                
                if (deactivate)
                {
                    btn.ButtonDeactivate();
                }
            }
        }
    }

    public void DeviceDeactivateAll()
    {
        foreach (var btn in leftPanelButtons)
        {
            btn.ButtonDeactivate();
        }
    }
    
    public void ButtonStateAllOff()
    {
        foreach (var btn in leftPanelButtons)
        {
            btn.ButtonSetToggleState(false);
        }
    }
    
    /// <summary>
    /// The button or buttons with a matching panelType become selected, and every other button is
    /// cleared.
    /// </summary>
    public void ButtonStateToggleSingleButtonWithPanelType(ContentPanelType contentType = ContentPanelType.NONE)
    {
        foreach (var btn in leftPanelButtons)
        {
            if (btn.panelType == contentType)
            {
                btn.ButtonSetToggleState(true);
            }
            else
            {
                btn.ButtonSetToggleState(false);
            }
        }
    }

    public void DeviceTest()
    {
        foreach (var btn in leftPanelButtons)
        {
            foreach (var deviceType in btn.deviceType)
            {
                if (deviceType == testDevice || testAllDevices)
                {
                    btn.ButtonActivate();
                }
            }
        }
        
        // The last button in the array is always activated in test runs. With an empty array the
        // index is -1 and this throws.
        leftPanelButtons[leftPanelButtons.Length - 1].ButtonActivate();
    }
}
