/*
 * Tests the installer's download, caching and launch steps against a LocalServer on the loopback
 * address, each in a fresh temporary setup folder. Each test object points Program's setup folder
 * and CRYSTAL_RUNTIME_URL at its own folder and server. Dispose stops the server and deletes the
 * folder. Parallel runs are disabled because both settings are shared by the whole process.
 * Statuses reported through the callback are gathered in statuses and compared with the English
 * texts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zip;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrystalLauncherInstaller.Tests
{
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// Two runtimes, and only stable is marked default, which is the one CurrentRuntime falls
        /// back to.
        /// </summary>
        const string Xml = "<winWrapper><runtimes><runtime><name>stable</name><def>true</def></runtime>"
            + "<runtime><name>beta</name><def>false</def></runtime></runtimes></winWrapper>";

        private readonly LocalServer server = new LocalServer();
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<string> statuses = new List<string>();

        public InstallerTests()
        {
            Program._SetupConfigDir = dir;
            Program.Lang.LoadEnglish();
            Environment.SetEnvironmentVariable("CRYSTAL_RUNTIME_URL", server.Url + "runtimes.xml");
        }

        public void Dispose()
        {
            server.Dispose();
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Publishes data under name and returns its MD5 as 32 lowercase hex digits. BitConverter
        /// gives dash-separated upper-case pairs such as "0A-1B", so the dashes are removed and the
        /// case lowered.
        /// </summary>
        private string Serve(string name, byte[] data)
        {
            server.Files[name] = data;
            return BitConverter.ToString(MD5.Create().ComputeHash(data)).Replace("-", "").ToLower();
        }

        private Runtime MakeRuntime(string md5)
        {
            // Both architectures name the same jre.zip, so the result does not depend on the test
            // machine. The server records the request as jre.zip, showing that #filename# in the
            // mirror is replaced by the file name.
            return new Runtime
            {
                Name = "stable",
                DownloadMirrors = new DownloadMirrors { Mirror = new List<string> { server.Url + "#filename#" } },
                Download = new Download { File = new List<SingleFile> { new SingleFile { Arch = "32", File = "jre.zip", Md5 = md5 }, new SingleFile { Arch = "64", File = "jre.zip", Md5 = md5 } } }
            };
        }

        [Fact]
        public void FetchCachesTheListAndFallsBackToItWhenTheServerFails()
        {
            // Nothing is served yet and no cache exists, so the first fetch throws.
            Assert.ThrowsAny<Exception>(() => RuntimesModel.Fetch());

            Serve("runtimes.xml", Encoding.UTF8.GetBytes(Xml));
            Assert.Equal("beta", RuntimesModel.Fetch().Runtimes.Runtime[1].Name);
            // A successful fetch stores the raw XML as crystalRuntime in the setup folder.
            Assert.Equal(Xml, File.ReadAllText(Path.Combine(dir, "crystalRuntime")));

            // Unparsable XML, and later an unreachable server, both fall back to the cached copy,
            // which stays unchanged.
            Serve("runtimes.xml", Encoding.UTF8.GetBytes("<broken"));
            Assert.Equal("beta", RuntimesModel.Fetch().Runtimes.Runtime[1].Name);
            server.Dispose();
            Assert.Equal("beta", RuntimesModel.Fetch().Runtimes.Runtime[1].Name);
            Assert.Equal(Xml, File.ReadAllText(Path.Combine(dir, "crystalRuntime")));
        }

        [Fact]
        public void CurrentRuntimeTakesTheChosenBranchElseTheDefault()
        {
            // The trailing newline is ignored, so "beta\n" selects beta.
            File.WriteAllText(Path.Combine(Program.GetSetupConfigDir(), "crystalRuntimeBranch"), "beta\n");
            Serve("runtimes.xml", Encoding.UTF8.GetBytes(Xml));
            RuntimesModel model = RuntimesModel.Fetch();
            Assert.Equal("beta", model.CurrentRuntime().Name);

            // An unknown branch falls back to the default, and the file is rewritten with its
            // name.
            File.WriteAllText(Path.Combine(dir, "crystalRuntimeBranch"), "gone");
            Assert.Equal("stable", model.CurrentRuntime().Name);
            Assert.Equal("stable", File.ReadAllText(Path.Combine(dir, "crystalRuntimeBranch")));
        }

        [Fact]
        public void InstallRuntimeDownloadsAndUnpacksUnlessBothAreKept()
        {
            MemoryStream archive = new MemoryStream();
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("bin/javaw.exe", "java");
                zip.Save(archive);
            }
            Runtime runtime = MakeRuntime(Serve("jre.zip", archive.ToArray()));

            Assert.True(Program.InstallRuntime(runtime, statuses.Add));
            // The second call neither downloads nor reports anything, so the totals stay at one
            // request and two messages.
            Assert.True(Program.InstallRuntime(runtime, statuses.Add));
            Assert.Equal(1, server.Requests["jre.zip"]);
            Assert.Equal(new[] { "Downloading runtime...", "Extracting runtime..." }, statuses);

            // After the runtime folder is deleted, the next call downloads again and unpacks into
            // runtime/stable.
            Directory.Delete(Path.Combine(dir, "runtime"), true);
            Assert.True(Program.InstallRuntime(runtime, statuses.Add));
            Assert.Equal(2, server.Requests["jre.zip"]);
            Assert.Equal("java", File.ReadAllText(Path.Combine(dir, "runtime", "stable", "bin", "javaw.exe")));
        }

        [Fact]
        public void InstallRuntimeGivesUpAfterThreeDamagedDownloads()
        {
            Serve("jre.zip", Encoding.UTF8.GetBytes("damaged"));

            // Three attempts are made, each reported as a damaged file, before InstallRuntime
            // returns false without leaving a runtime folder.
            Assert.False(Program.InstallRuntime(MakeRuntime("00000000000000000000000000000000"), statuses.Add));
            Assert.Equal(3, server.Requests["jre.zip"]);
            Assert.Contains("Damaged file jre.zip", statuses);
            Assert.False(Directory.Exists(Path.Combine(dir, "runtime")));
        }

        [Fact]
        public void UpdateLauncherDownloadsOnlyWhenTheMd5Differs()
        {
            // An existing launcher.jar with other contents is replaced. The second call finds a
            // matching MD5 and skips the download.
            File.WriteAllText(Path.Combine(Program.GetSetupConfigDir(), "launcher.jar"), "old");
            Executable executable = new Executable { Md5 = Serve("launcher.jar", Encoding.UTF8.GetBytes("new")), DownloadUrl = server.Url + "launcher.jar" };

            Assert.True(Program.UpdateLauncher(executable, statuses.Add));
            Assert.True(Program.UpdateLauncher(executable, statuses.Add));
            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "launcher.jar")));
            Assert.Equal(1, server.Requests["launcher.jar"]);
            Assert.Equal(new[] { "Downloading file launcher.jar..." }, statuses);
        }

        [Fact]
        public void WorkEndsQuietlyWhenTheWindowIsClosedFirst()
        {
            // The disposed form has no handle, so Work's first Invoke throws. The test passes if
            // Work catches this and returns without trying to show a message.
            InstallerForm form = new InstallerForm();
            form.Dispose();
            form.Work();
        }

        [Fact]
        public void StartLauncherRunsJavawOnTheLauncherFileInTheSetupFolder()
        {
            // A shell script is written at the javaw.exe path and made executable with chmod. It
            // echoes its arguments into args.txt in its current directory.
            string javaw = Path.Combine(dir, "runtime", "stable", "bin", "javaw.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(javaw));
            File.WriteAllText(javaw, "#!/bin/sh\necho \"$@\" > args.txt\n");
            Process.Start("chmod", "+x " + javaw).WaitForExit();

            // Only the runtime name and the executable URL are given. The assertion expects -jar
            // with the setup folder's launcher.jar, and args.txt in the setup folder as the
            // working directory.
            Program.StartLauncher(new Runtime { Name = "stable" }, new Executable { DownloadUrl = server.Url + "launcher.jar" }).WaitForExit();
            Assert.Equal("-jar " + Path.Combine(dir, "launcher.jar") + "\n", File.ReadAllText(Path.Combine(dir, "args.txt")));
        }
    }
}
