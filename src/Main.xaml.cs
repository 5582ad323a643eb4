/*
 * Brings the game client up to the server's version one patch at a time, then starts the game.
 * GetPatches compares the two versions: when they are equal it launches the game with the
 * configured IP, and when the client is behind it downloads the archive for the next version into
 * the temp folder. When the download completes, a background installer extracts the archive into
 * the current directory. When installation completes, the new version is written to the version
 * file and GetPatches is called again. ClientVersion, NeededVersion and the CurrentPatch fields
 * carry state between these callbacks, so only one patch is in progress at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.ComponentModel;
using LanleTra.Extensions;
using LanleTra.Utility;
using SharpCompress.Common;
using SharpCompress.Archives;

namespace LanleTra
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    /// 

    public partial class Main : Window
    {
        public int ClientVersion;
        /// <summary>
        /// The version being installed, set to ClientVersion + 1. It becomes ClientVersion only
        /// after extraction succeeds.
        /// </summary>
        public int NeededVersion;
        public int ServerVersion;
        public string CurrentPatchName; // Current Patch TRX name
        public string CurrentPatchPath; // Current Patch TRX Download Path
        public string CurrentFileName; // Current File Name
        
        /// <summary>
        /// Leaves both versions at 0, so GetPatches sees them as equal and launches the game
        /// without patching.
        /// </summary>
        public Main()
        {
            this.InitializeComponent();
        }

        public Main(int clientversion, int serverversion)
        {
            this.InitializeComponent();
            this.ClientVersion = clientversion;
            this.ServerVersion = serverversion;
        }


         private void Window_Loaded(object sender, RoutedEventArgs e)
         {
            // Reloads settings for this window, since GetPatches reads the game path, IP and patch
            // directory from them.
            Config.Load();
            GetPatches();
         }

        private void GetPatches()
        {
            try
            {
                TaskPercent.Visibility = Visibility.Hidden;
                DataInfo.Visibility = Visibility.Hidden;
                TaskStatus.Text = "Checking...";
                // When the client is newer than the server, neither branch runs and the window
                // stays on "Checking...".
                if(this.ClientVersion == this.ServerVersion)
                {
                    TaskStatus.Text = "Client is up to date";
                    DownloadProgress.Value = 100;
                    InstallProgress.Value = 100;

                    // Start Game
                    Process gameprocess = new Process();
                    // The Game setting is appended directly to the working directory, so it needs
                    // its own leading separator. The server IP is passed as "-i <IP>".
                    gameprocess.StartInfo = new ProcessStartInfo { FileName = Directory.GetCurrentDirectory() + Config.Settings["Game"], Arguments = string.Format("-i {0}", Config.Settings["IP"]) };
                    gameprocess.Start();
                    return; // We want to break out of the loop, because the client is now up to date
                }
                else if(this.ClientVersion < this.ServerVersion)
                {
                    // We need updates
                    TaskPercent.Visibility = Visibility.Visible;
                    DataInfo.Visibility = Visibility.Visible;
                    DownloadProgress.Value = 0;
                    // Both bars restart at 0 for each patch. For example, with client 3 and server
                    // 5 the code fetches and installs patch 4, then the repeat call fetches patch
                    // 5, then the game launches.
                    InstallProgress.Value = 0;
                    // Client Combines Versions
                    this.NeededVersion = this.ClientVersion + 1;
                    // Getting Name
                    this.CurrentPatchName = Versions.GetLineForVersion(NeededVersion)[2].StripQuotes();
                // Getting Path for Downloading
                    this.CurrentPatchPath = Path.GetTempPath() + "/" + Versions.GetLineForVersion(NeededVersion)[2].StripQuotes();

                    // Setup WebClient
                    WebClient LanleTraPatcher = new WebClient();
                    LanleTraPatcher.DownloadProgressChanged += DownloadProgressChanged;
                    LanleTraPatcher.DownloadFileCompleted += DownloadCompleted;
                    // The archive named by the third field of the version's line is fetched from
                    // the patch directory into the temp folder. The call returns at once, and the
                    // handlers below drive the rest.
                    LanleTraPatcher.DownloadFileAsync(new Uri(Config.Settings["PatchDirectory"] + CurrentPatchName), CurrentPatchPath);
                }
            }
            catch (Exception Exception)
            {
                // Only exceptions thrown synchronously here reach this catch; download failures
                // arrive later through DownloadCompleted.
                System.Windows.MessageBox.Show(string.Format("Unfortunately, LanleTra has stopped working.\n\n{0}", Exception.StackTrace), "LanleTra Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Environment.Exit(0);
            }
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            TaskStatus.Text = "Downloading...";
            DownloadProgress.Value = e.ProgressPercentage;
            TaskPercent.Text = string.Format("{0}%", DownloadProgress.Value);
            // Byte counts are divided by 1048576 to give MB, so 5242880 of 10485760 bytes shows
            // "5MB/10MB".
            DataInfo.Text = string.Format("{0}MB/{1}MB", (e.BytesReceived / 1048576.0f), (e.TotalBytesToReceive / 1048576.0f));
        }

        private void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            (sender as WebClient).Dispose();
            // On failure the process exits, so extraction only starts after a completed download.
            if (e.Error != null)
            {
                System.Windows.MessageBox.Show(string.Format("Unfortunately, LanleTra has stopped working.\n\n{0}", e.Error.StackTrace), "LanleTra Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Environment.Exit(0);
            }
            // Extraction runs off the UI thread, and progress and completion come back through the
            // handlers below.
            BackgroundWorker Installer = new BackgroundWorker();
            Installer.WorkerSupportsCancellation = true;
            Installer.WorkerReportsProgress = true;
            Installer.DoWork += InstallerWork;
            Installer.ProgressChanged += InstallerProgressChanged;
            Installer.RunWorkerCompleted += InstallerCompleted;
            Installer.RunWorkerAsync();
        }

        private void InstallerWork(object sender, DoWorkEventArgs e)
        {
            using (IArchive Archive = ArchiveFactory.Open(CurrentPatchPath))
            {
                // Counts only extracted files, while TotalEntries also counts directories and
                // skipped entries. The last report can therefore stay below 100, which
                // InstallerCompleted then sets to 100.
                int Entries = 0; // Current Entry
                int TotalEntries = Archive.Entries.Count(); // Total amount of Entries
                string InstallDirectory = Directory.GetCurrentDirectory();
                foreach (var Entry in Archive.Entries)
                {
                    if (Entry.IsDirectory == false)
                    {
                        // An entry whose resolved path leaves the install directory is skipped
                        // without writing anything.
                        if (!IsInsideDirectory(InstallDirectory, Entry.Key))
                        {
                            continue;
                        }
                        // Set before ReportProgress so InstallerProgressChanged can show the file
                        // being applied.
                        CurrentFileName = Path.GetFileName(Entry.Key);
                        // Keeps the archive's folder structure and replaces existing files.
                        Entry.WriteToDirectory(Directory.GetCurrentDirectory(), new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                        Entries += 1;
                        // Integer truncation applies: 2 of 3 entries gives 66.
                        int percent = (int)(((double)Entries / TotalEntries) * 100);
                        (sender as BackgroundWorker).ReportProgress(percent);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when entryPath, resolved against baseDirectory, stays inside it.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string entryPath)
        {
            string root = Path.GetFullPath(baseDirectory);
            // The trailing separator stops a sibling folder such as C:\Game2 from matching the
            // prefix C:\Game.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            // GetFullPath collapses ".." segments, so with root C:\Game\ the entry "..\x.dll"
            // becomes C:\x.dll and fails the check. A rooted entryPath replaces root in Combine
            // and is checked as it is.
            string target = Path.GetFullPath(Path.Combine(root, entryPath));
            // The prefix comparison is ordinal and ignores case.
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void InstallerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            TaskStatus.Text = "Installing...";
            InstallProgress.Value = e.ProgressPercentage;
            TaskPercent.Text = string.Format("{0}%", InstallProgress.Value);
            // CurrentFileName is read here on the UI thread, so it shows whichever name the worker
            // set most recently.
            DataInfo.Text = string.Format("Applying {0}", CurrentFileName);
        }

        private void InstallerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                System.Windows.MessageBox.Show(string.Format("Unfortunately, LanleTra has stopped working.\n\n{0}", e.Error.StackTrace), "LanleTra Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Environment.Exit(0);
            }
            // Show that things are 100%
            InstallProgress.Value = 100;
            TaskPercent.Text = "100%";
            DataInfo.Visibility = Visibility.Hidden;
            // ClientVersion advances only after a successful install, so a failure leaves the
            // version file at the previous version.
            this.ClientVersion = this.NeededVersion;

            // Uses the same "Version=N" format that Load decrypts and parses at start-up.
            File.WriteAllText(Config.Settings["Version"], string.Format("Version={0}", this.ClientVersion).Encrypt());

            // Checks again. The chain ends when ClientVersion equals ServerVersion and the game
            // starts.
            GetPatches();
        }
   }
}
