using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using VellaLix.Module.DataCenter;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;
using WinXYSDK;
using Xunit;

namespace FenmeVex.Tests
{
    // The cloud stand-in (stubs/CloudServer), started once for the tests that need it; its log lines are kept.
    public class Cloud : IDisposable
    {
        public readonly int Port;
        private readonly Process mServer;
        private readonly List<string> mLines = new List<string>();

        public Cloud()
        {
            Port = Lib.FreePort();

            string root = Path.GetDirectoryName(typeof(Cloud).Assembly.Location);
            // Walks up from the test assembly's folder until it finds the one holding
            // FenmeVex.sln; if none is found, GetDirectoryName finally gives null and Path.Combine
            // throws.
            while (!File.Exists(Path.Combine(root, "FenmeVex.sln")))
            {
                root = Path.GetDirectoryName(root);
            }
            string bin = Path.Combine(root, "stubs", "CloudServer", "bin");
            // Takes the newest CloudServer.dll under any build folder below bin, so the latest
            // build wins when both Debug and Release exist; First throws if none has been built.
            string dll = Directory.GetFiles(bin, "CloudServer.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();

            ProcessStartInfo start = new ProcessStartInfo("dotnet", string.Format("\"{0}\" --port {1} --data \"{2}\"", dll, Port, Path.Combine(root, "stubs", "CloudServer", "data.json")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            mServer = Process.Start(start);
            // A null e.Data, which arrives when the output stream ends, is kept as an empty line;
            // PulseAll wakes any WaitLine blocked on mLines.
            mServer.OutputDataReceived += (s, e) =>
            {
                lock (mLines)
                {
                    mLines.Add(e.Data ?? "");
                    Monitor.PulseAll(mLines);
                }
            };
            mServer.BeginOutputReadLine();
            WaitLine("listening on", 0, 60);
        }

        public DBAddressInfo Address
        {
            get
            {
                DBAddressInfo info = new DBAddressInfo();
                info.mServerAddress = "http://127.0.0.1";
                info.mHttpPort = Port;
                return info;
            }
        }

        // the number of log lines so far, to wait for lines logged after it
        public int Mark()
        {
            lock (mLines)
            {
                return mLines.Count;
            }
        }

        /// <summary>
        /// Finds the first line at index from or later that contains text. For example, if Mark
        /// gave 12, the first 12 lines are skipped. Monitor.Wait releases the lock, so the output
        /// handler can add lines while this waits.
        /// </summary>
        public string WaitLine(string text, int from, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            lock (mLines)
            {
                while (true)
                {
                    string line = mLines.Skip(from).FirstOrDefault(l => l.Contains(text));
                    if (line != null)
                    {
                        return line;
                    }
                    TimeSpan left = end - DateTime.Now;
                    // The search runs before this check, so a line already logged is found even at
                    // the deadline. The assert fails once time is up or the process has exited, so
                    // Wait is never given a negative timeout.
                    Assert.True(left > TimeSpan.Zero && !mServer.HasExited, "cloud stand-in never logged: " + text);
                    Monitor.Wait(mLines, left);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // Kill throws InvalidOperationException when the process has already exited, and
                // that case is ignored.
                mServer.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            mServer.Dispose();
        }
    }

    /// <summary>
    /// xUnit creates one Cloud for all test classes marked with collection "cloud" and disposes it
    /// after they finish.
    /// </summary>
    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<Cloud>
    {
    }

    // One client as GalvelioServiceImpl joins it for the PC: the real local store in its own folder, RestAPI over it.
    public class Client : IDisposable
    {
        public readonly Obs Obs = new Obs();
        /// <summary>
        /// Each client gets a fresh temporary Root; its database lives in the "app" folder below
        /// it.
        /// </summary>
        public readonly string Root = Lib.TempDir();
        public readonly string Dir;
        public readonly IDatabaseMgr Db;
        public readonly RestAPI Api;

        public Client(Cloud cloud)
        {
            Dir = Path.Combine(Root, "app");
            Db = Lib.NewDatabase(Obs, Dir);
            Api = new RestAPI(Obs, Db, WinDeviceType.PC_CLIENT);
            Api.setServerAddress(cloud.Address);
        }

        // logs in and waits until the server config that follows has come
        public LoginResponse Login(string account, string password)
        {
            Api.Login(account, password);
            // The login callback's arguments are read as the response first and the result code
            // second.
            object[] result = Obs.Wait("onRestLoginResult");
            Assert.Equal(RestAPIResults.NoError, result[1]);
            Obs.Wait("onRestServerConfigChanged");
            return (LoginResponse)result[0];
        }

        public virtual void Dispose()
        {
            // The store is shut down before Root, which holds its files, is deleted recursively.
            Db.shutdown();
            Directory.Delete(Root, true);
        }
    }

    // A logged-in client with the engine stand-in, the push socket and the whiteboard, joined as GalvelioServiceImpl joins
    // them: the engine's signalling goes out on the push socket, the cloud's comes back to the engine (as AppUIState
    // hands it on), a whiteboard state change goes to WhiteboardMgr. The engine's callbacks are recorded in Obs too.
    public class Phone : Client
    {
        public readonly WinXYSDK.WinXYSDK Engine;
        public readonly WebSocketBase Access;
        public readonly WebSocketBase Whiteboard;
        public readonly WebSocketBase Annotation;
        public bool WhiteboardBySelf;
        public bool AnnotationBySelf;

        public Phone(Cloud cloud, string account, string password) : base(cloud)
        {
            // The login, including its server config, finishes before the managers are built and
            // the push socket connects with the URI taken from Api.
            Login(account, password);
            Access = (WebSocketBase)Lib.New("Module.WebSocket.AccessMgr", Api, null, Db, Obs, WinDeviceType.PC_CLIENT);
            Whiteboard = (WebSocketBase)Lib.New("Module.WebSocket.WhiteboardMgr", Api, Obs, WinDeviceType.PC_CLIENT, "");
            Annotation = (WebSocketBase)Lib.New("Module.WebSocket.AnnotationMgr", Api, Obs, WinDeviceType.PC_CLIENT);
            // The transparent proxy makes every IWinXYSDKCallbacks call from the engine run
            // EngineSide.Invoke.
            Engine = new WinXYSDK.WinXYSDK(new WinXYSDKParamManaged(), (IWinXYSDKCallbacks)new EngineSide(this).GetTransparentProxy(), null);
            // Signalling that arrives from the cloud is handed to the engine through this
            // delegate.
            Obs.CallMsgReceived = Engine.notifyCallMsgReceived;
            Access.connect(Api.getPushServerUri());
            // Construction fails unless the first push-connection change reports connected.
            Assert.True(((WSConnectionStatus)Obs.Wait("onAccessServerConnChanged")[0]).IsConnected);
        }

        // starts a call to uri as GalvelioServiceImpl does, and gives its call index
        public int Dial(string uri)
        {
            MakeCallInfo call = new MakeCallInfo();
            call.callee_uri = uri;
            call.call_index = Engine.generateCallIndex();
            call.local_type = "DESK";
            Engine.startCall(JsonUtil.toJson(call));
            return call.call_index;
        }

        // accepts the call that rings
        public IncomingCallInfoManaged Answer()
        {
            // Blocks until the engine's onCallInvitation callback has been recorded, then accepts
            // that call by its index and remote URI.
            IncomingCallInfoManaged invitation = (IncomingCallInfoManaged)Obs.Wait("onCallInvitation")[0];
            AcceptCallInfo accept = new AcceptCallInfo();
            accept.call_index = invitation.callIndex;
            accept.callee_uri = invitation.callInfo.remoteURI;
            Engine.acceptCall(JsonUtil.toJson(accept));
            return invitation;
        }

        /// <summary>
        /// The engine and the three sockets stop first; base.Dispose then shuts the store and
        /// deletes its folder.
        /// </summary>
        public override void Dispose()
        {
            Engine.shutdown();
            Access.shutdown();
            Whiteboard.shutdown();
            Annotation.shutdown();
            base.Dispose();
        }

        // GalvelioServiceImpl's side of IWinXYSDKCallbacks
        private class EngineSide : RealProxy
        {
            private readonly Phone mPhone;

            public EngineSide(Phone phone) : base(typeof(IWinXYSDKCallbacks))
            {
                mPhone = phone;
            }

            /// <summary>
            /// Three callbacks are forwarded to the matching manager, and every callback, those
            /// three included, is then recorded in Obs. Each returns null with no out arguments.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object[] args = call.InArgs;
                if (call.MethodName == "onCallMsgSendRequest")
                {
                    Lib.Call(mPhone.Access, "sendSignalMessage", ((SigMsgInfoManaged)args[0]).message, args[1]);
                }
                else if (call.MethodName == "onWhiteboardStateChanged")
                {
                    // The flag is read when the callback arrives, so a test sets WhiteboardBySelf
                    // before starting the change.
                    Lib.Call(mPhone.Whiteboard, "onWhiteboardStateChanged", args[0], mPhone.WhiteboardBySelf);
                }
                else if (call.MethodName == "onAnnotationStateChanged")
                {
                    Lib.Call(mPhone.Annotation, "onAnnotationStateChanged", args[0], mPhone.AnnotationBySelf);
                }
                mPhone.Obs.Record(call.MethodName, args);
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }
    }

    // reaches the library's internal modules the way GalvelioServiceImpl builds and calls them
    public static class Lib
    {
        private const BindingFlags ALL = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// For example, "Module.WebSocket.AccessMgr" resolves to
        /// VellaLix.Module.WebSocket.AccessMgr in RestAPI's assembly, and a missing type throws.
        /// The constructor, public or not, is picked by the argument types.
        /// </summary>
        public static object New(string type, params object[] args)
        {
            return Activator.CreateInstance(typeof(RestAPI).Assembly.GetType("VellaLix." + type, true), ALL, null, args, null);
        }

        public static object Call(object target, string method, params object[] args)
        {
            // A Type target calls a static method on that type; any other target calls an instance
            // method on its runtime type.
            Type type = target as Type ?? target.GetType();
            return type.InvokeMember(method, ALL | BindingFlags.InvokeMethod, null, target is Type ? null : target, args);
        }

        public static IDatabaseMgr NewDatabase(IDatabaseMgrCallbacks callbacks, string dir)
        {
            return (IDatabaseMgr)New("Module.DataCenter.DatabaseMgr", callbacks, dir);
        }

        public static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        public static string TempDir()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each run gets a distinct
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "fenmevex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void WaitUntil(Func<bool> condition, string what, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition is polled every 50 ms and checked before the deadline, so a condition
            // that already holds returns at once; the assert fails on the first false check after
            // the deadline.
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out: " + what);
                Thread.Sleep(50);
            }
        }
    }
}
