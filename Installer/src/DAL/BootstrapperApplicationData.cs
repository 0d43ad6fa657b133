using System.Xml.Serialization;

namespace Installer.DAL
{
    /// <summary>
    /// BootstrapperApplicationData.xml, which the engine writes beside the application. Business
    /// reads package properties from the file itself, so nothing more is mapped here.
    /// </summary>
    [XmlRoot("BootstrapperApplicationData", Namespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData")]
    public class BootstrapperApplicationData
    {
    }
}
