/*
 * Defines a launcher window that loads settings, signs an account in against a web endpoint and
 * starts the game with the token it gets back. Settings begin as AppConfig.Default and are
 * overwritten field by field from launcher.json in the form's constructor, which also stacks the
 * controls and fetches the notice and alert texts. Start posts the credentials, checks for blocked
 * tools, launches the process and can enable a timer whose Watch handler repeats that check.
 * Blocked is shared by both paths and writes what it found into the status label.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace AIONLoginDownloader
{
    /// <summary>
    /// Holds every setting the launcher reads; Default supplies the starting values, and any public
    /// field can be replaced by a key of the same name in launcher.json.
    /// </summary>
    public class AppConfig
    {
        public string Title;
        public string RegisterUrl;
        public string AuthUrl;
        public string NoticeUrl;
        public string AlertUrl;
        public string NoticeFile;
        public string ManifestUrl;
        public string DownloadDirectory;
        public string GameExecutable;
        public string GameArguments;
        public string GameWorkingDirectory;
        public string BackgroundImage;
        public string LauncherVersion;
        public string DiscordUrl;
        public string GuideUrl;
        public string AuthenticMark;
        public bool MonitorAfterLaunch;
        public bool CloseGameOnBlockedTool;
        public int MaxConcurrentDownloads;
        public List<string> BlockedProcesses;
        public List<string> BlockedFiles;
        public List<DownloadItem> Files;

        public static AppConfig Default()
        {
            return new AppConfig
            {
                Title = "AION-亞洲服",
                RegisterUrl = "",
                AuthUrl = "",
                NoticeUrl = "",
                AlertUrl = "",
                NoticeFile = "notice.txt",
                ManifestUrl = "",
                DownloadDirectory = ".",
                GameExecutable = @"bin64\AION.bin",
                GameArguments = "-ip:127.0.0.1 -port:2106 -cc:2 -lang:ENG -loginex",
                GameWorkingDirectory = ".",
                BackgroundImage = "launcher-bg.png",
                LauncherVersion = "AION亞洲服｜官方登入器",
                DiscordUrl = "",
                GuideUrl = "https://launcher.example",
                AuthenticMark = "AION-亞洲服登入器 1.0 · launcher.example",
                MonitorAfterLaunch = true,
                CloseGameOnBlockedTool = true,
                MaxConcurrentDownloads = 3,
                BlockedProcesses = new List<string> { "cheatengine", "x64dbg", "ollydbg", "processhacker" },
                BlockedFiles = new List<string>(),
                Files = new List<DownloadItem>()
            };
        }
    }

    public class DownloadManifest
    {
        public List<DownloadItem> Files;
    }

    public class DownloadItem
    {
        public string Name;
        public string Url;
        public string FallbackUrl;
        public string Path;
        public string Sha256;
        public long Size;
    }

    public class AuthResponse
    {
        public bool Success;
        public string Token;
        public string Message;
    }

    public class LauncherForm : Form
    {
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private readonly WebClient web = new WebClient { Encoding = Encoding.UTF8 };
        /// <summary>
        /// Fires every 3000 ms, so a running game is checked about every three seconds once Start
        /// enables it.
        /// </summary>
        private readonly Timer monitor = new Timer { Interval = 3000 };
        private readonly AppConfig config = AppConfig.Default();
        public readonly TextBox account = new TextBox();
        public readonly TextBox password = new TextBox { UseSystemPasswordChar = true };
        public readonly Label status = new Label();
        public Process game;

        public LauncherForm()
        {
            // Each key that launcher.json holds replaces the field of that name.
            var file = File.Exists("launcher.json") ? File.ReadAllText("launcher.json") : "{}";
            foreach (var pair in json.Deserialize<Dictionary<string, object>>(file))
            {
                // Keys with no matching public field give null here, and the null-conditional call
                // then skips the whole assignment, conversion included.
                var field = typeof(AppConfig).GetField(pair.Key);
                field?.SetValue(config, json.ConvertToType(pair.Value, field.FieldType));
            }
            Text = config.Title;
            AutoSize = true;
            BackgroundImage = File.Exists(config.BackgroundImage) ? Image.FromFile(config.BackgroundImage) : null;
            Add(new Label { Text = config.LauncherVersion });
            Add(new Label { Text = config.AuthenticMark });
            Add(account);
            Add(password);
            Add(new Button { Text = "Start" }).Click += (sender, e) => Start();
            Add(status);
            AddLink("Register", config.RegisterUrl);
            AddLink("Discord", config.DiscordUrl);
            AddLink("Guide", config.GuideUrl);
            // A notice URL takes priority over the local notice file; with neither, the box stays
            // empty.
            Add(new TextBox { Multiline = true, ReadOnly = true, Height = 99 }).Text = config.NoticeUrl != ""
                ? web.DownloadString(config.NoticeUrl)
                : File.Exists(config.NoticeFile) ? File.ReadAllText(config.NoticeFile) : "";
            var alert = config.AlertUrl != "" ? web.DownloadString(config.AlertUrl) : "";
            // The alert is only shown if it holds more than whitespace, and only once the form has
            // appeared.
            if (alert.Trim() != "")
            {
                Shown += (sender, e) => MessageBox.Show(alert);
            }
            monitor.Tick += (sender, e) => Watch();
        }

        private T Add<T>(T control) where T : Control
        {
            // Stacks each control below the previous ones, 28 pixels apart; for example the third
            // control added, with Count at 2, lands at y = 2 * 28 + 9 = 65.
            control.SetBounds(9, Controls.Count * 28 + 9, 380, control.Height);
            Controls.Add(control);
            return control;
        }

        private void AddLink(string text, string url)
        {
            // An empty URL leaves the link disabled, so Process.Start is never reached with an
            // empty string.
            Add(new LinkLabel { Text = text, Enabled = url != "" }).LinkClicked += (sender, e) => Process.Start(url);
        }

        public async Task Start()
        {
            // Sent as form fields; the reply must be JSON matching AuthResponse.
            var form = new NameValueCollection { { "account", account.Text }, { "password", password.Text } };
            try
            {
                var auth = json.Deserialize<AuthResponse>(Encoding.UTF8.GetString(await web.UploadValuesTaskAsync(config.AuthUrl, form)));
                // The server's message is shown whether or not sign-in succeeded.
                status.Text = auth.Message;
                // Blocked runs only after a successful sign-in, so no tool scan happens on
                // failure.
                if (auth.Success && !Blocked())
                {
                    // The token is appended after the configured arguments, e.g. "... -loginex
                    // -token:abc".
                    game = Process.Start(new ProcessStartInfo(config.GameExecutable, config.GameArguments + " -token:" + auth.Token)
                    {
                        WorkingDirectory = config.GameWorkingDirectory,
                        UseShellExecute = false
                    });
                    status.Text = "Game started.";
                    // With MonitorAfterLaunch false the timer stays off and Watch never runs.
                    monitor.Enabled = config.MonitorAfterLaunch;
                }
            }
            catch (Exception ex)
            {
                // Network, JSON and process start failures all end here, so they surface only as
                // status text.
                status.Text = ex.Message;
            }
        }

        /// <summary>
        /// Runs on the monitor's tick while the game runs.
        /// </summary>
        public void Watch()
        {
            // Turns the timer off for good once the game has exited, so later ticks stop.
            monitor.Enabled = !game.HasExited;
            if (monitor.Enabled && Blocked() && config.CloseGameOnBlockedTool)
            {
                game.Kill();
            }
        }

        private bool Blocked()
        {
            // Process names are lowercased before the substring test, so "CheatEngine-x86_64"
            // matches the entry "cheatengine"; files are only checked when no process matched.
            var found = Process.GetProcesses().Select(process => process.ProcessName)
                .FirstOrDefault(name => config.BlockedProcesses.Any(name.ToLower().Contains))
                ?? config.BlockedFiles.FirstOrDefault(File.Exists);
            // When nothing is found, the earlier status text is left unchanged.
            status.Text = found != null ? "Blocked tool found: " + found : status.Text;
            return found != null;
        }
    }
}
