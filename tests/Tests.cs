/*
 * xUnit tests for the file round trip, for a second launch handing its paths to the first, and for
 * the main window's list and Encrypt button. The tests share Base.Instance, so each one sets up or
 * clears the state it relies on.
 */
namespace jlock_win32.Tests
{
    using lib.jlock.core;
    using lib.jlock.gui;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    public class Tests
    {
        [Fact]
        public void RestoreGivesBackTheFileAndRefusesAWrongPassword()
        {
            // GetTempFileName creates the file, and the next line overwrites its content.
            string file = Path.GetTempFileName(), jlk = file + ".jlk";
            File.WriteAllBytes(file, new byte[] { 1, 0, 255 });
            FileCrypt.Transform(file, "pw", true);
            Assert.False(File.Exists(file));

            byte[] locked = File.ReadAllBytes(jlk);
            Assert.Throws<CryptographicException>(() => FileCrypt.Transform(jlk, "bad", false));
            // A failed restore must leave the .jlk file byte for byte unchanged and create no
            // restored file.
            Assert.Equal(locked, File.ReadAllBytes(jlk));
            Assert.False(File.Exists(file));

            FileCrypt.Transform(jlk, "pw", false);
            Assert.Equal(new byte[] { 1, 0, 255 }, File.ReadAllBytes(file));
            Assert.False(File.Exists(jlk));
        }

        [Fact]
        public void ASecondLaunchHandsItsPathsToThePrompt()
        {
            var prompt = (FPassword)Base.Instance.Initialize(new[] { "a.jlk" });
            Form second = null;
            // The second launch runs on another thread and must return no window, handing its
            // paths on instead.
            var launch = new Thread(() => second = Base.Instance.Initialize(new[] { "b.txt", "c.txt" }));
            launch.Start();
            launch.Join();
            Assert.Null(second);

            // The paths arrive asynchronously, so the test polls for up to two seconds for all
            // three.
            SpinWait.SpinUntil(() => prompt.files.Count == 3, 2000);
            Assert.Equal(new[] { "a.jlk", "b.txt", "c.txt" }, prompt.files);
            Base.Instance.Deinitialize();
        }

        [Fact]
        public void TheMainWindowListsAndEncryptsHandedOnPaths()
        {
            string file = Path.GetTempFileName();
            Base.Instance.files = new List<string>();
            var main = new FMain();
            var list = main.Controls.OfType<ListBox>().Single();
            main.Show();
            Base.Instance.AddFileToList(file);
            // DoEvents pumps messages so the window's timer can tick and refill the list box while
            // the test waits.
            SpinWait.SpinUntil(() => { Application.DoEvents(); return list.Items.Count > 0; }, 2000);
            Assert.Equal(file, list.Items[0]);

            // ShowDialog blocks inside PerformClick, so filling in the prompt is queued here first
            // and then runs from the dialog's message loop.
            main.BeginInvoke((Action)(() =>
            {
                var prompt = Application.OpenForms.OfType<FPassword>().Single();
                prompt.Controls.OfType<TextBox>().Single().Text = "pw";
                ((Button)prompt.AcceptButton).PerformClick();
            }));
            main.Controls.OfType<Button>().First().PerformClick();
            Assert.True(File.Exists(file + ".jlk"));
            // The encrypted temp file no longer exists, so Open removed its path from the shared
            // list.
            Assert.Empty(Base.Instance.files);
        }
    }
}
