/*
 * Entry point that forces TLS 1.2 for web calls, runs the launcher form on an STA thread, and
 * turns any exception escaping it into a log file and an error box.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace AIONLoginDownloader
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            try
            {
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls12;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Application.Run(new LauncherForm());
            }
            catch (Exception ex)
            {
                // The full exception, stack trace included, goes into launcher-error.log beside
                // the executable and replaces any earlier log, while the user sees only the
                // message.
                File.WriteAllText(
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "launcher-error.log"),
                    ex.ToString(),
                    Encoding.UTF8);

                MessageBox.Show(
                    ex.Message,
                    "Launcher error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
    }
}
