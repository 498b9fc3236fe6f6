/*
 * Downloads a changelog over HTTPS when the window loads and shows it in the read-only multiline
 * text box. Any exception from the download shows an error dialog instead.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace GHUpdater
{
    public partial class ChangeLog : Form
    {
        public ChangeLog()
        {
            InitializeComponent();
        }

        private void ChangeLog_Load(object sender, EventArgs e)
        {
            try
            {
                using (WebClient changelogDownloader = new WebClient())
                {
                    // DownloadString blocks until the request finishes or fails, so the window is
                    // not shown before then.
                    textBox1.Text = changelogDownloader.DownloadString("https://updates.example/updatertesting/main/CHANGELOG");
                }
            }
            catch
            {
                MessageBox.Show("Failed to load the changelog! Check internet connection and try again?!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
