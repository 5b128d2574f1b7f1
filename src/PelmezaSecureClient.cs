using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace AIONLoginDownloader
{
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

        /// <summary>
        /// Built-in settings that any loaded configuration starts from.
        /// </summary>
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

    /// <summary>
    /// Shape of the downloaded file list. JavaScriptSerializer maps JSON keys to fields by name, so
    /// renaming a field breaks parsing.
    /// </summary>
    public class DownloadManifest
    {
        public List<DownloadItem> Files;
    }

    public class DownloadItem
    {
        public string Name;
        public string Url;
        /// <summary>
        /// Used as a second source when Url cannot be used.
        /// </summary>
        public string FallbackUrl;
        public string Path;
        public string Sha256;
        /// <summary>
        /// Size is in bytes. It is a long, so files over 2 GB fit.
        /// </summary>
        public long Size;
    }

    /// <summary>
    /// Reply from the sign-in service, read by the same name-based mapping.
    /// </summary>
    public class AuthResponse
    {
        public bool Success;
        public string Token;
        public string Message;
    }
}
