/*
 * XML binding for one runtime download variant: its arch tag, matched against "32" or "64", plus a
 * file name and an MD5 string.
 */
namespace CrystalLauncherInstaller
{
	using System.Xml.Serialization;

    [XmlRoot(ElementName = "file")]
	public class SingleFile
    {

        [XmlElement(ElementName = "arch")]
        public string Arch { get; set; }

        [XmlElement(ElementName = "file")]
        public string File { get; set; }

        [XmlElement(ElementName = "md5")]
        public string Md5 { get; set; }

    }

}
