/*
 * Picks the UI language from the system culture and checks that a writable config directory
 * exists, letting the user choose another folder if it is not writable. It then runs
 * InstallerForm. The static helpers download the runtime archive and the launcher file, verify
 * each by MD5, extract the runtime zip and start the launcher jar with the bundled javaw. Every
 * path is built through GetSetupConfigDir, so a folder picked in Main redirects all later
 * downloads and logging. LogWritter appends timestamped lines to launchlog.txt in that same
 * directory.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Security.Principal;
using Ionic.Zip;
using Microsoft.VisualBasic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;

namespace CrystalLauncherInstaller
{
    static class Program
    {
        internal static LangMan Lang = new LangMan();

        /// <summary>
        /// Defaults to a folder under roaming AppData; Main overwrites it when the user picks
        /// another folder.
        /// </summary>
        internal static string _SetupConfigDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".crystalLauncher");

        /// <summary>
        /// CreateDirectory does nothing when the folder already exists, so callers can use this on
        /// every path build to get a folder that is present.
        /// </summary>
        public static string GetSetupConfigDir()
        {
            Directory.CreateDirectory(_SetupConfigDir);
            return _SetupConfigDir;
        }

        [STAThread]
        static void Main()
        {
            // Any culture other than Polish falls back to English.
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "pl")
            {
                Lang.LoadPolish();
            }
            else
            {
                Lang.LoadEnglish();
            }

            Application.EnableVisualStyles();
            // Appending an empty string tests write access to the log file. On failure the user
            // sees the error and picks a new folder, and the loop retries with it. Cancelling the
            // dialog exits without showing the form.
            while (true)
            {
                try
                {
                    File.AppendAllText(Path.Combine(GetSetupConfigDir(), "launchlog.txt"), "");
                    break;
                }
                catch (Exception e)
                {
                    MessageBox.Show(String.Format(Lang.notacces, _SetupConfigDir, e.Message, e.StackTrace), Lang.info);
                    using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                    {
                        if (dialog.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }
                        _SetupConfigDir = dialog.SelectedPath;
                    }
                }
            }

            Application.Run(new InstallerForm());
        }

        /// <summary>
        /// Returns false only when the download fails. Exceptions from reading or extracting the
        /// zip propagate to the caller.
        /// </summary>
        public static bool InstallRuntime(Runtime runtime, Action<string> status)
        {
            SingleFile file = runtime.GetDownloadForMyArch();
            string archive = Path.Combine(GetSetupConfigDir(), file.File);
            string runtimeDir = Path.Combine(GetSetupConfigDir(), "runtime", runtime.Name);
            // If the archive is missing or mismatched, or the runtime folder is gone, the archive
            // is downloaded again and then re-extracted.
            if (Md5Equals(archive, file.Md5) && Directory.Exists(runtimeDir))
            {
                return true;
            }

            status(Lang.dl_dlruntime);
            // The URL is passed as a delegate, so it is evaluated again on each download attempt.
            if (!DownloadChecked(() => runtime.GetDownloadUrl(file.File), archive, file.Md5, status))
            {
                return false;
            }

            status(Lang.dl_extractruntime);
            using (ZipFile zip = ZipFile.Read(archive))
            {
                zip.ExtractAll(runtimeDir, ExtractExistingFileAction.OverwriteSilently);
            }
            return true;
        }

        public static bool UpdateLauncher(Executable executable, Action<string> status)
        {
            string path = GetLauncherPath(executable);
            if (Md5Equals(path, executable.Md5))
            {
                return true;
            }

            status(String.Format(Lang.dl_file, Path.GetFileName(path)));
            return DownloadChecked(() => executable.DownloadUrl, path, executable.Md5, status);
        }

        public static Process StartLauncher(Runtime runtime, Executable executable)
        {
            // Runs the launcher jar with javaw from runtime/<Name>/bin under the config folder.
            // The jar path is quoted so that spaces in it survive argument parsing.
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(GetSetupConfigDir(), "runtime", runtime.Name, "bin", "javaw.exe"), "-jar \"" + GetLauncherPath(executable) + "\"");
            info.WorkingDirectory = GetSetupConfigDir();
            info.UseShellExecute = false;
            return Process.Start(info);
        }

        private static string GetLauncherPath(Executable executable)
        {
            // Uses only the last segment of the URL path; LocalPath excludes the query, so
            // ".../files/launcher.jar?v=2" gives "launcher.jar".
            return Path.Combine(GetSetupConfigDir(), Path.GetFileName(new Uri(executable.DownloadUrl).LocalPath));
        }

        private static bool DownloadChecked(Func<string> url, string path, string md5, Action<string> status)
        {
            // Makes up to three attempts, each overwriting the file at path. A hash mismatch
            // reports the damaged file, and an exception is logged; both lead to another try.
            // After the third failure it returns false.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    using (WebClient wc = new WebClient())
                    {
                        wc.DownloadFile(url(), path);
                    }
                    if (Md5Equals(path, md5))
                    {
                        return true;
                    }
                    status(String.Format(Lang.dl_damagedfile, Path.GetFileName(path)));
                }
                catch (Exception e)
                {
                    LogWritter.Instance.WriteLine(e.ToString());
                }
            }
            return false;
        }

        private static bool Md5Equals(string path, string md5)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            using (MD5 hash = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                // BitConverter yields uppercase pairs joined by hyphens, such as "D4-1D-8C…".
                // Removing the hyphens and ignoring case lets the stored hash be written in
                // lowercase.
                return BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", "").Equals(md5, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>
    /// Extends TextWriter, overriding only Write(string) and WriteLine(string) to route text into
    /// launchlog.txt.
    /// </summary>
    public class LogWritter : TextWriter
    {
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        private static LogWritter _Instance;
        /// <summary>
        /// The single instance is created on first access.
        /// </summary>
        public static LogWritter Instance { get {
            if (_Instance == null)
            {
                _Instance = new LogWritter();
            }
            return _Instance;
        } }

        public override void WriteLine(string strLog)
        {
            Write(strLog + Environment.NewLine);
        }

        public override void Write(string strLog)
        {
            // Frame 2 skips this method and its caller. When a message comes through WriteLine,
            // this records the method that called WriteLine.
            System.Diagnostics.StackFrame _stackFrame = new System.Diagnostics.StackFrame(2);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("[{0} {1}][{2}:{3}] {4}",
                DateTime.Now.ToShortDateString(),
                DateTime.Now.ToLongTimeString(),
                _stackFrame.GetMethod(),
                _stackFrame.GetFileLineNumber(),
                strLog);

            string outMsg = sb.ToString();

            // The message reaches debug output before the file write, so it still appears there if
            // writing fails.
            Debug.Write(outMsg);
            try
            {
                StreamWriter sw;
                FileStream fs = null;
                DirectoryInfo di = null;
                FileInfo fi;

                string logname = Path.Combine(Program.GetSetupConfigDir(), "launchlog.txt");
                fi = new System.IO.FileInfo(logname);
                di = new System.IO.DirectoryInfo(fi.DirectoryName);

                if (!di.Exists) di.Create();

                // A new file is created; an existing one is opened in Append mode so that messages
                // accumulate.
                if (!fi.Exists)
                {
                    fs = fi.Create();
                }
                else
                {
                    fs = new FileStream(logname, System.IO.FileMode.Append);
                }

                sw = new StreamWriter(fs);
                sw.Write(outMsg);

                // Closing the writer also closes the underlying stream, releasing the file for the
                // next call. Any exception is swallowed, so logging never interrupts the caller.
                sw.Close();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
