/*
 * Describes one runtime from the runtimes XML and turns it into a concrete download.
 * GetDownloadForMyArch picks the file entry whose arch matches the process bitness, and
 * GetDownloadUrl fills a randomly chosen mirror template with a file name. Select records this
 * runtime's name in the setup config directory, where RuntimesModel.CurrentRuntime reads it back
 * on the next lookup.
 */
namespace CrystalLauncherInstaller
{
	using System;
	using System.IO;
	using System.Xml.Serialization;

    [XmlRoot(ElementName = "runtime")]
	public class Runtime
    {

        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "version")]
        public string Version { get; set; }

        public override string ToString()
        {
            // Example: Name "a", Version "8" and def "true" give "a [jvm-8] (default)"; a
            // non-default runtime keeps the trailing space.
            return Name + " [jvm-" + Version + "] " + (IsDefault() ? "(default)" : "");
        }

        [XmlElement(ElementName = "def")]
        public string Def { get; set; }

        [XmlElement(ElementName = "dir")]
        public string Dir { get; set; } = "false";

        public bool IsDefault()
        {
            // Only the exact lowercase string "true" counts, and a missing def element leaves Def
            // null, which yields false.
            return "true".Equals(Def);
        }

        [XmlElement(ElementName = "downloadMirrors")]
        public DownloadMirrors DownloadMirrors { get; set; }

        [XmlElement(ElementName = "download")]
        public Download Download { get; set; }

        public void Select()
        {
            String path = Path.Combine(Program.GetSetupConfigDir(), "crystalRuntimeBranch");
            File.WriteAllText(path, Name);
        }

        public SingleFile GetDownloadForMyArch()
        {
            // Arch values are compared as the exact strings "64" or "32". The first match wins,
            // and no match throws.
            var myArch = Env.Is64Bit() ? "64" : "32";

            LogWritter.Instance.WriteLine(Name + " " + Version);
            foreach(SingleFile f in this.Download.File)
            {
                LogWritter.Instance.WriteLine(f.Arch);
                if(f.Arch == myArch)
                {
                    return f;
                }
            }

            throw new Exception("Not found valid variant!");
        }

        public string GetDownloadUrl(String fileName)
        {
            // Every occurrence of #filename# is replaced, so a mirror without the placeholder
            // comes back unchanged.
            var url = RandomMirror().Replace("#filename#", fileName);
            LogWritter.Instance.WriteLine(url);
            return url;
        }

        public string RandomMirror() {
            // An empty mirror list makes Next(0) return 0, and the indexer then throws.
            return DownloadMirrors.Mirror[new Random().Next(DownloadMirrors.Mirror.Count)];
        }

    }

}
