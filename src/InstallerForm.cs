/*
 * Shows a small fixed dialog while a background thread installs the chosen runtime, updates the
 * launcher and starts it. Work fetches the runtime list, installs the current runtime, updates the
 * launcher file, then starts the launcher and closes the window. Every status change and error is
 * passed back to the window through Invoke. The first failing step shows a message box and closes
 * the form.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CrystalLauncherInstaller
{
    class InstallerForm : Form
    {
        private Label statusLabel = new Label();
        private Button cancelButton = new Button();

        public InstallerForm()
        {
            Text = "Crystal Launcher";
            ClientSize = new Size(380, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            statusLabel.SetBounds(12, 12, 356, 44);
            cancelButton.SetBounds(278, 64, 90, 26);
            cancelButton.Text = Program.Lang.cancel;
            // Cancel only closes the window. The worker's next Invoke then throws, and the handler
            // in Work only logs that error.
            cancelButton.Click += (sender, e) => Close();
            Controls.Add(statusLabel);
            Controls.Add(cancelButton);

            // Starting on Shown means the window handle exists before the worker calls Invoke. As
            // a background thread, the worker does not keep the process alive after the window
            // closes.
            Shown += (sender, e) => new Thread(Work) { IsBackground = true }.Start();
        }

        internal void Work()
        {
            try
            {
                SetStatus(Program.Lang.dl_checkinupdate);
                RuntimesModel model;
                // A fetch failure gets its own message instead of the generic exception message.
                try
                {
                    model = RuntimesModel.Fetch();
                }
                catch (Exception)
                {
                    Fail(Program.Lang.dl_datafailed);
                    return;
                }

                Runtime runtime = model.CurrentRuntime();
                if (!Program.InstallRuntime(runtime, SetStatus))
                {
                    Fail(Program.Lang.dl_unabledlruntime);
                    return;
                }
                if (!Program.UpdateLauncher(model.Executable, SetStatus))
                {
                    Fail(Program.Lang.dl_unabledlallf);
                    return;
                }

                Program.StartLauncher(runtime, model.Executable);
                Invoke((Action)Close);
            }
            catch (Exception e)
            {
                LogWritter.Instance.WriteLine(e.ToString());
                // Once the window is closed or its handle was never created, Invoke throws. This
                // check keeps Fail from calling Invoke again, so the error is only logged.
                if (IsHandleCreated)
                {
                    Fail(Program.Lang.dl_exception);
                }
            }
        }

        /// <summary>
        /// Called from the worker thread. Invoke blocks until the label has been updated on the UI
        /// thread.
        /// </summary>
        private void SetStatus(string text)
        {
            Invoke((Action)(() => statusLabel.Text = text));
        }

        private void Fail(string message)
        {
            Invoke((Action)(() =>
            {
                MessageBox.Show(this, message, Program.Lang.info);
                Close();
            }));
        }
    }
}
