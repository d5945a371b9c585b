/*
 * XML binding for a download element, the file entries a runtime chooses between by architecture.
 */
namespace CrystalLauncherInstaller
{
	using System.Collections.Generic;
	using System.Xml.Serialization;

    [XmlRoot(ElementName = "download")]
	public class Download
    {

        [XmlElement(ElementName = "file")]
        public List<SingleFile> File { get; set; }

    }
}
