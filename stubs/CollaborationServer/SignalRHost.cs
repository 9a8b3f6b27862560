// Stand-in for the collaboration server: the part of the ASP.NET SignalR 2 protocol that the
// program's client uses (negotiate, connect with server-sent events or long polling, start, send,
// abort) for one hub, over HttpListener on this machine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CollaborationServer
{
    /// <summary>
    /// One client connection: the messages waiting for it and the stream or poll that takes them.
    /// </summary>
    public class Connection
    {
        readonly BlockingCollection<string> outbox = new BlockingCollection<string>();
        int messageId;

        public string Id { get; } = Guid.NewGuid().ToString("N");
        public bool Closed { get; set; }

        public void Send(object message) { outbox.Add(JsonConvert.SerializeObject(message)); }

        /// <summary>
        /// Invokes a client method of the hub.
        /// </summary>
        public void Invoke(string hub, string method, params object[] args)
        {
            Send(new { C = "d-" + Interlocked.Increment(ref messageId), M = new[] { new { H = hub, M = method, A = args } } });
        }

        public bool TryTake(out string message, int timeout) { return outbox.TryTake(out message, timeout); }
    }

    /// <summary>
    /// Serves the SignalR endpoints under /signalr and hands hub invocations to the hub.
    /// </summary>
    public class SignalRHost
    {
        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentDictionary<string, Connection> connections = new ConcurrentDictionary<string, Connection>();
        readonly MppHub hub;

        public SignalRHost(string prefix, MppHub hub)
        {
            this.hub = hub;
            listener.Prefixes.Add(prefix);
        }

        public void Run()
        {
            listener.Start();
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                string action = path.Substring(path.LastIndexOf('/') + 1);
                var query = context.Request.QueryString;
                Connection connection = null;
                string token = query["connectionToken"];
                if (token != null)
                    connections.TryGetValue(token, out connection);
                switch (action)
                {
                    case "negotiate":
                        var created = new Connection();
                        connections[created.Id] = created;
                        // Negotiation answers TryWebSockets false, so clients fall back to
                        // server-sent events or long polling. ASP.NET SignalR answers true where
                        // the server supports WebSockets.
                        Reply(context, new
                        {
                            Url = "/signalr",
                            ConnectionToken = created.Id,
                            ConnectionId = created.Id,
                            KeepAliveTimeout = (double?)null,
                            DisconnectTimeout = 30.0,
                            ConnectionTimeout = 110.0,
                            TryWebSockets = false,
                            ProtocolVersion = query["clientProtocol"] ?? "1.5",
                            TransportConnectTimeout = 5.0,
                            LongPollDelay = 0.0
                        });
                        break;
                    case "connect":
                    case "reconnect":
                        if (connection == null) { context.Response.StatusCode = 404; context.Response.Close(); return; }
                        if (query["transport"] == "serverSentEvents")
                            Stream(context, connection);
                        else
                            Poll(context, connection, true);
                        break;
                    case "poll":
                        Poll(context, connection, false);
                        break;
                    case "start":
                        Reply(context, new { Response = "started" });
                        break;
                    case "send":
                        string data;
                        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                            data = WebUtility.UrlDecode(reader.ReadToEnd().Substring("data=".Length));
                        Reply(context, new { });
                        if (connection != null)
                            Invoke(connection, JObject.Parse(data));
                        break;
                    case "abort":
                        Reply(context, new { });
                        Close(connection);
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        context.Response.Close();
                        break;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        static void Reply(HttpListenerContext context, object body)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Server-sent events: the stream stays open and takes every message; when it breaks the
        /// client has gone.
        /// </summary>
        void Stream(HttpListenerContext context, Connection connection)
        {
            var response = context.Response;
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            var output = response.OutputStream;
            try
            {
                Write(output, "data: initialized\n\n");
                Write(output, "data: " + JsonConvert.SerializeObject(new { C = "s-0", S = 1, M = new object[0] }) + "\n\n");
                while (!connection.Closed)
                {
                    string message;
                    if (connection.TryTake(out message, 10000))
                        Write(output, "data: " + message + "\n\n");
                    else
                        Write(output, ":\n\n");
                }
                response.Close();
            }
            catch (Exception)
            {
                Close(connection);
            }
        }

        /// <summary>
        /// Long polling: each poll takes what is waiting, or waits for it.
        /// </summary>
        void Poll(HttpListenerContext context, Connection connection, bool first)
        {
            if (first)
            {
                Reply(context, new { C = "s-0", S = 1, M = new object[0] });
                return;
            }
            string message;
            if (connection != null && connection.TryTake(out message, 20000))
            {
                var bytes = Encoding.UTF8.GetBytes(message);
                context.Response.ContentType = "application/json; charset=UTF-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            else
                Reply(context, new { C = "s-0", M = new object[0] });
        }

        static void Write(Stream output, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }

        /// <summary>
        /// The hub hears of a disconnect only on abort or a broken event stream. ASP.NET SignalR
        /// also reports a client as gone once DisconnectTimeout passes without a transport, and
        /// nothing here does that, so a long-polling client that just stops stays joined.
        /// </summary>
        void Close(Connection connection)
        {
            if (connection == null || connection.Closed)
                return;
            connection.Closed = true;
            Connection removed;
            connections.TryRemove(connection.Id, out removed);
            hub.Disconnected(connection);
        }

        /// <summary>
        /// Calls the hub method and sends its result back to the caller.
        /// </summary>
        void Invoke(Connection connection, JObject call)
        {
            string id = (string)call["I"];
            try
            {
                var result = hub.Invoke(connection, (string)call["M"], (JArray)call["A"] ?? new JArray());
                connection.Send(result == null ? new { I = id } : new { I = id, R = result });
            }
            catch (Exception e)
            {
                var inner = e is System.Reflection.TargetInvocationException ? e.InnerException : e;
                connection.Send(new { I = id, E = inner.Message });
            }
        }
    }
}
