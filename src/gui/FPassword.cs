/*
 * Dialog that takes a password and runs FileCrypt.Transform over every listed path, closing only
 * when all succeed. Paths can be added before the window exists, and Load then shows them, or
 * afterwards, when the add is queued to the UI thread. A wrong password is shown in a message box
 * and leaves the dialog open for another try.
 */
namespace lib.jlock.gui
{
    using lib.jlock.core;
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Windows.Forms;

    public class FPassword : Form
    {
        /// <summary>
        /// Filled by callers before or while the dialog is shown; Load copies it into the list box.
        /// </summary>
        public List<string> files = new List<string>();

        private bool encrypt;
        private ListBox list = new ListBox { Dock = DockStyle.Fill };
        private TextBox password = new TextBox { Dock = DockStyle.Bottom, UseSystemPasswordChar = true };

        /// <summary>
        /// Encrypts or restores the listed files; standalone when it is the program's window
        /// </summary>
        public FPassword(bool standalone, bool encrypt)
        {
            this.encrypt = encrypt;
            var button = new Button { Dock = DockStyle.Bottom, Text = encrypt ? "Encrypt" : "Restore" };
            button.Click += OnClick;
            Controls.AddRange(new Control[] { list, password, button });
            AcceptButton = button;
            // Only a dialog without an owner window shows up in the taskbar.
            ShowInTaskbar = standalone;
            Text = "JLock Files Encryption";
            Load += (s, e) => list.Items.AddRange(files.ToArray());
        }

        public void AddToList(string file)
        {
            // Before the handle exists, Load will display the path; after that, BeginInvoke moves
            // both updates onto the UI thread, since the caller may be on another.
            if (!IsHandleCreated)
                files.Add(file);
            else
                BeginInvoke((Action)(() => { files.Add(file); list.Items.Add(file); }));
        }

        private void OnClick(object sender, EventArgs e)
        {
            if (password.Text.Length == 0)
            {
                MessageBox.Show("Type a password", Text);
                return;
            }
            try
            {
                // A wrong password stops the loop at that file; files before it stay transformed.
                foreach (string file in files)
                    FileCrypt.Transform(file, password.Text, encrypt);
                Close();
            }
            catch (CryptographicException ex)
            {
                MessageBox.Show(ex.Message, Text);
            }
        }
    }
}
