// Stands in for the product's conferencing cloud: starts the stand-in server on 127.0.0.1 only.
//   dotnet run --project stubs/CloudServer -- --port 18080 --data stubs/CloudServer/data.json [--log cloud.log]
// It prints "listening on http://127.0.0.1:<port>" when ready and logs every request, login, upload, verification
// code and notification to the console (and to --log when given).
using System;
using System.IO;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CloudServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 18080;
            string dataPath = Path.Combine(AppContext.BaseDirectory, "data.json");
            string logPath = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--data":
                        dataPath = args[i + 1];
                        break;
                    case "--log":
                        logPath = args[i + 1];
                        break;
                    default:
                        Console.Error.WriteLine("usage: CloudServer [--port N] [--data data.json] [--log file]");
                        return 2;
                }
            }

            Store store = new Store(dataPath, port, logPath);

            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.ClearProviders();
            builder.Logging.AddConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(o =>
            {
                o.Listen(IPAddress.Loopback, port);
                o.Limits.MaxRequestBodySize = null;
            });

            WebApplication app = builder.Build();
            app.UseWebSockets();
            app.Use(async (ctx, next) =>
            {
                await next();
                if (!ctx.WebSockets.IsWebSocketRequest)
                {
                    store.log(ctx.Request.Method + " " + ctx.Request.Path + withoutSign(ctx.Request.QueryString.Value) + " -> " + ctx.Response.StatusCode);
                }
            });

            PushHub push = new PushHub(store);
            DrawingHub whiteboard = new DrawingHub(store, "whiteboard");
            DrawingHub annotation = new DrawingHub(store, "annotation");
            app.Map("/websocket/message", new RequestDelegate(push.handle));
            app.Map("/websocket/whiteboard", new RequestDelegate(whiteboard.handle));
            app.Map("/websocket/annotation", new RequestDelegate(annotation.handle));
            Api api = new Api(store);
            api.map(app);
            Pages pages = new Pages(store, api);
            pages.map(app);
            Chairman chairman = new Chairman(store, api, new Signalling(store, push, whiteboard, annotation));
            chairman.map(app);
            new Votes(store, api, pages, chairman).map(app);
            Reminders reminders = new Reminders(store);
            app.MapFallback(new RequestDelegate(ctx =>
            {
                Reply r = Api.error(404, 404, "no such path");
                ctx.Response.StatusCode = r.status;
                ctx.Response.ContentType = r.contentType;
                return ctx.Response.WriteAsync(r.body);
            }));

            app.Lifetime.ApplicationStarted.Register(() => store.log("listening on " + store.httpBase));
            app.Run();
            GC.KeepAlive(reminders);
            return 0;
        }

        // the client signs every url (&sign=...); the stand-in does not check it and leaves it out of its log
        private static string withoutSign(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return "";
            }
            int i = query.IndexOf("sign=", StringComparison.Ordinal);
            while (i > 0 && query[i - 1] != '&' && query[i - 1] != '?')
            {
                i = query.IndexOf("sign=", i + 1, StringComparison.Ordinal);
            }
            if (i <= 0)
            {
                return query;
            }
            int end = query.IndexOf('&', i);
            string rest = end < 0 ? "" : query.Substring(end + 1);
            string head = query.Substring(0, i - 1);
            return rest.Length == 0 ? head : head + (head.Length == 0 ? "?" : "&") + rest;
        }
    }
}
