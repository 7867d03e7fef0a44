  /*
   * Runs the launcher: on startup it shows a splash and, on a worker thread, ends other running
   * copies of itself, insists on a valid license and copies client config and utility files from
   * the ClickOnce data directory into the install folder. Closing that splash starts a five-second
   * update poll and launches ERP.Core.exe from beside this assembly. Each poll that finds an
   * update shows a new splash, installs the update, then kills ERP.Core and closes the splash. On
   * exit ERP.Core is killed too. The _splash field is shared by the startup and update paths and
   * is replaced for each update.
   */
  using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using ERP.Domain;
using Microsoft.VisualBasic;
using System.Diagnostics;
using ERP.Domain.Utilities;
using System.Timers;
using System.Deployment.Application;
using ERP.Domain.Components;
using System.Data.SqlClient;

using ZetaLongPaths;

namespace MiraRo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Properties

        ZlpDirectoryInfo _clonedInstallationDirectory;
        private static Resources _resources;
        /// <summary>
        /// Static and named like Application.Resources, so inside App it hides that instance
        /// property; it is built on first use with the app's own strings ahead of ERP.Domain's, so
        /// the app's text wins where both define a key.
        /// </summary>
        public static Resources Resources { get {
                if (_resources == null)
                {
                    _resources = new Resources(MiraRo.Properties.Resources.ResourceManager,
                                          ERP.Domain.Properties.Resources.ResourceManager);
                }
                return _resources;
            } set {
                _resources = value;
            } }

        private Splash _splash = new Splash();
        private System.Timers.Timer _updatesMonitoringTimer;
        public string AppVersion = string.Empty;


        /// <summary>
        /// Serves as the executable name, with .exe appended, and as the process name for
        /// KillByName, so the two must stay the same.
        /// </summary>
        private string _erpProcessName = "ERP.Core";



        #endregion
        public App()
        {
            Startup += onAppStartup;
        }

        private async void onAppStartup(object sender, StartupEventArgs e)
        {
            AppVersion = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            // Subscribed before the splash can close, so the follow-up work in onSplashClosed runs
            // once, when the startup work ends.
            _splash.Closed += onSplashClosed;
            _splash.Dispatcher.Invoke(()=> _splash.Description.Text = "Starting Jalvovik..");
            _splash.Show();
            // The work runs off the UI thread, and ConfigureAwait(true) returns execution to the
            // UI thread, where the splash must be closed.
            await Task.Run(()=> {
                // kill all opened instances of this program
                Process.GetCurrentProcess().KillSiblings();

                // prompt the user to activate the product if it has no valid license
                _requireProductActivation();

                var installationDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                _copyConfigs(installationDirectory);
                _copyUtilities(installationDirectory);
            }).ConfigureAwait(true);
            _splash.Close();
        }


        
        private void _requireProductActivation()
        {
            if (ProductActivator.HasActiveLicense())
            {
                return;
            }

            // start product activation process
            while (true)
            {
                // Only a successful activation leaves this loop; a cancelled InputBox returns an
                // empty key, which fails, and the user is prompted again.
                string licenseKey = Interaction.InputBox(Resources.GetByKey("ProductActivation.Input.Message"),
                                                            Resources.GetByKey("ProductActivation.Input.Title"), "");
                ProductActivationStatus status = ProductActivator.ActivateLicense(licenseKey);

                if (status != ProductActivationStatus.Failure)
                {
                    break;
                }
                MessageBox.Show(Resources.GetByKey("ProductActivation.Failure.Message"));
            }
            MessageBox.Show(Resources.GetByKey("ProductActivation.Success.Message"));
        }


        private void _copyConfigs(string path)
        {
            var installationDirectory = new ZlpDirectoryInfo(path);
            var dirConfigsPath = DynaAssetsManager.GetClientConfigsPath();
            // Only top-level files are copied, and each one overwrites its namesake in the install
            // folder whatever its age.
            var filesToCopy = new ZlpDirectoryInfo(dirConfigsPath).GetFiles(SearchOption.TopDirectoryOnly);

            foreach (var sourceFile in filesToCopy)
            {
                sourceFile.CopyTo(Path.Combine(installationDirectory.FullName, sourceFile.Name), true);
            }

        }

        private void _copyUtilities(string path)
        {
            var installationDirectory = new ZlpDirectoryInfo(path);
            var dirUtilitiesPath = DynaAssetsManager.GetClientUtilitiesPath();

            var filesToCopy = new ZlpDirectoryInfo(dirUtilitiesPath).GetFiles(SearchOption.TopDirectoryOnly);

            // Utilities go into a Utilities subfolder of the install folder, which is created if
            // missing.
            var destinationPath = Path.Combine(installationDirectory.FullName, AssetType.Utilities.ToString());
            Directory.CreateDirectory(destinationPath);

            foreach (var sourceFile in filesToCopy)
            {
                var destinationFile = new ZlpFileInfo(Path.Combine(destinationPath, sourceFile.Name));
                if (destinationFile.Exists)
                {
                    // An existing copy is replaced only when the source was written later; a
                    // source with an equal or older write time leaves it as it is.
                    if (sourceFile.LastWriteTime > destinationFile.LastWriteTime)
                    {
                        sourceFile.CopyTo(Path.Combine(destinationPath, sourceFile.Name), true);
                    }
                }
                else
                {
                    sourceFile.CopyTo(Path.Combine(destinationPath, sourceFile.Name), true);
                }
                
            }

        }


        private void onSplashClosed(object sender, EventArgs e)
        {
            _splash.Closed -= onSplashClosed;
            // Update polling and the ERP.Core launch begin only after the startup work has ended
            // and the splash has closed.
            _startUpdatesMonitoring(5000);
            _startErpProcess(_clonedInstallationDirectory);
            
        }

        private void onSplashUpdateClosed(object sender, EventArgs e)
        {
            _splash.Closed -= onSplashUpdateClosed;
        }

        private void _startUpdatesMonitoring(int interval)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread every interval
            // milliseconds, 5000 here, until stopped.
            _updatesMonitoringTimer = new Timer(interval);
            _updatesMonitoringTimer.Elapsed += _onUpdatesMonitoringElapsed;
            _updatesMonitoringTimer.Start();
        }

        private void _onUpdatesMonitoringElapsed(object sender, ElapsedEventArgs eventArgs)
        {
            // The timer is stopped while StartUpdateProcess blocks through a whole check and
            // install, so checks never overlap; it is restarted afterwards.
            _updatesMonitoringTimer.Stop();
            ApplicationUpdatesManager.StartUpdateProcess(new ApplicationUpdatesManager.UpdateWillInstallEventArgs(_onUpdateWillInstall),
                                                          null,
                                                         new ApplicationUpdatesManager.UpdateCompletedEventArgs(_onUpdateCompleted),
                                                         new ApplicationUpdatesManager.UpdateErrorEventArgs(_onUpdateError));
            _updatesMonitoringTimer.Start();
        }

        private void _onUpdateWillInstall(ApplicationDeployment applicationDeployment, UpdateCheckInfo updateCheckInfo)
        {
            // Looks for the license pair in the data directory's ProductActivation folder and,
            // when both files exist, copies them into the folder ProductActivator reads,
            // overwriting what is there.
            var erpCoreLicenseFilePath = new ZlpFileInfo(Path.Combine(ApplicationUpdatesManager.DataDirectory, "ProductActivation", "Jalvovik.license"));
            var erpCoreInformationFilePath = new ZlpFileInfo(Path.Combine(ApplicationUpdatesManager.DataDirectory, "ProductActivation", "Jalvovik.json"));
            if (erpCoreInformationFilePath.Exists && erpCoreLicenseFilePath.Exists)
            {
                var erpCoreLicenseParentDirectory = new ZlpDirectoryInfo(new ZlpFileInfo(ProductActivator.LicenseFilePath).DirectoryName);
                MessageBox.Show(erpCoreLicenseParentDirectory.FullName);
                Directory.CreateDirectory(erpCoreLicenseParentDirectory.FullName);
                erpCoreLicenseFilePath.CopyTo(Path.Combine(erpCoreLicenseParentDirectory.FullName, erpCoreLicenseFilePath.Name), true);
                erpCoreInformationFilePath.CopyTo(Path.Combine(erpCoreLicenseParentDirectory.FullName, erpCoreInformationFilePath.Name), true);
            }

            // The new window is created through the UI dispatcher because this handler runs on a
            // timer thread and a WPF window belongs to the thread that creates it.
            Application.Current.Dispatcher.Invoke(() => {
                _splash = new Splash();
            });
            _splash.Closed += onSplashUpdateClosed;
            _splash.Dispatcher.Invoke(()=> _splash.Description.Text = "Updating Jalvovik..");
            _splash.Dispatcher.Invoke(() => {
                _splash.Show();
            });
        }

        private void _onUpdateCompleted(ApplicationDeployment applicationDeployment, UpdateCheckInfo updateCheckInfo)
        {
            // Reached only after a successful install; failures take the _onUpdateError path
            // instead.
            ProcessExtensions.KillByName(_erpProcessName);
            _onUpdateProcessEnded();
        }

        private void _onUpdateError(Exception ex, HandledEventArgs args)
        {
            // Marking the error handled stops StartUpdateProcess from rethrowing it on the timer
            // thread.
            args.Handled = true;
            _onUpdateProcessEnded();
            _updatesMonitoringTimer.Start();
        }

        private void _onUpdateProcessEnded()
        {
            _splash.Dispatcher.Invoke(() => {
                _splash.Close();
            });
        }


        private void _startErpProcess(ZlpDirectoryInfo installationDirectory)
        {
            // start the erp client process
            var erpClientDirectoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 

            string ServerDataDirectoryPath = ApplicationUpdatesManager.DataDirectory;
            string SetupVersion = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            string SetupURL = ApplicationDeployment.CurrentDeployment.UpdateLocation.OriginalString;

            var arguments = $@"""{ServerDataDirectoryPath}"" ""{SetupVersion}"" ""{SetupURL}""";
            ProcessExtensions.Start(Path.Combine(erpClientDirectoryPath, $"{_erpProcessName}.exe"), arguments, BeforeErpProcessStart);
        }

        private void _onErpProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // ensure no process is left running
            ProcessExtensions.KillByName(_erpProcessName);
            base.OnExit(e);
        }

        private void _onErpProcessExited(object sender, EventArgs e)
        {
        }

        private void BeforeErpProcessStart(ref Process process)
        {
            // Exited is raised only when EnableRaisingEvents is set, and these handlers are
            // attached here, before Start, so that they catch the process's first output.
            process.EnableRaisingEvents = true;
            process.OutputDataReceived += _onErpProcessOutputDataReceived;
            process.Exited += _onErpProcessExited;
        }
    }
}
