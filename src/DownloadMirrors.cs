/*
 * XML binding for the mirror URL templates, from which a runtime picks one at random.
 */
namespace CrystalLauncherInstaller
{
	using System.Collections.Generic;
	using System.Xml.Serialization;

    [XmlRoot(ElementName = "downloadMirrors")]
	public class DownloadMirrors
    {

        [XmlElement(ElementName = "mirror")]
        public List<string> Mirror { get; set; }

    }
}
