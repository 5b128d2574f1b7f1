/*
 * Each test builds a fresh LauncherForm in a chosen working folder, fills in account and password,
 * waits for Start to finish and checks the status text it leaves behind.
 */
using System;
using System.Diagnostics;
using System.Threading;
using AIONLoginDownloader;
using Xunit;

namespace Tests
{
    // Needs stubs/server.py, which the README's test command starts.
    public class LauncherTests
    {
        private LauncherForm form;

        private string Start(string password, string folder = "stubs")
        {
            // The build output sits four levels below the repository root, so this points at the
            // named folder there.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory + "/../../../../" + folder;
            form = new LauncherForm();
            form.account.Text = "tester";
            form.password.Text = password;
            // No message loop runs here, so the start goes on off this thread.
            SynchronizationContext.SetSynchronizationContext(null);
            // Wait blocks until the start task ends, so status holds its final text.
            form.Start().Wait();
            return form.status.Text;
        }

        [Fact]
        public void SettingsFileReplacesTheKeysItHolds()
        {
            Assert.Equal("Blocked tool found: launcher.json", Start("secret", "tests"));
            Assert.Equal("T", form.Text);
        }

        [Fact]
        public void WrongPasswordShowsTheServersMessage()
        {
            Assert.Equal("Wrong account or password.", Start("wrong"));
        }

        [Fact]
        public void BlockedToolStopsTheStartOrClosesTheGame()
        {
            // A copy of sleep under a blocked tool's name; the argument 9 keeps it alive for nine
            // seconds.
            System.IO.File.Copy("/bin/sleep", "/tmp/x64dbg-test", true);
            var tool = Process.Start("/tmp/x64dbg-test", "9");
            Assert.Equal("Blocked tool found: x64dbg-test", Start("secret"));
            tool.Kill();
            // The tool must be gone before the second start, or it would be found again.
            tool.WaitForExit();
            Assert.Equal("Game started.", Start("secret"));
            Assert.Matches(" -loginex -token:[0-9a-f]{32}$", form.game.StartInfo.Arguments);
            tool = Process.Start("/tmp/x64dbg-test", "9");
            // The tool runs again while the game is watched; the game must then exit within 5000
            // ms.
            form.Watch();
            tool.Kill();
            Assert.True(form.game.WaitForExit(5000));
        }
    }
}
