// Stands in for the sign-in token service and the Live service on 127.0.0.1 (see SignInService and
// TopicService). Usage: mono LiveService.exe <port> <user> <password>; it prints one line once it
// listens and stops when its standard input gives a line or ends.
namespace LiveService
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 3 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: LiveService <port> <user> <password>");
                return 2;
            }

            var signIn = new SignInService(args[1], args[2]);
            var topics = new TopicService();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();

            // One thread serves the requests one after another, so the services need no locks.
            var serving = new Thread(() => Serve(listener, signIn, topics));
            serving.Start();
            Console.WriteLine($"listening on http://127.0.0.1:{port}/");

            Console.In.ReadLine();
            listener.Close();
            serving.Join();
            return 0;
        }

        private static void Serve(HttpListener listener, SignInService signIn, TopicService topics)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // Close ends the wait with an exception.
                    return;
                }

                var request = context.Request;
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                Reply reply;
                try
                {
                    string path = request.Url.AbsolutePath.Trim('/');
                    if (path.StartsWith("oauth2/") || path == "api/v1/user/transfer-token")
                    {
                        reply = signIn.Handle(request.HttpMethod, path, request.Headers["Authorization"], body);
                    }
                    else if (path.StartsWith("api/v1/models/"))
                    {
                        reply = topics.Handle(request.HttpMethod, path.Substring("api/v1/models/".Length).Split('/'), body);
                    }
                    else
                    {
                        reply = Reply.Error(404, "not_found");
                    }
                }
                catch (JsonException)
                {
                    reply = Reply.Error(400, "invalid_request");
                }

                Write(context.Response, reply);
            }
        }

        private static void Write(HttpListenerResponse response, Reply reply)
        {
            response.StatusCode = reply.Status;
            if (reply.Body != null)
            {
                // No ContentEncoding is set, so the content type goes out exactly as "application/json".
                var data = Encoding.UTF8.GetBytes(reply.Body.ToString(Formatting.None));
                response.ContentType = "application/json";
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
            }

            response.Close();
        }
    }

    /// <summary>
    /// An HTTP status and an optional JSON body.
    /// </summary>
    public class Reply
    {
        public Reply(int status, JToken body)
        {
            this.Status = status;
            this.Body = body;
        }

        public int Status { get; }

        public JToken Body { get; }

        public static Reply Error(int status, string error) => new Reply(status, new JObject { ["error"] = error });

        /// <summary>
        /// Reads a JSON body keeping date-like strings as they were sent.
        /// </summary>
        public static JObject Parse(string body) => JsonConvert.DeserializeObject<JObject>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
            ?? throw new JsonSerializationException("empty body");
    }
}
