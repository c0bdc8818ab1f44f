/*
 * Builds LED effect menu rows from a prefab and files them by element type in LedMenuItemsList,
 * the state every other method reads. Init can run before any rows exist, since each master row
 * looks its rows up only when its toggle changes. InstantiateMenuItems adds rows,
 * DestroyOldMenuItems removes all of them, and CheckLEDUIState sets the master toggles from the
 * rows' current states without firing their listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.MediatorDevice;
using Mediators.LedRendering;
using QuavaVex.RenroTorDevices;
using Race_Hub_Scripts.RenroTorDevices.XML;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.Localization;
using Object = UnityEngine.Object;

namespace Assets.Race_Hub_Scripts.Services.Display.Profile
{
    /// <summary>
    /// Makes the rows of the LED effect menus from the row prefab, one row per effect, keeps them
    /// per element type, and keeps each type's master row in step with its rows.
    /// </summary>
    [Serializable]
    public class LedPrefabDataHandler
    {
        private static readonly SimDeviceType[] Devices = { SimDeviceType.Pedal, SimDeviceType.SteeringWheel, SimDeviceType.Wheelbase };

        [SerializeField] private LedMenuItemHandler ledMenuItemPrefab;

        public List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>> LedMenuItemsList =
            new List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>>();
        public List<SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler>> LedMenuItemHandlerMaster =
            new List<SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler>>();

        /// <summary>Each master row switches the rows of its element type.</summary>
        public void Init()
        {
            foreach (SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler> master in LedMenuItemHandlerMaster)
            {
                // RowsOf runs on each toggle change, so rows made or destroyed after Init are the
                // ones switched.
                master.Val.SetupAsMaster(() => RowsOf(master.Key));
            }
        }

        public void DestroyOldMenuItems()
        {
            foreach (LedMenuItemHandler row in LedMenuItemsList.SelectMany(rows => rows.Val))
            {
                Object.Destroy(row.gameObject);
            }
            // Emptying the list keeps RowsOf from returning destroyed rows; the master rows are
            // not touched.
            LedMenuItemsList.Clear();
        }

        /// <summary>A row per effect under the parent, hidden while the parent's list is folded away.</summary>
        public void InstantiateMenuItems(List<LedMenuItemAttributes> items, List<SerializableKeyValuePair<GameDataIdentifier, LocalizedString>> toolTips,
            Transform parent, bool foldOut)
        {
            // Items that share a gameDataIdentifier make one row, so one effect on the pedal and
            // the wheelbase gives a single row with two toggles.
            foreach (IGrouping<GameDataIdentifier, LedMenuItemAttributes> effect in items.GroupBy(item => item.gameDataIdentifier))
            {
                LedMenuItemHandler row = Object.Instantiate(ledMenuItemPrefab, parent);
                // An effect with no tooltip entry passes null, which Setup shows as empty text.
                row.Setup(effect.ToList(), toolTips.FirstOrDefault(toolTip => toolTip.Key == effect.Key)?.Val);
                row.gameObject.SetActive(!foldOut);

                // Only the group's first item decides which type's list the row joins.
                DisplayLayoutElementType type = effect.First().DisplayLayoutElementType;
                SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>> rows = LedMenuItemsList.FirstOrDefault(r => r.Key == type);
                // The first row of a type creates that type's list.
                if (rows == null)
                {
                    rows = new SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>(type, new List<LedMenuItemHandler>());
                    LedMenuItemsList.Add(rows);
                }
                rows.Val.Add(row);
            }
        }

        /// <summary>Each master row of the items' types shows, per device, whether all its rows have the effect on.</summary>
        public void CheckLEDUIState(List<LedMenuItemAttributes> items)
        {
            foreach (SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler> master in LedMenuItemHandlerMaster
                         .Where(m => items.Any(item => item.DisplayLayoutElementType == m.Key)))
            {
                foreach (SimDeviceType device in Devices)
                {
                    // Rows that lack the effect for this device are left out rather than counted
                    // as off.
                    var states = RowsOf(master.Key).Select(row => row.HasEffectOn(device, out bool on) ? (bool?)on : null).Where(on => on.HasValue).ToList();
                    // For rows that are on, off and without the device, the result is false; if no
                    // row has the effect for the device, the toggle also shows off.
                    master.Val.ShowDeviceState(device, states.Count > 0 && states.All(on => on.Value));
                }
            }
        }

        private IEnumerable<LedMenuItemHandler> RowsOf(DisplayLayoutElementType type)
        {
            // ToList hands back a copy, so a master's loop is unaffected when toggles it sets
            // change other state.
            return LedMenuItemsList.Where(rows => rows.Key == type).SelectMany(rows => rows.Val).ToList();
        }
    }
}
