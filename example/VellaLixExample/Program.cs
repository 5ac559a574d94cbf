// An example of the library VellaLix: logs in to the conferencing cloud (or its stand-in, stubs/CloudServer),
// reads the enterprise contacts, looks up a call URL, logs out, and prints what comes back.
//   mono VellaLixExample.exe http://127.0.0.1:18080 13800000001 alice-pass-1 [number]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using VellaLix.Module.DataCenter;
using VellaLix.Module.RestAPI;
using VellaLix.Service.Types;
using VellaLix.Utils.Common;

namespace VellaLixExample
{
    // Answers every IRestAPICallBacks call: prints its name and result and hands its arguments to Main.
    class Callbacks : RealProxy
    {
        /// <summary>
        /// Invoke adds to this queue and wait drains it, and the two may run on different threads.
        /// BlockingCollection lets wait block until RestAPI reports something. A call that wait
        /// passes over is removed for good.
        /// </summary>
        private readonly BlockingCollection<IMethodCallMessage> mCalls = new BlockingCollection<IMethodCallMessage>();

        /// <summary>
        /// The transparent proxy of this RealProxy implements IRestAPICallBacks, so every method of
        /// that interface ends up in Invoke without each callback being written out.
        /// </summary>
        public Callbacks() : base(typeof(IRestAPICallBacks))
        {
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            // The first argument of type RestAPIResults, if there is one, is printed as the call's
            // outcome.
            object result = call.Args.FirstOrDefault(a => a is RestAPIResults);
            Console.WriteLine("  <- " + call.MethodName + (result == null ? "" : " " + result));
            mCalls.Add(call);
            // Completes the call with a null return value and no out arguments, so RestAPI's
            // calling thread goes on at once instead of waiting for Main.
            return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
        }

        // the arguments of the next call of that callback (other callbacks are skipped)
        public object[] wait(string name)
        {
            IMethodCallMessage call;
            // Each TryTake waits up to 15 seconds. A callback of another name starts a fresh wait,
            // so the TimeoutException only comes after 15 seconds with no callback at all.
            while (mCalls.TryTake(out call, TimeSpan.FromSeconds(15)))
            {
                if (call.MethodName == name)
                {
                    return call.Args;
                }
            }
            throw new TimeoutException("no " + name + " from the server");
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            // Exit codes: 2 for bad usage, 1 for a refused login (returned by run), and 0 on
            // success. Exceptions such as the wait timeout propagate out of Main.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: VellaLixExample <server, e.g. http://127.0.0.1:18080> <account> <password> [number to look up]");
                return 2;
            }
            Uri server = new Uri(args[0]);
            string account = args[1];
            // Without a fourth argument, the call-URL lookup uses 9100001.
            string number = args.Length > 3 ? args[3] : "9100001";

            // built as GalvelioServiceImpl builds them for the PC client: the local store, then the REST client over it
            // (the service itself, GalvelioServiceFactory.createGalvelioService, needs WPF and runs on Windows only)
            string dataDir = Path.Combine(Path.GetTempPath(), "vellalix-example");
            // DatabaseMgr is found by name and built through reflection. NonPublic in the binding
            // flags lets this reach a constructor that is not public. Its arguments are null and
            // the data directory.
            Type storeType = typeof(RestAPI).Assembly.GetType("VellaLix.Module.DataCenter.DatabaseMgr");
            IDatabaseMgr db = (IDatabaseMgr)Activator.CreateInstance(storeType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { null, dataDir }, null);
            Callbacks callbacks = new Callbacks();
            // RestAPI reports results only through the proxy, so each request in run is followed
            // by a wait for its callback.
            RestAPI api = new RestAPI((IRestAPICallBacks)callbacks.GetTransparentProxy(), db, WinDeviceType.PC_CLIENT);

            DBAddressInfo address = new DBAddressInfo();
            address.mServerAddress = server.Scheme + "://" + server.Host;
            address.mHttpPort = server.Port;
            api.setServerAddress(address);
            try
            {
                return run(api, callbacks, account, args[2], number);
            }
            finally
            {
                // Runs even when run throws, for example on a wait timeout, so the store and the
                // HTTP connector are always shut down.
                db.shutdown();
                HttpConnector.shutdown();
            }
        }

        static int run(RestAPI api, Callbacks callbacks, string account, string password, string number)
        {
            Console.WriteLine("login " + account);
            api.Login(account, password);
            // The callback's arguments are read by position: argument 0 is the LoginResponse and
            // argument 1 is the RestAPIResults.
            object[] login = callbacks.wait("onRestLoginResult");
            if ((RestAPIResults)login[1] != RestAPIResults.NoError)
            {
                Console.WriteLine("login failed: " + login[1]);
                return 1;
            }
            LoginResponse user = (LoginResponse)login[0];
            Console.WriteLine("logged in: " + user.userProfile.displayName + " (user " + user.userProfile.id + ", device " + user.userDevice.id + ")");
            // No request is sent for the server config. This wait relies on the callback following
            // the login on its own.
            ServerConfigResponse config = (ServerConfigResponse)callbacks.wait("onRestServerConfigChanged")[0];
            Console.WriteLine("access server: " + config.accessServer);

            Console.WriteLine("enterprise contacts");
            api.getEnterpriseContacts();
            EntContResponse contacts = (EntContResponse)callbacks.wait("onRestEnterpriseContactsResult")[0];
            // A null contacts response lists no enterprises instead of throwing.
            foreach (contactProfile enterprise in contacts == null ? new contactProfile[0] : contacts.enterprises)
            {
                Console.WriteLine("  enterprise " + enterprise.id + " version " + enterprise.vs);
                // A null list of users or rooms is treated as empty.
                foreach (UserItem u in enterprise.add.users ?? new UserItem[0])
                {
                    Console.WriteLine("    user " + u.name + " " + u.phone);
                }
                foreach (GalvelioItem d in enterprise.add.nemos ?? new GalvelioItem[0])
                {
                    Console.WriteLine("    room " + d.name + " " + d.number);
                }
            }

            Console.WriteLine("call-URL lookup of " + number);
            api.getCallUrlInfo(number);
            object[] info = callbacks.wait("onRestCallUrlInfo");
            // Argument 1 holds the response, or null when the number was not found. In that case
            // argument 2 is printed instead.
            CallUrlInfoResponse callInfo = (CallUrlInfoResponse)info[1];
            Console.WriteLine(callInfo == null ? "  not found: " + info[2]
                : "  " + callInfo.callUrl + " \"" + callInfo.displayName + "\" type " + callInfo.deviceType + (callInfo.enablePwd ? ", password needed" : ""));

            Console.WriteLine("logout");
            api.Logout(account);
            // Prints the first argument of the logout callback.
            Console.WriteLine("logged out: " + callbacks.wait("onRestLogoutResult")[0]);
            return 0;
        }
    }
}
