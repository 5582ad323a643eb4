/*
 * Runs the launcher's start-up checks on a background worker, then opens the Main window with the
 * client and server version numbers it found. The worker loops over a Step counter. Step 0 reads
 * the server status from the patch info file, step 1 compares the launcher version and may hand
 * off to an updater and exit, and step 2 reads the local and server client versions and stops the
 * loop. Each step downloads the same patch info file again and scans it for its own keyword line,
 * and an exception or an offline status shows a message and ends the process.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using LanleTra.Extensions;
using LanleTra.Properties;
using LanleTra.Utility;

namespace LanleTra
{
    /// <summary>
    /// Interaction logic for Load.xaml
    /// </summary>
    /// 
    public partial class Load : Window
    {
        /// <summary>
        /// Selects the check the worker runs next: 0 for server status, 1 for launcher version, 2
        /// for client versions. Each check method advances it.
        /// </summary>
        public int Step;
        public BackgroundWorker Worker;
        /// <summary>
        /// Keeps the loop in Work running; only CheckForClientPatches clears it.
        /// </summary>
        public bool Working;
        public int ClientVersion;
        public int ServerVersion;

        public Load()
        {
            this.InitializeComponent();
        }

         private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Config.Settings must be filled before the worker starts, because every step builds
            // its URLs and file paths from it.
            Config.Load();
            Step = 0;
            Worker = new BackgroundWorker();
            Worker.DoWork += Work;
            Worker.RunWorkerCompleted += Done;
            Working = false;
            // Because the worker is started from the UI thread, Done is raised back on that thread
            // once Work returns, which is where the Main window can be created.
            Worker.RunWorkerAsync();
         }

        private void Work(object sender, DoWorkEventArgs e)
        {
            Working = true;
            try
            {
                // The three ifs are tested in order within one pass, so a normal run goes through
                // steps 0, 1 and 2 in a single iteration and ends when step 2 clears Working.
                while (Working)
                {
                    if (Step == 0)
                    {
                        CheckPatchServerStatus();
                    }
                    if (Step == 1)
                    {
                        CheckForLauncherUpdates();
                    }
                    if (Step == 2)
                    {
                        CheckForClientPatches();
                    }
                }
            }
            catch(Exception Exception)
            {
                // Runs on the worker thread. Environment.Exit ends the whole process, so Done
                // never fires.
                System.Windows.MessageBox.Show(string.Format("Unfortunately, LanleTra has stopped working.\n\n{0}", Exception.StackTrace), "LanleTra Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Environment.Exit(0);
            }
        }

        // This step checks if the patch server is online or offline
        // If the patch server is online we can continue until a different step
        private void CheckPatchServerStatus()
        {
            using (WebClient client = new WebClient())
            {
                using (StreamReader reader = new StreamReader(client.OpenRead(new Uri(Config.Settings["PatchDirectory"] + Config.Settings["PatchInfo"]))))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Only the first line that starts with a letter and with STATUS is used.
                        // If there is no such line, the check passes and the next step still runs.
                        if(!line.StartsWithLetter()) continue;
                        if(!line.StartsWith("STATUS")) continue;
                        string[] info = line.StripQuotes().SplitAny();
                        // info[1] is the second token of the quote-stripped line, and any value
                        // other than 1 counts as offline.
                        int ServerStatus = Convert.ToInt32(info[1]);
                        if(ServerStatus != 1)
                        {
                            System.Windows.MessageBox.Show("Unfortunately, LanleTra has stopped working.\n\nThe patch server is offline", "LanleTra Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            Environment.Exit(0);
                        }
                        break;
                    }
                }
            }
            Step = 1;
        }
        // This step checks if the launcher has any updates
        private void CheckForLauncherUpdates()
        {
            using (WebClient client = new WebClient())
            {
                using (StreamReader reader = new StreamReader(client.OpenRead(new Uri(Config.Settings["PatchDirectory"] + Config.Settings["PatchInfo"]))))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if(!line.StartsWithLetter()) continue;
                        if(!line.StartsWith("LAUNCHER")) continue;
                        string[] info = line.StripQuotes().SplitAny();
                        // A mismatch in either direction triggers the update, not only an older
                        // launcher.
                        if(Versions.LauncherVersion() != Convert.ToInt32(info[1]))
                        {
                            UpdateLauncher();
                        }
                        break;
                    }
                }
            }
            Step = 2;
        }

         /// <summary>
         /// Does not return: the launcher exits once the updater process starts, so step 2 is never
         /// reached in that run.
         /// </summary>
         private void UpdateLauncher()
        {
            // Download Updater
            if (!File.Exists(Config.Settings["Updater"]))
            {
                // The updater is downloaded from the patch directory only when no local copy
                // exists, and it is saved under the same relative name.
                using (WebClient webclient = new WebClient())
                {
                    webclient.DownloadFile(new Uri(Config.Settings["PatchDirectory"] + Config.Settings["Updater"]), Config.Settings["Updater"]);
                }
            }
            Process.Start(Config.Settings["Updater"]); // Start Updater
            Environment.Exit(0);// Close Launcher
        }

        // This step checks if the client has any avaiable updates
        private void CheckForClientPatches()
        {
            if(!File.Exists(Config.Settings["Version"]))
            {
                // On first run this creates the file holding version 0, so every patch from 1
                // upward counts as missing.
                File.WriteAllText(Config.Settings["Version"], "Version=0".Encrypt());
            }
            // The first line is decrypted and the text after '=' is parsed, so "Version=0" gives
            // 0.
            ClientVersion = Convert.ToInt32(File.ReadAllLines(Config.Settings["Version"])[0].Decrypt().Split('=')[1]);
            using (WebClient client = new WebClient())
            {
                using (StreamReader reader = new StreamReader(client.OpenRead(new Uri(Config.Settings["PatchDirectory"] + Config.Settings["PatchInfo"]))))
                {
                    string line;
                    // There is no break here, so if several VERSION lines exist the last one wins.
                    // With none, ServerVersion stays 0.
                    while ((line = reader.ReadLine()) != null)
                    {
                        if(!line.StartsWithLetter()) continue;
                        if(!line.StartsWith("VERSION")) continue;
                        string[] info = line.StripQuotes().SplitAny();
                        ServerVersion = Convert.ToInt32(info[1]);
                    }
                }
            }
            Step = 2;
            // Ending the loop lets Work return, which raises Done.
            Working = false;
        }

        private void Done(object Sender, RunWorkerCompletedEventArgs e)
        {
            // Holds the UI thread for three seconds before the windows switch.
            Thread.Sleep(3000);
            // Main is built before this window closes and receives the two versions that decide
            // whether it patches or launches the game.
            Main mainWindow = new Main(ClientVersion, ServerVersion);
            this.Close();
            mainWindow.Show();
        }


   }
}
