using System;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrystalLauncherInstaller.Tests
{
    public class RuntimesModelTests : IDisposable
    {
        internal const string Xml = "<winWrapper><executable><md5>0</md5><downloadUrl>http://127.0.0.1/launcher.jar</downloadUrl></executable><runtimes>"
            + "<runtime><name>stable</name><version>8</version><def>true</def></runtime>"
            + "<runtime><name>beta</name><version>17</version><def>false</def></runtime></runtimes></winWrapper>";

        private readonly LocalServer server = new LocalServer();
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public RuntimesModelTests()
        {
            Program._SetupConfigDir = dir;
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

        [Fact]
        public void FetchDownloadsAndCachesTheList()
        {
            server.Files["runtimes.xml"] = Encoding.UTF8.GetBytes(Xml);

            RuntimesModel model = RuntimesModel.Fetch();

            Assert.Equal(new[] { "stable", "beta" }, model.Runtimes.Runtime.ConvertAll(r => r.Name));
            Assert.Equal(Xml, File.ReadAllText(Path.Combine(dir, "crystalRuntime")));
        }

        [Fact]
        public void FetchUsesTheCachedListWhenTheServerFailsAndThrowsWithoutOne()
        {
            server.Files["runtimes.xml"] = Encoding.UTF8.GetBytes("<broken");
            Assert.ThrowsAny<Exception>(() => RuntimesModel.Fetch());

            File.WriteAllText(Path.Combine(dir, "crystalRuntime"), Xml);
            Assert.Equal("beta", RuntimesModel.Fetch().Runtimes.Runtime[1].Name);
            Assert.Equal(Xml, File.ReadAllText(Path.Combine(dir, "crystalRuntime")));

            server.Dispose();
            Assert.Equal("beta", RuntimesModel.Fetch().Runtimes.Runtime[1].Name);
            Directory.Delete(dir, true);
            Assert.ThrowsAny<Exception>(() => RuntimesModel.Fetch());
        }

        [Fact]
        public void CurrentRuntimeTakesTheChosenBranchElseTheDefault()
        {
            File.WriteAllText(Path.Combine(Program.GetSetupConfigDir(), "crystalRuntimeBranch"), "beta\n");
            server.Files["runtimes.xml"] = Encoding.UTF8.GetBytes(Xml);
            RuntimesModel model = RuntimesModel.Fetch();

            Assert.Equal("beta", model.CurrentRuntime().Name);

            File.WriteAllText(Path.Combine(dir, "crystalRuntimeBranch"), "gone");
            Assert.Equal("stable", model.CurrentRuntime().Name);
            Assert.Equal("stable", File.ReadAllText(Path.Combine(dir, "crystalRuntimeBranch")));
        }
    }
}
