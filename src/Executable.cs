/*
 * XML binding for the executable element, which holds a download URL and its MD5 string.
 */
namespace CrystalLauncherInstaller
{
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "executable")]
    public class Executable
    {

        [XmlElement(ElementName = "md5")]
        public string Md5 { get; set; }

        [XmlElement(ElementName = "downloadUrl")]
        public string DownloadUrl { get; set; }

    }

}
