namespace jlock_win32
{
    using lib.jlock.core;
    using lib.jlock.gui;
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows.Forms;

    public sealed class Base
    {
        ///--///---///---///---///---///---///---///---///---///---///---///---///---///---///---///---///---///---///

        private static readonly Lazy<Base> lazy = new Lazy<Base>(() => new Base());
        public static Base Instance { get { return lazy.Value; } }

        ///--///---///---///---///---///---///---///---///---///---///---///---///---///---///---///---///---///---///
        
        private Mutex mutex;

        public List<string> files;

        public FPassword passwordForm;
        public FMain mainForm;

        PipeServer pipeServer;
        PipeClient pipeClient;

        private Base()
        {

        }

        /// <summary>
        /// Called when the form initialize: which form to show
        /// </summary>
        public Form Initialize(string[] args)
        {
            // The mutex name comes from the assembly GUID and user, so each user's copies share it;
            // the "Global\\" prefix makes it visible across user sessions, not just the current
            // one.
            mutex = new Mutex(false, "Global\\" + GetApplicationGUID() + Environment.UserName);

            // if a process is already running, send this information through the pipe and fails
            if (!mutex.WaitOne(25))
            {
                // dont forget that args contain the forms, extensions and files
                // if anything needs to be passed by pipe, it will come here
                if (args == null)
                    return null;

                // The pipe name must match the one the first copy listens on, or the paths sent
                // here are never received.
                pipeClient = new PipeClient("JLockPipeServer");
                foreach (string item in args)
                    pipeClient.Send(item);

                return null;
            }

            files = new List<string>();

            mainForm = new FMain();
            pipeServer = new PipeServer();

            if (args.Length != 0)
            {
                // Only the first argument decides the mode: if its extension contains "jlk" the
                // prompt restores, otherwise it encrypts, even when later files differ.
                bool bRestore = Path.GetExtension(args[0]).Contains("jlk");
                passwordForm = new FPassword(true, !bRestore);
                foreach (string file in args)
                    passwordForm.files.Add(file);

                // Paths sent by later launches go straight into the password prompt's list while
                // it is open; the server must be subscribed before Listen so no message is lost.
                pipeServer.PipeMessage += passwordForm.AddToList;
                pipeServer.Listen("JLockPipeServer");
                return passwordForm;
            }
            else
            {
                pipeServer.PipeMessage += Instance.AddFileToList;
                pipeServer.Listen("JLockPipeServer");
                return mainForm;
            }
        }
        public void Deinitialize()
        {
            // ReleaseMutex only succeeds on the thread that acquired it in Initialize, and only if
            // WaitOne succeeded there.
            mutex.ReleaseMutex();
        }

        public string GetApplicationGUID()
        {
            var assembly = typeof(Program).Assembly;
            // Index 0 throws if the assembly carries no GuidAttribute, so start-up depends on that
            // attribute being present.
            var attribute = (GuidAttribute)assembly.GetCustomAttributes(typeof(GuidAttribute), true)[0];
            return attribute.Value;
        }

        public void AddFileToList(string file)
        {
            files.Add(file);
        }

        ///--///---///---///---///---///---///---///---///---///---///---///---///---///---///---///---///---///---///

        /// <summary>
        /// Kept for later use
        /// </summary>
        internal static bool IsRunAsAdmin()
        {
            var wp = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return wp.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Kept for later use
        /// </summary>
        internal static bool Elevate(string[] args)
        { 
            if (IsRunAsAdmin())
                return true;

            // It is not possible to launch a ClickOnce app as administrator directly,
            // so instead we launch the app as administrator in a new process.
            var processInfo = new ProcessStartInfo()
            {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                FileName = Application.ExecutablePath,
                Verb = "runas"
            };

            try
            {
                Process.Start(processInfo);
            }
            catch
            {
                MessageBox.Show("An error occured: Elevation Failed", "JLock Files Encryption");
            }

            // False here means a new elevated copy was started or elevation failed; the caller
            // keeps running unelevated either way.
            return false;
        }
    }
}
