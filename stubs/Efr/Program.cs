// Stand-in for the EFR fiscal register service: the HTTP side, one request at a time on 127.0.0.1.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Efr
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out var port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("usage: mono Efr.exe PORT   (serves http://127.0.0.1:PORT/)");
                return 2;
            }

            var listener = new HttpListener();
            // The plug-in's default host is "localhost"; both names are the loopback address.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add($"http://localhost:{port}/");
            try
            {
                listener.Start();
            }
            catch (Exception e) when (e is HttpListenerException || e is System.Net.Sockets.SocketException)
            {
                Console.Error.WriteLine($"Cannot listen on port {port}: {e.Message}");
                return 1;
            }
            Console.WriteLine($"EFR stand-in listening on http://127.0.0.1:{port}/");

            var register = new Register();
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(register, context);
                }
                catch (Exception e)
                {
                    // A client that went away must not stop the service.
                    Console.Error.WriteLine($"Answer not sent: {e.GetType().Name}: {e.Message}");
                }
            }
        }

        static void Handle(Register register, HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            if (request.HttpMethod == "POST" && request.Headers["Content-Length"] == null && !string.Equals(request.Headers["Transfer-Encoding"], "chunked", StringComparison.OrdinalIgnoreCase))
            {
                // Mono's HttpListener answers such a POST "411 Length Required" by itself and still
                // hands it on; it must not reach the journal.
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url.PathAndQuery} -> 411 Length Required (a POST without Content-Length)");
                try
                {
                    context.Response.StatusCode = 411;
                    context.Response.Close();
                }
                catch (ObjectDisposedException)
                {
                }
                return;
            }

            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var parsed = Parse(body);
            JObject reply;
            var status = 200;
            try
            {
                reply = Route(register, request.HttpMethod, path, request.QueryString, parsed);
            }
            catch (RefusedException e)
            {
                status = e.HttpStatus;
                reply = ErrorReply(path, parsed, e.ResultCode, e.Message);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException || e is JsonException)
            {
                // A field of the wrong JSON type, e.g. "Code": "x" or "Void": 3.
                status = 400;
                reply = ErrorReply(path, parsed, "BAD", "The request could not be read: " + e.Message);
            }

            var audit = parsed?["Audit"] as JObject;
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url.PathAndQuery} -> {status} {Summary(reply)}" +
                (audit == null ? "" : $" Audit {audit["Code"]}: {audit["Dsc"]}"));

            var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        static JObject Route(Register register, string method, string path, NameValueCollection query, JObject request)
        {
            switch (method + " " + path)
            {
                case "GET /state":
                    return register.State();
                case "GET /cfg":
                    // With a register name it is the probe before a configuration, without one
                    // the stored configuration itself.
                    return query["RN"] == null ? register.CurrentConfiguration() : register.ConfigurationState();
                case "POST /cfg":
                    return register.Configure(query["RN"], Required(request));
                case "POST /register":
                    var audit = Required(request)["Audit"];
                    return audit != null ? register.RegisterAudit(audit as JObject) : register.RegisterTransaction(request, false);
                case "POST /register/void":
                    return register.RegisterTransaction(Required(request), true);
                case "POST /jou/reprintcnt":
                    return register.Reprint(query);
                default:
                    throw new RefusedException("BAD", $"There is no call {method} {path}.", 404);
            }
        }

        static JObject Parse(string body)
        {
            try
            {
                // Dates stay the text they were sent as.
                var reader = new JsonTextReader(new StringReader(body)) { DateParseHandling = DateParseHandling.None };
                return JToken.ReadFrom(reader) as JObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static JObject Required(JObject request) =>
            request ?? throw RefusedException.Bad("The request body is not a JSON object.");

        /// <summary>
        /// The result sits where the plug-in looks for it: under TraC, AuditC or ReprintC, or at
        /// the top for the configuration calls.
        /// </summary>
        static JObject ErrorReply(string path, JObject request, string resultCode, string message)
        {
            var result = new JObject { ["Result"] = new JObject { ["RC"] = resultCode, ["UserMessage"] = message } };
            if (path == "/jou/reprintcnt") return new JObject { ["ReprintC"] = result };
            if (path == "/register" && request?["Audit"] != null) return new JObject { ["AuditC"] = result };
            if (path.StartsWith("/register")) return new JObject { ["TraC"] = result };
            return result;
        }

        static string Summary(JObject reply)
        {
            var body = reply["TraC"] ?? reply["AuditC"] ?? reply["ReprintC"] ?? reply;
            var result = body["Result"];
            if (result == null) return "OK";
            if ((string)result["RC"] != "OK") return $"{result["RC"]} {result["UserMessage"]}";
            var receipt = body["ESR"];
            var text = receipt == null ? (body["SQ"] == null ? "OK" : $"OK SQ {body["SQ"]}") : $"OK SQ {body["SQ"]} {receipt["DT"]} TL {receipt["TL"]} TT {receipt["TT"]} TN {receipt["TN"]} DN {receipt["DN"]} T {receipt["T"]}";
            return result["Warning"] == null ? text : text + " warning: " + string.Join(" ", result["Warning"]);
        }
    }
}
