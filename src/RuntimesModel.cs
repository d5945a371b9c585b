/*
 * Loads the runtime catalogue and resolves which runtime to use. Fetch downloads the XML from
 * Config.RUNTIME_URL. It falls back to a cached copy in the setup config directory when the
 * network check fails, the download throws, or the text won't deserialize, and a successfully
 * parsed download overwrites that cache. CurrentRuntime then matches the name stored by
 * Runtime.Select against the list, otherwise takes the last entry marked default. It selects the
 * result again so the stored name stays in step.
 */
namespace CrystalLauncherInstaller
{
	using System;
	using System.IO;
	using System.Net;
	using System.Xml.Serialization;
    using System.Text;

	[XmlRoot(ElementName = "winWrapper")]
	public class RuntimesModel
	{

		[XmlElement(ElementName = "executable")]
		public Executable Executable { get; set; }

		[XmlElement(ElementName = "runtimes")]
		public Runtimes Runtimes { get; set; }

		public Runtime CurrentRuntime()
        {
            String currentRuntimeName = null;
            var configPath = Path.Combine(Program.GetSetupConfigDir(), "crystalRuntimeBranch");
            if(File.Exists(configPath))
            {
                // Trim drops surrounding whitespace before the name comparison. With no file, the
                // name stays null.
                currentRuntimeName = File.ReadAllText(configPath).Trim();
            }

            Runtime defaultRuntime = null;
            foreach (Runtime r in Runtimes.Runtime)
            {
                LogWritter.Instance.WriteLine(r.Def);
                if (r.IsDefault())
                {
                    LogWritter.Instance.WriteLine("def: " + r.Name);
                    defaultRuntime = r;
                }
                else
                {
                    LogWritter.Instance.WriteLine(r.Name);
                }

                // A match returns at once, so defaults listed after it are never inspected. A
                // matching entry is chosen even if it is not marked default.
                if (r != null && r.Name == currentRuntimeName)
                {
                    r.Select();
                    return r;
                }
            }

            // Reached only when no name matched. Saving the default's name replaces a stale or
            // missing selection.
            defaultRuntime.Select();
            return defaultRuntime;
        }

        public static RuntimesModel Fetch()
        {
            String newXml = null;

            String path = Path.Combine(Program.GetSetupConfigDir(), "crystalRuntime");

            using (WebClient wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                try
                {
                    // A failed connectivity check becomes an exception, so it shares the catch
                    // path with download errors.
                    if(Env.CheckNet())
                    {
					    newXml = wc.DownloadString(Config.RUNTIME_URL);
                    }
                    else
                    {
                        throw new Exception("No internet connection!");
                    }
                }
                catch(Exception e)
                {
                    // Any failure falls back to the cached XML. The original exception is rethrown
                    // only when no cache exists.
                    if(File.Exists(path))
                    {
                        newXml = File.ReadAllText(path);
                    }
                    else
                    {
                        throw e;
                    }
                }
            }

            var xmlSerializer = new XmlSerializer(typeof(RuntimesModel));

            try
            {
                var textReader = new StringReader(newXml);
                var result = (RuntimesModel)xmlSerializer.Deserialize(textReader);

                // The cache is written only after deserialization succeeds, so unparseable text
                // never replaces it. When the text came from the cache, this rewrites the same
                // content.
                File.WriteAllText(path, newXml);

                return result;
            }
            catch (Exception e)
            {
                // Parsing failed, so the cache is tried. If newXml already came from the cache,
                // the same text is parsed again and that exception propagates.
                if(File.Exists(path))
                {
                    newXml = File.ReadAllText(path);

                    var textReader = new StringReader(newXml);
                    var result = (RuntimesModel)xmlSerializer.Deserialize(textReader);

                    return result;
                }

                throw e;
            }

        }

    }
}
