/*
 * Picks which product images and infographics appear for the connected pedal, wheelbase and
 * steering wheel. Each device type has one set of image targets and a list of data handlers;
 * OnEnable clears the targets and gives every handler those target lists and its device type. When
 * the device manager reports an added device, ActivateCurrentDevice reads that device from its
 * mediator, works out its class and manufacturer, and the first matching handler fills the shared
 * targets. When a device is removed, that type's targets are cleared if the serial matches the
 * current device. The static members go through Instance, so the singleton must exist before they
 * are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.RenroTorDevices;
using QuavaVex.RenroTorDevices.Devices.Pedals;
using QuavaVex.RenroTorDevices.Devices.Wheel;
using QuavaVex.RenroTorDevices.Manager;
using Race_Hub_Scripts.RenroTorDevices.DataObjects;
using UnityEngine;
using UnityEngine.UI;
using Mediators;

/// <summary>
/// Handles data and rules for which product images and infographics should be shown.
/// </summary>
public class PanelProductGraphicsHandler : ServicesAndManagers.SingletonMonoBehaviour<PanelProductGraphicsHandler>
{
    /// <summary>
    /// Each image-target set is paired with the handler list of the same device type;
    /// SetupDataHandlers binds the handlers to their set.
    /// </summary>
    public ProductGraphicsImageTargets pedalImageTargets;
    public List<ProductGraphicsDataHandler> pedalProductGraphicsDataHandlers;
    public ProductGraphicsImageTargets wheelbaseImageTargets;
    public List<ProductGraphicsDataHandler> wheelbaseProductGraphicsDataHandlers;

    public ProductGraphicsImageTargets steeringWheelImageTargets;
    public List<ProductGraphicsDataHandler> SteeringWheelProductGraphicsDataHandlers;

    /// <summary>
    /// Each enable clears every target and rebinds the handlers, so nothing is shown again until a
    /// device is activated.
    /// </summary>
    private void OnEnable()
    {
        SetupDataHandlers(pedalImageTargets, pedalProductGraphicsDataHandlers, SimDeviceType.Pedal);
        SetupDataHandlers(wheelbaseImageTargets, wheelbaseProductGraphicsDataHandlers, SimDeviceType.Wheelbase);
        SetupDataHandlers(steeringWheelImageTargets, SteeringWheelProductGraphicsDataHandlers, SimDeviceType.SteeringWheel);
    }

    private void Start()
    {
        // From here on, every device change reported by the manager reaches OnDeviceChangedEvent.
        GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;
    }

    /// <summary>
    /// Only pedal and wheelbase return their real LED image list; steering wheel and any other type
    /// get a new empty list on each call.
    /// </summary>
    public static List<Image> GetLEDImages(SimDeviceType deviceType)
    {
        switch (deviceType)
        {
            case SimDeviceType.Pedal:
                return Instance.pedalImageTargets.ProductLEDImages;
            case SimDeviceType.Wheelbase:
                return Instance.wheelbaseImageTargets.ProductLEDImages;
            default:
                return new List<Image>();
        }
    }

    /// <summary>
    /// Only Added and Removed are acted on; any other event type falls through with no effect.
    /// </summary>
    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
    {
        switch (deviceChangedEventArgs.eventType)
        {
            case DeviceChangedEventType.Added:
                ActivateCurrentDevice(deviceChangedEventArgs.deviceIdentifier.DeviceType);
                break;
            case DeviceChangedEventType.Removed:
                ClearDeviceImagesForClass(deviceChangedEventArgs.deviceIdentifier.DeviceType, deviceChangedEventArgs.serialNumber);
                break;
        }
    }

    /// <summary>
    /// All handlers of one type write into the same image lists, so what is shown depends on
    /// whichever handler last updates them.
    /// </summary>
    private void SetupDataHandlers(ProductGraphicsImageTargets imageTargets, List<ProductGraphicsDataHandler> dataHandlers, SimDeviceType deviceType)
    {
        imageTargets.ClearAllGraphics();
        foreach (var productGraphicsDataHandler in dataHandlers)
        {
            productGraphicsDataHandler.SetImageLists(imageTargets.productImages, imageTargets.ProductLEDImages, imageTargets.productBackgroundImages, imageTargets.productLogoImages, imageTargets.productLogoBottomImages);
            productGraphicsDataHandler.SetDeviceType(deviceType);
        }
    }

    /// <summary>
    /// The handler list must not be empty, because First throws on an empty sequence. A handler
    /// matches when class, manufacturer and variant flag are all equal, and only the first match is
    /// applied before returning. For example, a pedal set reported as singles matches only a
    /// handler whose deviceVariant is true.
    /// </summary>
    private static void UpdateProductGraphicsToFitDevice(SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer, List<ProductGraphicsDataHandler> dataHandlers, bool deviceExpansionEnabled = false, bool deviceVariant = false)
    {
        DisableAllRenderersForType(dataHandlers.First().deviceType);
        foreach (var productGraphicsDataHandler in dataHandlers)
        {
            // Both flags start false and only become true from their sources, so the match below
            // is a plain equality of the two variant bools.
            var modelVariant = false;
            var handlerVariant = false;
            if (deviceVariant)
            {
                modelVariant = true;
            }
            if (productGraphicsDataHandler.deviceVariant)
            {
                handlerVariant = true;
            }
            if (productGraphicsDataHandler.deviceClass.Equals(deviceClass) && productGraphicsDataHandler.deviceManufacturer.Equals(deviceManufacturer) && modelVariant == handlerVariant)
            {
                // Expansion comes from the caller; for pedals that is whether the clutch is
                // connected.
                productGraphicsDataHandler.SetExpansionState(deviceExpansionEnabled, false);
                productGraphicsDataHandler.UpdateGraphicsToFitHandler();
                return;
            }
        }

        // Reached only when no handler matched; 3D models hidden above stay hidden and the targets
        // keep their previous content.
        Debug.LogWarning("Couldn't find graphics data handler fitting current device. This needs to be set up in the ProductGraphicsHandler in the editor.");
    }

    /// <summary>
    /// Steering wheels are matched on wheel type as well as class and manufacturer, and carry no
    /// variant or expansion state.
    /// </summary>
    private static void UpdateProductGraphicsToFitWheelDevice(SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer, SimDeviceWheelType wheelType, List<ProductGraphicsDataHandler> dataHandlers)
    {
        DisableAllRenderersForType(SimDeviceType.SteeringWheel);
        foreach (var productGraphicsDataHandler in dataHandlers)
        {
            if (productGraphicsDataHandler.deviceClass.Equals(deviceClass) && productGraphicsDataHandler.deviceManufacturer.Equals(deviceManufacturer) && productGraphicsDataHandler.deviceWheelType.Equals(wheelType))
            {
                productGraphicsDataHandler.UpdateGraphicsToFitHandler();
                return;
            }
        }

        Debug.LogWarning("Couldn't find graphics data handler fitting current device. This needs to be set up in the ProductGraphicsHandler in the editor.");
    }

    /// <summary>
    /// Clears the product images when disconnecting or removing a device.
    /// </summary>
    /// <param name="deviceType">The SimDeviceType to clear graphics for.</param>
    /// <param name="serialNumber">The device serial of the device to clear.</param>
    private static void ClearDeviceImagesForClass(SimDeviceType deviceType, string serialNumber)
    {
        // Graphics are cleared only when the removed serial belongs to the current device. A
        // steering wheel also clears when no current wheel exists. For wheelbase and pedals a
        // missing current device gives a null serial, so those clear only if the reported serial
        // is null too.
        switch (deviceType)
        {
            case SimDeviceType.SteeringWheel:
                var steeringWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
                if (steeringWheel == null || serialNumber == steeringWheel.SerialNumber)
                {
                    Instance.steeringWheelImageTargets.ClearAllGraphics();
                }
                break;
            case SimDeviceType.Wheelbase:
                var wheelbase = WheelbaseDataMediator.GetCurrentRenroTorWheelbase();
                if (serialNumber == wheelbase?.SerialNumber)
                {
                    Instance.wheelbaseImageTargets.ClearAllGraphics();
                }

                break;
            case SimDeviceType.Pedal:
                var pedal = MediatorPedalsMaster.CurrentPedal;
                if (serialNumber == pedal?.SerialNumber)
                {
                    Instance.pedalImageTargets.ClearAllGraphics();
                }

                break;
        }
    }

    /// <summary>
    /// Only the pedal type does anything here. For each pedal handler that uses a 3D model, the
    /// model object is hidden, and a missing object is logged and skipped.
    /// </summary>
    private static void DisableAllRenderersForType(SimDeviceType deviceType)
    {
        if (deviceType == SimDeviceType.Pedal)
        {
            foreach (var productGraphicsDataHandler in Instance.pedalProductGraphicsDataHandlers)
            {
                if (productGraphicsDataHandler.Use3DModel)
                {
                    if (productGraphicsDataHandler.ModelObject3D != null)
                    {
                        productGraphicsDataHandler.ModelObject3D.SetActive(false);
                    }
                    else
                    {
                        Debug.LogWarning("Gameobject in ProductGraphicsHandler was null. Skipping");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each case dereferences the current device from its mediator, so that device must be present
    /// when this is called with that type.
    /// </summary>
    public static void ActivateCurrentDevice(SimDeviceType deviceType)
    {
        switch (deviceType)
        {
            case SimDeviceType.Pedal:
                var pedal = MediatorPedalsMaster.CurrentPedal;
                // The clutch state is passed as the expansion flag used when matching pedal
                // graphics.
                ActivatePedalDevice(pedal.GetPedalIdentifier(), pedal.ClutchConnected);
                break;
            case SimDeviceType.Wheelbase:
                ActivateWheelbaseDevice(WheelbaseDataMediator.GetCurrentRenroTorWheelbase().GetDeviceIdentifier());
                break;
            case SimDeviceType.SteeringWheel:
                ActivateWheelDevice(MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel().GetDeviceIdentifier());
                break;
        }
    }

    private static void ActivatePedalDevice(RenroTorDeviceIdentifier identifier, bool deviceExpansionEnabled = false)
    {
        // The type pattern fails for null as well as for a non-pedal identifier, and either way
        // nothing is updated.
        if (!(identifier is RenroTorPedalIdentifier pedalIdentifier))
        {
            Debug.LogError("Something went wrong when trying to cast to pedal identifier. Identifier is null.");
            return;
        }

        SimDeviceClass deviceClass;
        SimDeviceManufacturer deviceManufacturer;

        // Device override
        if (MediatorPedalsMaster.ActivePedalsHaveOverrides())
        {
            // With overrides active, the class comes from the override and the manufacturer is set
            // to a fixed value rather than the identifier's own.
            deviceClass = DeviceUpgradeMediator.FindPedalClassFromOverride(MediatorPedalsMaster.CurrentPedal);
            deviceManufacturer = SimDeviceManufacturer.Calvelin;

            // Fallback to device base class if override class was none. (No device overrides for instance)
            if (deviceClass == SimDeviceClass.None)
            {
                // An override that resolves to None falls back to both values from the identifier,
                // so class and manufacturer always come from the same source.
                deviceClass = identifier.DeviceClass;
                deviceManufacturer = identifier.DeviceManufacturer;
            }
        }
        else
        {
            // No overrides, use the device's own class.
            deviceClass = identifier.DeviceClass;
            deviceManufacturer = identifier.DeviceManufacturer;
        }

        // IsSingles is used as the variant flag compared against each handler's deviceVariant.
        UpdateProductGraphicsToFitDevice(deviceClass, deviceManufacturer, Instance.pedalProductGraphicsDataHandlers, deviceExpansionEnabled, pedalIdentifier.IsSingles);
    }

    private static void ActivateWheelbaseDevice(RenroTorDeviceIdentifier identifier)
    {
        // Wheelbases always match with variant and expansion off, so only handlers whose
        // deviceVariant is false can fit.
        UpdateProductGraphicsToFitDevice(identifier.DeviceClass, identifier.DeviceManufacturer, Instance.wheelbaseProductGraphicsDataHandlers, false, false);
    }

    private static void ActivateWheelDevice(RenroTorDeviceIdentifier identifier)
    {
        // A null identifier or one of another type logs an error and leaves the wheel graphics as
        // they are.
        if (!(identifier is RenroTorSteeringWheelIdentifier wheelIdentifier))
        {
            Debug.LogError("Something went wrong when trying to cast to wheel identifier. Identifier is null.");
            return;
        }

        // The steering wheel handler list is searched by class, manufacturer and wheel type, and
        // only the first match is applied.
        UpdateProductGraphicsToFitWheelDevice(wheelIdentifier.DeviceClass, wheelIdentifier.DeviceManufacturer, wheelIdentifier.SteeringWheelType, Instance.SteeringWheelProductGraphicsDataHandlers);
    }
}
