using System;
using System.Linq;
using Mediators;
using Mediators.LedRendering;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// The controls that call the app's UI handlers, as the scene holds them: button clicks, the
    /// value events of toggles, dropdowns and input fields, and event triggers' pointer entries,
    /// each wired to the handler of the page it sits on.
    /// </summary>
    public static partial class Scene
    {
        private static void BuildControls(Transform canvas)
        {
            // A side button shows itself selected, also once the pointer leaves it, until another is chosen.
            LeftPanelHandler sideMenu = Object.FindObjectOfType<LeftPanelHandler>();
            foreach (LeftPanelButton side in sideMenu.leftPanelButtons)
            {
                side.toggleButton = true;
                side.button.onClick.AddListener(() => sideMenu.ButtonStateToggleSingleButtonWithPanelType(side.panelType));
            }

            // The profile files of the pedal page and the steering wheel page.
            MediatorPedalsMaster pedals = Object.FindObjectOfType<MediatorPedalsMaster>();
            Transform pedalMenu = FindChild(canvas, "PedalMenuInfo");
            Click("PedalProfileExportButton", pedalMenu, pedals.OnButtonExportProfile);
            Click("PedalProfileImportButton", pedalMenu, pedals.OnButtonImportProfile);
            MediatorSteeringWheelMaster wheel = Object.FindObjectOfType<MediatorSteeringWheelMaster>();
            Transform wheelMenu = FindChild(canvas, "SteeringWheelMenuInfo");
            Click("WheelProfileExportButton", wheelMenu, wheel.ExportCurrentSettings);
            Click("WheelProfileImportButton", wheelMenu, wheel.ImportSettings);

            // The wheel's flag lights: the green flag's lights on or off, and their demo.
            LedMediatorMaster led = Object.FindObjectOfType<LedMediatorMaster>();
            Transform flagLights = FindChild(wheelMenu, "FlagLightsMenuButton");
            Add<Toggle>("FlagLightsToggle", toggle =>
            {
                toggle.SetIsOnWithoutNotify(true);
                toggle.onValueChanged.AddListener(led.SetFlagDemoState);
            }, flagLights);
            Click("FlagLightsDemoButton", flagLights, led.PlaySteeringWheelFlagDemo);
            // The debug menu's LED state; its options are the states in their order.
            Add<TMP_Dropdown>("LedStateDropdown", dropdown =>
            {
                dropdown.AddOptions(Enum.GetNames(typeof(LedMediatorState)).ToList());
                dropdown.onValueChanged.AddListener(led.ChangeDesiredMediatorStateFromUI);
            }, FindChild(canvas, "DebugMenu"));

            // The wheel's bench panel.
            SteeringWheelTestScript bench = Object.FindObjectOfType<SteeringWheelTestScript>();
            Click("EnterBootloaderButton", bench.transform, bench.EnterBootloader);
            Click("ExportSettingsButton", bench.transform, bench.ExportCurrentSettings);
            Click("ImportSettingsButton", bench.transform, bench.ImportSettings);
            Add<Toggle>("TestSimToggle", toggle => toggle.onValueChanged.AddListener(bench.SetTestSimRunning), bench.transform);
            Click("SetHardwareIdButton", bench.transform, bench.OnSetHwId);
            Click("SetHidModeButton", bench.transform, bench.OnSetHidDescType);
            TMP_InputField serial = Add<TMP_InputField>("SerialNumberField", field => field.onSubmit.AddListener(bench.OnSetSerialNumber), bench.transform);
            Click("SetSerialNumberButton", bench.transform, () => bench.OnSetSerialNumber(serial.text));
            Click("RebootButton", bench.transform, bench.OnRebootDevice);

            // The pedal map presets' buttons, and the slider handle that grows while it is held.
            resetColorMapPresets presets = Object.FindObjectOfType<resetColorMapPresets>();
            foreach (Button preset in new[] { presets.presetbtn1, presets.presetbtn2, presets.presetbtn3 })
            {
                preset.onClick.AddListener(presets.resetColor);
            }
            PedalMapsSliderHandleHandler handle = Object.FindObjectOfType<PedalMapsSliderHandleHandler>();
            Pointer(handle.gameObject, (EventTriggerType.PointerDown, handle.ScaleUp), (EventTriggerType.PointerUp, handle.ScaleDown));

            // The product model holds the pedals' 3D render; dragging over its mouse panel turns it.
            Rotate3DRender model = Object.FindObjectOfType<Rotate3DRender>();
            Object.FindObjectOfType<ModelHandlerPedals>().pedal3DRenderHolderTransform.SetParent(model.transform);
            Pointer(model.MousePanel.gameObject, (EventTriggerType.PointerDown, model.PointerClicked),
                (EventTriggerType.Drag, model.PointerRotationCheck), (EventTriggerType.PointerUp, model.PointerUp));
        }

        private static void Click(string name, Transform parent, Action call)
        {
            Add<Button>(name, button => button.onClick.AddListener(call), parent);
        }

        private static void Pointer(GameObject target, params (EventTriggerType Id, Action Call)[] entries)
        {
            EventTrigger trigger = target.AddComponent<EventTrigger>();
            foreach ((EventTriggerType id, Action call) in entries)
            {
                var entry = new EventTrigger.Entry { eventID = id };
                entry.callback.AddListener(eventData => call());
                trigger.triggers.Add(entry);
            }
        }
    }
}
