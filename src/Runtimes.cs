/*
 * XML binding for the runtimes list that CurrentRuntime scans for a chosen entry.
 */
namespace CrystalLauncherInstaller
{
	using System.Collections.Generic;
	using System.Xml.Serialization;

    [XmlRoot(ElementName = "runtimes")]
	public class Runtimes
    {

        [XmlElement(ElementName = "runtime")]
        public List<Runtime> Runtime { get; set; }

    }
}
