// Stand-in: the maker's web server that the store uploads its data records to. The real server
// is not here; this one serves what its data folder holds and stores what it receives:
//   <data>/<storeno>/owed.txt      bill numbers the store still owes, one a line (kept by hand)
//   <data>/<storeno>/received.txt  records received, one a line: billno<TAB>data
// A store without a folder is unknown and refused. It answers no registration or licence calls.
// Start: mono WebServer.exe [prefix, default http://localhost:80/] [data folder, default webdata]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WebServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:80/";
            string dataFolder = args.Length > 1 ? args[1] : "webdata";
            Start(prefix, dataFolder);
            Console.WriteLine("web server stand-in on " + prefix + ", data in " + Path.GetFullPath(dataFolder));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on prefix in the background; Stop() on the result ends it.
        /// </summary>
        public static HttpListener Start(string prefix, string dataFolder)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Answer(context, dataFolder);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, string dataFolder)
        {
            JObject answer;
            int status = 200;
            try
            {
                Dictionary<string, string> query = context.Request.Url.Query.TrimStart('?')
                    .Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(p => p.Split(new[] { '=' }, 2))
                    .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
                string store;
                query.TryGetValue("storeno", out store);
                string storeFolder = Path.Combine(dataFolder, store ?? "");
                string path = context.Request.Url.AbsolutePath;
                if (!path.EndsWith("/api/notifyserver/getMemProNotify") && !path.EndsWith("/api/notifyserver/uploadMemProData"))
                {
                    status = 404;
                    answer = Refuse("no such route");
                }
                else if (string.IsNullOrEmpty(store) || store.Contains("..") || !Directory.Exists(storeFolder))
                {
                    answer = Refuse("unknown store");
                }
                else if (path.EndsWith("/getMemProNotify"))
                {
                    answer = Notify(storeFolder);
                }
                else
                {
                    string data;
                    query.TryGetValue("data", out data);
                    answer = Receive(storeFolder, data);
                }
            }
            catch (Exception ex)
            {
                answer = Refuse(ex.Message);
            }
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static JObject Refuse(string message)
        {
            return new JObject { { "success", "false" }, { "msg", message } };
        }

        /// <summary>
        /// The bills the store owes that have not been received.
        /// </summary>
        private static JObject Notify(string storeFolder)
        {
            HashSet<string> received = new HashSet<string>(ReadLines(Path.Combine(storeFolder, "received.txt")).Select(l => l.Split('\t')[0]));
            JArray owed = new JArray(ReadLines(Path.Combine(storeFolder, "owed.txt")).Select(l => l.Trim())
                .Where(b => b.Length > 0 && !received.Contains(b)).Distinct());
            return new JObject { { "success", "true" }, { "data", new JObject { { "notify_data", owed } } } };
        }

        /// <summary>
        /// Stores a JSON array of {billno, data} records.
        /// </summary>
        private static JObject Receive(string storeFolder, string data)
        {
            JArray records = JArray.Parse(data ?? "");
            List<string> lines = new List<string>();
            foreach (JToken record in records)
            {
                string billNo = (string)record["billno"];
                if (string.IsNullOrEmpty(billNo))
                {
                    return Refuse("record without billno");
                }
                lines.Add(billNo + "\t" + ((string)record["data"] ?? "").Replace("\t", " ").Replace("\r", " ").Replace("\n", " "));
            }
            lock (typeof(Program))
            {
                File.AppendAllLines(Path.Combine(storeFolder, "received.txt"), lines, Encoding.UTF8);
            }
            return new JObject { { "success", "true" }, { "count", lines.Count } };
        }

        private static IEnumerable<string> ReadLines(string file)
        {
            return File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8) : new string[0];
        }
    }
}
