/*
 * Passes text messages between processes on this machine through one named pipe. SendData connects
 * as a client and writes one line. A foreground thread started by Init hosts the server end, reads
 * lines and hands them to AppUIState by keyword. UnInit clears the run flag, then sends the exit
 * keyword itself so the waiting server wakes, sees it and lets the thread be joined. The server
 * end grants access to the current user and denies the network SID.
 */
using log4net;
using FenmeVex.View;
using FenmeVex.View.Utils;
using VellaLix.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace FenmeVex
{
    public class AppNamedPipes
    {
        private static ILog log = LogManager.GetLogger(typeof(AppNamedPipes).Name);

        private const string PIPE_NAME = "anonymousPipe";
        /// <summary>
        /// Messages are matched with IndexOf in the order anonymous call, double click, join
        /// meeting, private join meeting, so a line containing several keywords takes the first
        /// branch that matches.
        /// </summary>
        private const string ANONYMOUS_CALL_KEYWORD = "torrera://annoCall";
        private const string DOUBLE_CLICK_ICON = "DOUBLE_CLICK_ICON";

        private const string EXIT_KAYWORD = "exit";
        private const string JOINMEETING = "torrera://joinMeeting";
        private const string JOINMEETING_PRI = "torrera-private://joinMeeting";
        private static AppNamedPipes mInstance = null;

        private Thread mThread = null;
        /// <summary>
        /// Cleared either by UnInit or by the receiver when it reads the exit keyword; the receive
        /// loop checks it before creating each new server pipe.
        /// </summary>
        private bool mThreadRun = true;
        /// <summary>
        /// Holds the line last read by the receive thread and is overwritten on every read.
        /// </summary>
        private String temp;

        public static AppNamedPipes GetInstance()
        {
            // Created lazily on first call; later calls return the same instance.
            if (mInstance == null)
            {
                mInstance = new AppNamedPipes();
            }
            return mInstance;
        }

        //私有化构造函数
        private AppNamedPipes()
        {
        }

        //启动named
        public void Init()
        {
            // A thread created this way is a foreground thread, so it keeps the process alive
            // until RecvThreadProc returns.
            mThread = new Thread(() => RecvThreadProc());
            mThread.Start();
        }

        public void UnInit()
        {
            //退出管道
            mThreadRun = false;
            SendData(EXIT_KAYWORD); //这里要再给服务端传一个数据，要不然服务端会停留在这句代码，不会进while
            if (mThread != null)
            {
                // Returns only once the receiver has left its loop, which depends on the exit line
                // above reaching it.
                mThread.Join();
                mThread = null;
            }
        }

        //传输数据
        public void SendData(string dataStr)
        {
            log.Info("---named pipe--- pipe client send data: " + dataStr);
            //客户端数据
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.Out))
                {
                    // Waits at most 1000 ms for a listening server; a timeout throws and is caught
                    // below, so the message is dropped and only logged.
                    client.Connect(1000); //超时时间
                    using (StreamWriter sw = new StreamWriter(client))
                    {
                        sw.AutoFlush = true;
                        // The trailing newline delimits the message, because the server splits its
                        // input with ReadLine.
                        sw.WriteLine(dataStr);
                    }
                }
            }
            catch (Exception e)
            {
                log.Info("---named pipe--- client exception Message: " + e.Message);
            }
        }

        private void RecvThreadProc()
        {
            //服务端接受数据
            while (mThreadRun)
            {
                try
                {
                    // Allows one server instance with zero buffer sizes. Each pass of the loop
                    // builds a fresh pipe, serves one client until that client closes, disposes
                    // the pipe and then loops.
                    using (NamedPipeServerStream sever = new NamedPipeServerStream(PIPE_NAME, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, CreatePipeSecurity()))
                    {
                        sever.WaitForConnection();
                        using (StreamReader sr = new StreamReader(sever))
                        {
                            // ReadLine returns null when the client closes its end. A client may
                            // send several lines, and each is handled in turn.
                            while ((temp = sr.ReadLine()) != null)
                            {
                                // Set for every line received, including the exit keyword.
                                AppUIState.getIntance().IsOnlineStartup = true;
                                log.Info("---named pipe---: server recv data: " + temp);
                                if (temp.Equals(EXIT_KAYWORD))
                                {
                                    log.Info("---named pipe---: server Exit.");
                                    mThreadRun = false;
                                    break;
                                }
                                //处理具体的消息
                                if (temp.IndexOf(ANONYMOUS_CALL_KEYWORD) > -1)
                                    AppUIState.getIntance().AnonymousCallNotify(temp);
                                else if (temp.IndexOf(DOUBLE_CLICK_ICON) > -1)
                                    AppUIState.getIntance().ResponseDoubleClickIcon();
                                else if (temp.IndexOf(JOINMEETING) > -1)
                                {
                                    // Once logged in, the URL goes straight to SchemeCall;
                                    // otherwise a login is started first.
                                    if (AppUIState.getIntance().mIsLoginSuccessed)
                                    {
                                        AppUIState.getIntance().SchemeCall(temp, true, false);
                                    }
                                    else
                                    {
                                        AppUIState.getIntance().mSchemeCallURLStr = temp;
                                        // 注册过直接自动登录，没有注册或未保存用户名和密码 则输入匿名登录
                                        List<VellaLix.Service.Types.DBLoginUserInfo> loginUsers = GalvelioServiceFactory.getGalvelioService().dbSyncGetLoginUserList();
                                        // Auto-login runs only when the first stored user has a
                                        // non-empty password and user ID and storePassword is
                                        // true; in every other case the anonymous call path is
                                        // taken.
                                        if (loginUsers != null && loginUsers.Count > 0 && !string.IsNullOrEmpty(loginUsers[0].password) && !string.IsNullOrEmpty(loginUsers[0].userID) && loginUsers[0].storePassword)
                                        {
                                            // 开启自动登录
                                            AppUIState.getIntance().IsSchemeCallAutoLogin = true;
                                            // Window methods are invoked through the dispatcher
                                            // because this code runs on the pipe thread, not the
                                            // UI thread.
                                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                            {
                                                AppUIState.getIntance().LoginWindow.NormalLogin_Click(null, null);
                                            });
                                        }
                                        else
                                        {
                                            // The URL is passed as an argument, so the UI call
                                            // gets this line's value even if the field has been
                                            // overwritten by a later read.
                                            AppUtils.RunOnUIThread<string>((s) =>
                                            {
                                                AppUIState.getIntance().LoginWindow.unLoginAnonymousCall(s);
                                            }, temp);
                                        }
                                    }
                                }
                                else if (temp.IndexOf(JOINMEETING_PRI) > -1)
                                {
                                    // Unlike the public join, there is no auto-login attempt here:
                                    // without a login the URL always goes to the anonymous call.
                                    if (AppUIState.getIntance().mIsLoginSuccessed)
                                    {
                                        AppUIState.getIntance().SchemeCall(temp, false, false);
                                    }
                                    else
                                    {
                                        AppUtils.RunOnUIThread<string>((s) =>
                                        {
                                            AppUIState.getIntance().LoginWindow.unLoginAnonymousCall(s);
                                        }, temp);
                                    }
                                }

                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Info("---named pipe---： server exception Message: " + e.Message);
                    // Any failure while creating, waiting or reading is logged, and a new pipe is
                    // built while the run flag is still set.
                    continue;
                }
            }
        }

        //管道只允许当前用户在本机访问
        private static PipeSecurity CreatePipeSecurity()
        {
            // Built anew for every server instance created by the receive loop.
            PipeSecurity security = new PipeSecurity();
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                security.AddAccessRule(new PipeAccessRule(identity.User, PipeAccessRights.FullControl, AccessControlType.Allow));
            }
            // Windows honours explicit deny entries before allow entries, so clients connecting
            // over the network are refused even when they match the current user.
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.FullControl, AccessControlType.Deny));
            return security;
        }
    }
}
