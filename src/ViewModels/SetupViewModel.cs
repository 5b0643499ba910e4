/*
 * Runs a five-page installer wizard through a single command whose string parameter names the
 * action. Setting CurrentPage also raises change notices for the visibility flags, which derive
 * from the page index. "next" on Welcome or Proxy checks the manifest on a background worker and
 * moves to Ready. "next" on Ready downloads the file, may start it, and moves to Success. When the
 * service records an error, the Error page is shown instead. Proxy settings are stored directly in
 * the shared DownloadService, and IsBusy tells the view to lock its buttons while a worker runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using wellevia.Common;
using wellevia.Interfaces;
using wellevia.Model;
using wellevia.Services;

namespace wellevia.ViewModels
{
    internal class SetupViewModel : BasePropertyChanged
    {
        /// <summary>
        /// One instance holds the proxy settings and the fetched Url, so the version check and the
        /// later download share this state.
        /// </summary>
        private readonly DownloadService DownloadService = new DownloadService();

        private DelegateCommand<string> m_ActionCommand;

        private List<PageData> m_Pages;
        private PageData m_CurrentPage;
        /// <summary>
        /// Defaults to a Wellevia folder on the desktop, the same path as the first entry of
        /// Folders.
        /// </summary>
        public string InstallationFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Wellevia");
        /// <summary>
        /// When true, the downloaded brun.exe is started after a successful install.
        /// </summary>
        public bool CheckStart { get; set; } = true;
        private List<string> m_Folders;
        private bool m_IsBusy;
        private string m_Version;
        private string m_Size;
        private string m_ErrorText;

        internal SetupViewModel()
        {
            // Page lookups index Pages by enum value, so list positions must match the Page enum
            // values.
            CurrentPage = Pages[(int)Page.Welcome];
        }

        public ISetupView View { get; set; }

        public bool IsBusy
        {
            get => m_IsBusy;
            set
            {
                m_IsBusy = value;
                // The view is told directly as well as through the change notice, so the animation
                // and the button lock follow the flag.
                View?.SetBusyState(value);
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public ICommand ActionCommand => this.m_ActionCommand ??= new DelegateCommand<string>(ExecuteActionCommand);

        /// <summary>
        /// Built lazily, in Page enum order, because pages are looked up by Pages[(int)Page.X] and
        /// compared by PageIndex.
        /// </summary>
        public List<PageData> Pages => m_Pages ??= new List<PageData>
        {
            new PageData((byte)Page.Welcome, "Welcome to Wellevia Run installer"),
            new PageData((byte)Page.Proxy, "Proxy configuration"),
            new PageData((byte)Page.Ready, "Installation options"),
            new PageData((byte)Page.Success, "Installation completed successfully"),
            new PageData((byte)Page.Error, "Something went wrong :(")
        };

        public PageData CurrentPage
        {
            get => m_CurrentPage;
            set
            {
                m_CurrentPage = value;
                // The Is...Visible flags depend only on the page index, so they are announced
                // again whenever the page changes.
                OnPropertyChanged(nameof(CurrentPage));
                OnPropertyChanged(nameof(IsProxyVisible));
                OnPropertyChanged(nameof(IsEulaVisible));
                OnPropertyChanged(nameof(IsBackVisible));
                OnPropertyChanged(nameof(IsNextVisible));
                OnPropertyChanged(nameof(IsExitVisible));
            }
        }

        public string Version
        {
            get => m_Version;
            set
            {
                m_Version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        public string Size
        {
            get => m_Size;
            set
            {
                m_Size = value;
                OnPropertyChanged(nameof(Size));
            }
        }

        /// <summary>
        /// Offers candidate install locations, each with a Wellevia subfolder: the desktop, the
        /// Personal (Documents) folder and the installer's own directory.
        /// </summary>
        public List<string> Folders => m_Folders ??= new List<string>
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Wellevia"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Wellevia"),
                Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Wellevia")
            };

        public string ErrorText
        {
            get => m_ErrorText;
            set
            {
                m_ErrorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        /// <summary>
        /// The proxy properties have no backing field here; they read and write DownloadService,
        /// which uses them on its next request.
        /// </summary>
        public string ProxyServer
        {
            get => DownloadService.ProxyServer;
            set
            {
                DownloadService.ProxyServer = value;
                OnPropertyChanged(nameof(ProxyServer));
            }
        }

        public string ProxyPort
        {
            get => DownloadService.ProxyPort;
            set
            {
                DownloadService.ProxyPort = value;
                OnPropertyChanged(nameof(ProxyPort));
            }
        }

        public string ProxyUsername
        {
            get => DownloadService.ProxyUsername;
            set
            {
                DownloadService.ProxyUsername = value;
                OnPropertyChanged(nameof(ProxyUsername));
            }
        }

        public string ProxyPassword
        {
            get => DownloadService.ProxyPassword;
            set
            {
                DownloadService.ProxyPassword = value;
                OnPropertyChanged(nameof(ProxyPassword));
            }
        }

        /// <summary>
        /// Example: on Ready (2) Back, Next and the EULA show; on Success (3) only Exit shows; on
        /// Error (4) Back and Exit show.
        /// </summary>
        public bool IsProxyVisible => CurrentPage.PageIndex == (int)Page.Welcome;
        public bool IsEulaVisible => CurrentPage.PageIndex == (int)Page.Ready;
        public bool IsBackVisible => CurrentPage.PageIndex == (int)Page.Proxy || CurrentPage.PageIndex == (int)Page.Ready || CurrentPage.PageIndex == (int)Page.Error;
        public bool IsNextVisible => CurrentPage.PageIndex < (int)Page.Success;
        public bool IsExitVisible => CurrentPage.PageIndex >= (int)Page.Success;

        private void ExecuteActionCommand(string parameter)
        {
            switch (parameter)
            {
                case "next":
                    switch ((Page)CurrentPage.PageIndex)
                    {
                        case Page.Welcome:
                        case Page.Proxy:
                            // Welcome and Proxy share this path, so Next on the proxy page runs
                            // the check again with the new settings.
                            IsBusy = true;

                            BackgroundWorker bwCheckVersion = new BackgroundWorker();
                            // DoWork runs on a pool thread, and RunWorkerCompleted comes back to
                            // the UI thread when the worker was started there, so the page and
                            // flag updates happen on the thread that owns the bindings.
                            bwCheckVersion.DoWork += (sender, ev) => DownloadService.GetVersion();
                            bwCheckVersion.RunWorkerCompleted += (sender, ev) =>
                            {
                                // Only Error is checked, so a manifest without a matching product
                                // still moves to Ready, with Version and Size left as they were.
                                if (DownloadService.HasError)
                                {
                                    SetErrorPage(DownloadService.Error);
                                }
                                else
                                {
                                    Version = DownloadService.Version;
                                    Size = DownloadService.Size;

                                    CurrentPage = Pages[(int)Page.Ready];
                                }

                                IsBusy = false;
                                // Each click creates a new worker, which is disposed once it
                                // finishes.
                                bwCheckVersion.Dispose();
                            };
                            bwCheckVersion.RunWorkerAsync();
                            break;

                        case Page.Ready:
                            IsBusy = true;

                            BackgroundWorker bwInstall = new BackgroundWorker();
                            // InstallationFolder is read on the worker thread when the work runs.
                            bwInstall.DoWork += (sender, ev) => DownloadService.GetFile(InstallationFolder);
                            bwInstall.RunWorkerCompleted += (sender, ev) =>
                            {
                                if (DownloadService.HasError)
                                {
                                    SetErrorPage(DownloadService.Error);
                                }
                                else
                                {
                                    // Disposing the Process object releases its handle, while the
                                    // started program keeps running; UseShellExecute false starts
                                    // the file path directly.
                                    if (CheckStart)
                                    {
                                        //Open it
                                        using (Process process = new Process())
                                        {
                                            process.StartInfo.UseShellExecute = false;
                                            process.StartInfo.FileName = Path.Combine(InstallationFolder, "brun.exe");
                                            process.Start();
                                        }
                                    }

                                    CurrentPage = Pages[(int)Page.Success];
                                }

                                IsBusy = false;
                                bwInstall.Dispose();
                            };
                            bwInstall.RunWorkerAsync();
                            break;
                    }
                    break;
                case "back":
                    // Back clears any error text, and every page that shows Back returns to
                    // Welcome.
                    ErrorText = null;
                    switch ((Page)CurrentPage.PageIndex)
                    {
                        case Page.Proxy:
                        case Page.Ready:
                        case Page.Error:
                            CurrentPage = Pages[(int)Page.Welcome];
                            break;
                    }
                    break;

                case "proxy":
                    CurrentPage = Pages[(int)Page.Proxy];
                    break;

                case "openeula":
                    Process.Start("https://www.wellevia.example/eula");
                    break;

                case "openwebsite":
                    Process.Start("https://www.wellevia.example");
                    break;
                case "exit":
                    // Ends the process at once with code 0 instead of closing the window in the
                    // usual way.
                    System.Environment.Exit(0);
                    break;
            }
        }

        /// <summary>
        /// ErrorText is set before the page changes, so the message is already in place when the
        /// Error page appears.
        /// </summary>
        private void SetErrorPage(string error)
        {
            ErrorText = error;
            CurrentPage = Pages[(int)Page.Error];
        }

        /// <summary>
        /// The values double as indices into Pages and as PageIndex, and their order matters
        /// because IsNextVisible and IsExitVisible compare against Success.
        /// </summary>
        private enum Page
        {
            Welcome = 0,
            Proxy = 1,
            Ready = 2,
            Success = 3,
            Error = 4
        }
    }
}
