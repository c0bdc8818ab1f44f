using System.Collections.Generic;
using System.Linq;
using Mediators.LedRendering;
using QuavaVex.RenroTorDevices;
using Race_Hub_Scripts.RenroTorDevices.XML;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Race_Hub_Scripts.MediatorDevice
{
    /// <summary>
    /// One row of the LED effect menu: an effect's title and tooltip, a toggle per device that
    /// switches the effect on that device, and a demo button. A master row has no effect of its
    /// own: its toggle for a device switches every row of its list on that device.
    /// </summary>
    public class LedMenuItemHandler : MonoBehaviour
    {
        private const float DemoSeconds = 2f;

        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text toolTipText;
        [SerializeField] private Button demoButton;
        [SerializeField] private List<SerializableKeyValuePair<SimDeviceType, Toggle>> deviceToggles;

        private List<LedMenuItemAttributes> _items = new List<LedMenuItemAttributes>();

        /// <summary>Shows the items, all of one effect, with a toggle for each device that has it.</summary>
        public void Setup(List<LedMenuItemAttributes> items, LocalizedString toolTip)
        {
            _items = items;
            title.text = items[0].title;
            toolTipText.text = toolTip?.GetLocalizedString() ?? "";
            foreach (SerializableKeyValuePair<SimDeviceType, Toggle> deviceToggle in deviceToggles)
            {
                LedMenuItemAttributes item = items.FirstOrDefault(i => i.SimDeviceType == deviceToggle.Key);
                deviceToggle.Val.gameObject.SetActive(item != null);
                if (item == null)
                {
                    continue;
                }
                deviceToggle.Val.SetIsOnWithoutNotify(item.State);
                deviceToggle.Val.onValueChanged.AddListener(state =>
                {
                    item.State = state;
                    item.itemStateAction?.Invoke(state);
                });
            }
            demoButton.onClick.AddListener(() => _items.ForEach(item => item.showDemo?.Invoke(true, DemoSeconds)));
        }

        /// <summary>Makes this a master row: its toggle for a device switches every row that the rows function gives.</summary>
        public void SetupAsMaster(System.Func<IEnumerable<LedMenuItemHandler>> rows)
        {
            foreach (SerializableKeyValuePair<SimDeviceType, Toggle> deviceToggle in deviceToggles)
            {
                deviceToggle.Val.onValueChanged.AddListener(state =>
                {
                    foreach (LedMenuItemHandler row in rows())
                    {
                        row.SetDeviceState(deviceToggle.Key, state);
                    }
                });
            }
        }

        public void SetToggleInteractable(SimDeviceType simDeviceType, bool interactable)
        {
            foreach (SerializableKeyValuePair<SimDeviceType, Toggle> deviceToggle in deviceToggles.Where(t => t.Key == simDeviceType))
            {
                deviceToggle.Val.interactable = interactable;
            }
        }

        /// <summary>A master row's toggle shows on when every row has the effect on for that device.</summary>
        public void ShowDeviceState(SimDeviceType simDeviceType, bool state)
        {
            deviceToggles.Where(t => t.Key == simDeviceType).ToList().ForEach(t => t.Val.SetIsOnWithoutNotify(state));
        }

        public bool HasEffectOn(SimDeviceType simDeviceType, out bool state)
        {
            LedMenuItemAttributes item = _items.FirstOrDefault(i => i.SimDeviceType == simDeviceType);
            state = item != null && item.State;
            return item != null;
        }

        private void SetDeviceState(SimDeviceType simDeviceType, bool state)
        {
            foreach (SerializableKeyValuePair<SimDeviceType, Toggle> deviceToggle in deviceToggles.Where(t => t.Key == simDeviceType && t.Val.gameObject.activeSelf))
            {
                deviceToggle.Val.isOn = state;
            }
        }
    }
}
