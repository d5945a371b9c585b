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

namespace CrystalLauncherInstaller
{
    static class Program
    {
        internal static LangMan Lang = new LangMan();

        internal static string _SetupConfigDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".crystalLauncher");

        public static string GetSetupConfigDir()
        {
            Directory.CreateDirectory(_SetupConfigDir);
            return _SetupConfigDir;
        }

        [STAThread]
        static void Main()
        {
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "pl")
            {
                Lang.LoadPolish();
            }
            else
            {
                Lang.LoadEnglish();
            }

            Application.EnableVisualStyles();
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
    }

    public class LogWritter : TextWriter
    {
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        private static LogWritter _Instance;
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
            System.Diagnostics.StackFrame _stackFrame = new System.Diagnostics.StackFrame(2);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("[{0} {1}][{2}:{3}] {4}",
                DateTime.Now.ToShortDateString(),
                DateTime.Now.ToLongTimeString(),
                _stackFrame.GetMethod(),
                _stackFrame.GetFileLineNumber(),
                strLog);

            string outMsg = sb.ToString();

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

                sw.Close();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
