/*
 * Names the manufacturers a device can come from.
 */
namespace QuavaVex.RenroTorDevices
{
    public enum SimDeviceManufacturer
    {
        Calvelin,
        Pagani
    }
}
