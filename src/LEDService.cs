/*
 * Drives the colours of a connected LED device through a shared DAO, handing each request to it
 * rather than sending directly. Single-colour sets can pass through an LED colour correction
 * first, and a set is kept on the device object only when the device echoes it back. Full updates
 * copy the pedal mediator's transmission buffer into device.Leds, send it in packets of at most 19
 * LEDs, and clear the buffer's isBeingTransmitted flag however the sending ends.
 */
using System;
using System.Drawing;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.RenroTorDevices.Devices;
using Race_Hub_Scripts.RenroTorDevices.DataObjects.DeviceLeds;
using QuavaVex.Utils;
using Mediators.LedRendering;
using UnityEngine;
using Color = System.Drawing.Color;

public class LEDService
{
    private readonly SafeFileHandleDAOExtended DAO;
    private RenroTorDevice device;

    public LEDService(SafeFileHandleDAOExtended dao, RenroTorDevice device)
    {
        DAO = dao;
        this.device = device;
    }

    public void SetRGB(Color color, bool compensateColor = true)
    {
        DAO.queue.Enqueue(() =>
        {
            // With compensation the colour goes to a Unity colour, through the LED correction and
            // back to a System colour; the result replaces the captured color, so the packet and
            // the echo comparison both use the corrected value.
            if (compensateColor)
            {
                var convertedToUnityColor = ConverterUtil.ConvertSystemColorToUnityColor(color);
                convertedToUnityColor = ColorUnityColorToLEDConversionUtil.GetLEDColor(convertedToUnityColor);
                color = ConverterUtil.ConvertUnityColorToSystemColor(convertedToUnityColor);
            }

            var response = DAO.SendDataWithReturn(LEDUtilPIC.CreateSetRGBDataPackage(color));
            // Bytes 2..4 of the reply hold R, G and B; only a colour the device confirms is
            // stored.
            var resultColor = Color.FromArgb(response[2],
                response[3], response[4]);
            if (resultColor.Equals(color))
            {
                device.RGB = color;
            }
        });
    }

    public void GetRGB()
    {
        // The reported colour is stored as it arrives, with no comparison against an earlier
        // value.
        DAO.AddToQueue(() =>
        {
            var response = DAO.SendDataWithReturn(LEDUtilPIC.CreateGetRGBBrightnessDataPackage());
            var resultColor = Color.FromArgb(response[2],
                response[3], response[4]);

            device.RGB = resultColor;
        });
    }

    public void SetAllLedsWithAction(bool useReplacementQueue = true)
    {
        // By default the send is handed to DAO.SendAllLeds; passing false puts it on the same
        // queue as the single-colour requests instead.
        if (useReplacementQueue)
            DAO.SendAllLeds(SetArgbColorsSequential);
        else
            DAO.queue.Enqueue(SetArgbColorsSequential);
    }

    private void SetArgbColorsSequential()
    {
        var ledCount = device.Leds.Count;
        var offset = 0;
        // Packet layout: byte 0 collection, byte 1 command, byte 2 LED count, bytes 3 and 4 the
        // start offset high then low, then one R, G, B triple per LED from byte 5.
        var data = new byte[64];
        data[0] = (byte) DeviceCollection.General;
        data[1] = (byte) RenroTorDeviceCommand.USB_COMMAND_WHEEL;

        LedColorBuffer buffer = LedMediatorPedals.GetBufferForTransmission();

        var bufferedLeds = buffer.GetBuffer();

        // Buffer entries overwrite device.Leds by index, so the packets below carry the mediator's
        // latest colours.
        for (var colorIndex = 0; colorIndex < bufferedLeds.Count; colorIndex++)
        {
            var ledColor = bufferedLeds[colorIndex];
            device.Leds[colorIndex] = ledColor;
        }
        
        while (offset < ledCount)
        {
            var ledsToTransmit = ledCount - offset;
            // At most 19 LEDs fit, since 5 + 19 × 3 = 62 of the 64 bytes; with 45 LEDs the packets
            // carry 19, 19 and 7 LEDs at offsets 0, 19 and 38.
            var count = ledsToTransmit >= 19 ? 19 : ledsToTransmit;

            data[2] = (byte) (count & byte.MaxValue);
            data[3] = (byte) (offset >> 8);
            data[4] = (byte) (offset & byte.MaxValue);

            for (var i = 0; i < count; i++)
            {
                // Each colour gets the same LED correction that SetRGB applies when compensating.
                var systemColor = ConverterUtil.ConvertUnityColorToSystemColor(ColorUnityColorToLEDConversionUtil.GetLEDColor(device.Leds[i + offset].Color));
                data[5 + i * 3] = systemColor.R;
                data[6 + i * 3] = systemColor.G;
                data[7 + i * 3] = systemColor.B;
            }

            // A failed send stops the remaining packets; the flag is cleared here and again after
            // the loop, so it is released on every exit, including when there are zero LEDs.
            if (!DAO.SendDataNoRead(data))
            {
                ErrorInformer.AddMessageWithTrace($"Pedal LED colors were not set successfully - breaking..",
                    Environment.StackTrace);
                buffer.isBeingTransmitted = false;
                break;
            }

            offset += count;
        }
        
        buffer.isBeingTransmitted = false;
    }
}
