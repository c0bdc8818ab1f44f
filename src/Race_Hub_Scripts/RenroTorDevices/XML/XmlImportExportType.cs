/*
 * Names the kind of XML file, used in dialog titles and file names.
 */
namespace Race_Hub_Scripts.RenroTorDevices.XML
{
    public enum XmlImportExportType
    {
        Profile
    }
}
