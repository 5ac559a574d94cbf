/*
 * Runs the WPF application's startup and shutdown. On start it installs a native crash handler and
 * loads the language resources. It then uses a named mutex so that only the first process becomes
 * the running session. That session creates the Galvelio service, turns a torrera or
 * torrera-private link given as the first argument into AppUIState flags or a SchemeCall, and then
 * starts the named pipe and the UI state. A later process brings the existing window forward,
 * forwards its argument or a double-click event through the pipe, and exits; OnExit releases the
 * pipe, notify icon, browser proxy and service in that order.
 */
using log4net;
using FenmeVex.Common;
using FenmeVex.ViewModel;
using VellaLix.Utils.Common;
using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows;

namespace FenmeVex
{
    public partial class App : Application
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(App).Name);
        /// <summary>
        /// Name shared by every instance; whichever process creates this mutex first becomes the
        /// running session.
        /// </summary>
        public const string STARTUP_MUTEXT_NAME = "com.evsalio.windows.app.mutext";
        /// <summary>
        /// Arguments containing this text are treated as links; torrera-private links also contain
        /// it, so the checks below exclude them explicitly.
        /// </summary>
        private const string ANONYMOUS_KEYWORD = "torrera";
        /// <summary>
        /// Held in a field so the owned mutex stays referenced for as long as the application
        /// object lives.
        /// </summary>
        private Mutex mutex;

        [DllImport("WinXYSDK.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern void setup_crash_handler(string appPath);

        /// <summary>
        /// Releases the shared components before base.OnExit, with the Galvelio service shut down
        /// last.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            AppNamedPipes.GetInstance().UnInit();
            AppUIState.getIntance().NotifyIconDelete();
            View.Utils.AppUtils.ClearWebbrowserProxy();
            VellaLix.Service.GalvelioServiceFactory.getGalvelioService().shutdown();
            base.OnExit(e);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            string appPath = AppPathUtils.GetLogDir();
            // The native crash handler is given the log directory, so crash output sits beside the
            // log files.
            setup_crash_handler(appPath);
               // Merging the dictionaries here, before FindResource below, lets the window-title
               // lookup see them.
               SetLanguageDictionary();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
            UICommons.DisplayNamePopWin.Plat = "FenmeVex";
            DataManager.GetInstance().BusinessName = FindResource("UserWindowTitle").ToString();
          

            string env = "prd";
            log.Info("OnStartup version is " + env + " " + VersionUtil.getSoftwareVersion());
            log.Info("process name " + Process.GetCurrentProcess().ProcessName);
            bool ret;
            // initiallyOwned is true, and ret is true only when this call created the mutex; in
            // that case this process is the first instance.
            mutex = new Mutex(true, STARTUP_MUTEXT_NAME, out ret);
            if (ret)
            {
                log.Info("This is a new session");
                string dbFolder = AppPathUtils.GetAppDataPath();
                AppUIState.getIntance().InitAppDispather();
                // The service must exist before the login user list is read from it below.
                VellaLix.Service.GalvelioServiceFactory.createGalvelioService(AppUIState.getIntance(), dbFolder, false, VellaLix.Service.Types.WinDeviceType.PC_CLIENT, 0);
                if (e.Args.Length > 0)
                {
                    var startArgs = e.Args[0];
                    var loginUserinfo = VellaLix.Service.GalvelioServiceFactory.getGalvelioService().dbSyncGetLoginUserList();
                    // The raw link is stored before any branch, so every path below leaves it on
                    // AppUIState.
                    AppUIState.getIntance().mSchemeCallURLStr = startArgs;
                    log.Info("---anonymous call--- start Args: " + startArgs);
                    if (startArgs.IndexOf(ANONYMOUS_KEYWORD) > -1 && startArgs.IndexOf("torrera-private://joinMeeting") < 0)
                    {
                        if (startArgs.IndexOf("torrera://joinMeeting") > -1)
                        {
                            // When a link has text after the bare prefix and the startup is
                            // online, the flag is cleared and SchemeCall runs at once; the return
                            // then skips the pipe and UI-state init further down.
                            if (startArgs.Length > "torrera://joinMeeting".Length && AppUIState.getIntance().IsOnlineStartup)
                            {
                                AppUIState.getIntance().IsOnlineStartup = false;
                                AppUIState.getIntance().SchemeCall(startArgs, true, false);
                                return;
                            }
                            else if (startArgs.Equals("torrera://joinMeeting"))
                            {
                                //nothing to do
                            }
                            else if (startArgs.Length > "torrera://joinMeeting".Length && loginUserinfo != null && loginUserinfo.Count > 0 && !string.IsNullOrEmpty(loginUserinfo[0].password) && !string.IsNullOrEmpty(loginUserinfo[0].userID) && loginUserinfo[0].storePassword)
                            {
                                // The first stored user has an ID and a saved password, so only
                                // the auto-login flag is set here and SchemeCall is not called.
                                AppUIState.getIntance().IsSchemeCallAutoLogin = true;
                            }
                            else
                            {
                                // Reached when nothing after the prefix matched, for example a
                                // link with parameters but no saved credentials.
                                AppUIState.getIntance().SchemeCall(startArgs, true, true);
                            }
                        }
                        else
                        {
                            // Links that contain the keyword but are not joinMeeting links set up
                            // anonymous login and keep the full string for later use.
                            AppUIState.getIntance().mAnonymousLogin = true;
                            AppUIState.getIntance().mAnonFulllStr = startArgs;
                        }
                    }
                    if (startArgs.IndexOf("torrera-private://joinMeeting") > -1)
                    {
                        // This mirrors the public joinMeeting handling, but with no
                        // saved-credential branch: a bare link does nothing, and any other link
                        // triggers a SchemeCall.
                        if (startArgs.Length > "torrera-private://joinMeeting".Length && AppUIState.getIntance().IsOnlineStartup)
                        {
                            AppUIState.getIntance().IsOnlineStartup = false;
                            AppUIState.getIntance().SchemeCall(startArgs, true, false);
                            return;
                        }
                        else if (startArgs.Equals("torrera-private://joinMeeting"))
                        {
                            //nothing to do
                        }
                        else
                        {
                            AppUIState.getIntance().SchemeCall(startArgs, true, true);
                        }
                    }
                }

                // The pipe listener and the UI state start only on the paths that did not return
                // early above.
                AppNamedPipes.GetInstance().Init();
                AppUIState.getIntance().init();
            }
            else
            {
                Process current = Process.GetCurrentProcess();
                // Only the first other process with the same name is brought to the front, because
                // of the break.
                foreach (Process process in Process.GetProcessesByName(current.ProcessName))
                {
                    if (process.Id != current.Id)
                    {

                        NativeMethods.SetForegroundWindow(process.MainWindowHandle);
                        NativeMethods.ShowMainWindow(process.MainWindowHandle);
                        break;
                    }
                }

                if (e.Args.Length > 0)
                {
                    log.Info("---anonymous call--- Args: " + e.Args[0]);
                    string startArgs = e.Args[0];
                    //Call named pipes to executive program
                    if (startArgs.IndexOf(ANONYMOUS_KEYWORD) > -1)
                    {
                        AppNamedPipes.GetInstance().SendData(startArgs);
                    }
                }
                else
                {
                    //Use named piper to send the event which double clicked icon
                    log.Info("---named pipe--- send double click icon event ");
                    // Launching with no arguments tells the running session that the icon was
                    // opened again.
                    AppNamedPipes.GetInstance().SendData("DOUBLE_CLICK_ICON");
                }

                // The one-second pause comes after the send and before the forced exit with code
                // 1, so OnExit never runs for this secondary process.
                System.Threading.Thread.Sleep(1000);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// This only logs the exception; the runtime still ends the process after an unhandled
        /// exception.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            log.Error("app crash " + e.ExceptionObject.ToString());
        }

        private void SetLanguageDictionary()
        {
            ResourceDictionary stringDict = new ResourceDictionary();
            ResourceDictionary countryCodeDict = new ResourceDictionary();
            string language = CultureInfo.InstalledUICulture.Name;
            // A "language" app setting overrides the installed UI culture unless it is empty or
            // "default".
            string configLanguage = ConfigurationManager.AppSettings["language"];
            if (!string.IsNullOrEmpty(configLanguage) && configLanguage != "default")
            {
                language = configLanguage;
            }
            log.Info("System Language is: " + language);
            // Example: installed culture "fr-FR" with the setting "default" falls to the default
            // case, giving the EN dictionaries and the H5 locale "en-US"; "zh-Hant" maps to TW.
            switch (language)
            {
                case "zh-CN":
                case "zh-Hans":
                    stringDict.Source = new Uri("..\\Resources\\string\\string.zh-CN.xaml", UriKind.Relative);
                    countryCodeDict.Source = new Uri("..\\Resources\\string\\CountryCode.zh-CN.xaml", UriKind.Relative);
                    View.Utils.AppUtils.slanguage = "CN";
                    View.Utils.AppUtils.sH5Locale = "zh-CN";
                    break;
                case "zh-HK":
                case "zh-MO":
                case "zh-TW":
                case "zh-Hant":
                    stringDict.Source = new Uri("..\\Resources\\string\\string.zh-TW.xaml", UriKind.Relative);
                    countryCodeDict.Source = new Uri("..\\Resources\\string\\CountryCode.zh-TW.xaml", UriKind.Relative);
                    View.Utils.AppUtils.slanguage = "TW";
                    View.Utils.AppUtils.sH5Locale = "zh-TW";
                    break;
                default:
                    stringDict.Source = new Uri("..\\Resources\\string\\string.zh-EN.xaml", UriKind.Relative);
                    countryCodeDict.Source = new Uri("..\\Resources\\string\\CountryCode.zh-EN.xaml", UriKind.Relative);
                    View.Utils.AppUtils.slanguage = "EN";
                    View.Utils.AppUtils.sH5Locale = "en-US";
                    break;
            }
            // The string and country-code dictionaries are appended after any existing merged
            // dictionaries.
            Resources.MergedDictionaries.Add(stringDict);
            Resources.MergedDictionaries.Add(countryCodeDict);
        }
    }
}
