/*
 * Main window that shows the shared path list in Base.Instance.files and lets the user encrypt or
 * restore all of those paths at once. Each button opens a modal FPassword seeded with a copy of
 * the list, and afterwards paths whose files are gone are dropped.
 */
namespace lib.jlock.gui
{
    using jlock_win32;
    using System.IO;
    using System.Windows.Forms;

    public class FMain : Form
    {
        private ListBox list = new ListBox { Dock = DockStyle.Fill };

        /// <summary>
        /// Lists the paths that later launches hand on, to encrypt or restore them
        /// </summary>
        public FMain()
        {
            Controls.Add(list);
            // A foreach variable is new on each pass, so each button's handler keeps its own flag.
            foreach (bool encrypt in new[] { true, false })
            {
                var button = new Button { Dock = DockStyle.Bottom, Text = encrypt ? "Encrypt" : "Restore" };
                button.Click += (s, e) => Open(encrypt);
                Controls.Add(button);
            }
            Text = "JLock Files Encryption";

            // Re-reads the paths that the pipe's thread adds
            var timer = new Timer();
            timer.Tick += (s, e) =>
            {
                // Only a change in count triggers a reload; Open clears the list box, so the next
                // tick refills it.
                if (list.Items.Count != Base.Instance.files.Count)
                {
                    list.Items.Clear();
                    list.Items.AddRange(Base.Instance.files.ToArray());
                }
            };
            // Ticks run on the UI thread and begin only once the window exists.
            Load += (s, e) => timer.Start();
        }

        private void Open(bool encrypt)
        {
            var prompt = new FPassword(false, encrypt);
            prompt.files.AddRange(Base.Instance.files);
            prompt.ShowDialog(this);
            // Files that were transformed no longer exist and leave the list; after a wrong
            // password, the untouched files stay.
            Base.Instance.files.RemoveAll(file => !File.Exists(file));
            list.Items.Clear();
        }
    }
}
