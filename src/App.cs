/*
 * Runs a self-updater inside a WinForms window. A timer repeatedly calls CheckForUpdates, which
 * compares the running product version with a version string fetched over HTTP. When the remote
 * version is higher, BeginUpdate downloads the new executable as Update.exe. DownloadCompleted
 * then renames the running executable to Old.exe, moves Update.exe into its place, sets
 * isJustUpdated in config.ini, starts the new copy and exits. On the next launch, Form1_Load shows
 * the changelog if that flag was set and deletes Old.exe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Timers;
using System.Windows.Forms;

namespace GHUpdater
{
    public partial class App : Form
    {
        /// <summary>
        /// When true, the tick handler stops the timer after the check, so no further checks run.
        /// </summary>
        private static bool displayOnce = false;
        private string currentVersion;
        private string latestVersion;
        public string changelog;
        /// <summary>
        /// Path of config.ini next to the executable, shared by ReadConfig and WriteConfig.
        /// </summary>
        private readonly string filePath;
        public App()
        {
            filePath = Application.StartupPath + "/config.ini"; // Don't changed is needed for configSystem
            InitializeComponent();
        }
        /// <summary>
        /// Returns false if the file is missing, the key is absent, the value is not a boolean, or
        /// reading throws, so callers cannot tell "false" from "unavailable".
        /// </summary>
        public bool ReadConfig(string key)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    string[] lines = File.ReadAllLines(filePath);
                    foreach (string line in lines)
                    {
                        // A line such as "a=b=c" splits into three parts and is skipped; the first
                        // line whose key matches decides the result.
                        string[] keyValue = line.Split('=');
                        if (keyValue.Length == 2)
                        {
                            string trimmedKey = keyValue[0].Trim();
                            string value = keyValue[1].Trim();
                            if (trimmedKey == key)
                            {
                                if (bool.TryParse(value, out bool result))
                                {
                                    return result;
                                }
                                else
                                {
                                    Console.WriteLine($"Error parsing value for key '{key}'. Not a valid boolean.");
                                    return default;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading config file: " + ex.Message);
            }
            return default;
        }

        /// <summary>
        /// Overwrites the whole file with only the given pairs, so any keys not passed in are
        /// dropped.
        /// </summary>
        public void WriteConfig(Dictionary<string, string> configValues)
        {
            try
            {
                File.WriteAllLines(filePath, configValues.Select(kvp => $"{kvp.Key}={kvp.Value}"));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error writing config file: " + ex.Message);
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            timer1.Start();
            
            try
            {
                // Old.exe exists only after an update swap, so its presence marks the first launch
                // of a newly installed version.
                if (File.Exists(Application.StartupPath + "\\Old.exe"))
                {
                    if (ReadConfig("isJustUpdated")) // Updated has been recently installed
                    {
                        var configValues = new Dictionary<string, string> { ["isJustUpdated"] = "false" };
                        WriteConfig(configValues);
                        TopMost = false;
                        ChangeLog changeLogForm = new ChangeLog();
                        changeLogForm.Show();
                        changeLogForm.TopMost = true;                        
                    }
                    // Old.exe is deleted whether or not the flag was set; an exception anywhere in
                    // this block shows the same message.
                    File.Delete(Application.StartupPath + "\\Old.exe");
                }
            }
            catch
            {
                MessageBox.Show("Failed to delete the previous version", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Example: "1.2" becomes parts 1,2,0,0,0; the first four are padded to "01020000", giving
        /// 1020000. "1.10" gives 1100000 and "1.9.1" gives 1090100, so 1.10 ranks higher.
        /// </summary>
        public static int VersionToInt(string version)
        {
            string[] split = (version.Trim() + ".0.0.0").Split('.');
            string digits = string.Join("", split.Take(4).Select(part => part.PadLeft(2, '0'))); // two digits a part, so 1.10 > 1.9.1

            // Non-numeric parts, or a result longer than int can hold, make this return 0.
            if (int.TryParse(digits, out int stringtoint))
            {
                return stringtoint;
            }
            else
            {
                return 0;
            }
            
        }


        private void CheckForUpdates()
        {
            try
            {
                using (WebClient versionchecker = new WebClient())
                {              
                    // Trimming in VersionToInt removes any trailing newline in the downloaded
                    // text.
                    currentVersion = Application.ProductVersion ?? "";
                    latestVersion = versionchecker.DownloadString("https://updates.example/updatertesting/main/CURRENTVERSION");                
                }
                int intCurrentVer = VersionToInt(currentVersion);
                int intLatestVer = VersionToInt(latestVersion);

                // Equal or lower remote versions restart the timer; an update leaves it stopped
                // for the whole download.
                if (intCurrentVer < intLatestVer)
                {
                    BeginUpdate();
                }
                else
                {
                    timer1.Start();
                }

            }
            catch
            {
                MessageBox.Show("Failed to check for updates! Check internet connection and try again?!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                timer1.Start();
                
            }


        }
        private void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A failed or cancelled download restarts the timer so checking resumes.
            if (e.Error != null || e.Cancelled)
            {
                timer1.Start();
                return;
            }

            if (File.Exists(Application.StartupPath + "\\Old.exe"))
            {
                File.Delete(Application.StartupPath + "\\Old.exe");
            }

            // The running executable is moved aside first, so the downloaded file can take its
            // name; the new process deletes Old.exe in Form1_Load.
            File.Move(Application.StartupPath + "\\" + Application.ProductName + ".exe", Application.StartupPath + "\\Old.exe");
            File.Move(Application.StartupPath + "\\Update.exe", Application.StartupPath + "\\" + Application.ProductName + ".exe");
            // This flag tells the next launch to show the changelog once.
            var configValues = new Dictionary<string, string> { ["isJustUpdated"] = "true" };
            WriteConfig(configValues);

            Process.Start(Application.StartupPath + "\\" + Application.ProductName + ".exe");
            Application.Exit();

        }
        private void BeginUpdate()
        {
            // This removes any leftover Old.exe before downloading, although DownloadCompleted
            // deletes it again before the swap.
            if (File.Exists(Application.StartupPath + "\\Old.exe"))
            {
                File.Delete(Application.StartupPath + "\\Old.exe");
            }
            using (WebClient client = new WebClient())
            {
                client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadCompleted);
                client.DownloadFileAsync(new System.Uri("https://updates.example/updatertesting/raw/main/" + Application.ProductName + ".exe"), Application.StartupPath + "\\Update.exe");
            }
        }
        
        private void button1_Click(object sender, EventArgs e)
        {
            // Clearing TopMost on the main form lets the changelog window appear above it.
            TopMost = false;
            ChangeLog changeLogForm = new ChangeLog();
            // Display the second form
            changeLogForm.Show();
            changeLogForm.TopMost = true;
        }

        private void CheckForUpdates_Timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before the blocking check so ticks cannot overlap; checks then
            // run about one second apart, plus the request time.
            timer1.Stop(); // CheckForUpdates starts it again, unless an update is being downloaded
            if (displayOnce == true)
            {
                CheckForUpdates();
                timer1.Stop();         
            }
            else
            {
                CheckForUpdates(); // Call the method to check for updates
            }
        }
    }
}
