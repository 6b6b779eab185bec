// Stand-in for every outside server that cm-put and cm-get call: the central server (/satin)
// and the channel managers. It is not any of them: it holds what their servers would hold in the
// data folder (<channel>.xml), checks what it is sent against that, keeps the counts and rates it
// is sent (printing one line per change) and serves bookings until they are acknowledged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace ChannelStub
{
    public partial class Server
    {
        public string dataFolder;
        /// <summary>"CHANNEL room date kind" to the value last sent.</summary>
        public Dictionary<string, string> values = new Dictionary<string, string>();
        /// <summary>Acknowledgements received, as "CHANNEL id" (Aldedex adds the PMS id).</summary>
        public List<string> acks = new List<string>();
        /// <summary>Every line printed, in order.</summary>
        public List<string> printed = new List<string>();
        private HttpListener listener = new HttpListener();
        private int posts = 0;

        public static void Main(string[] args)
        {
            Server s = new Server(int.Parse(args[0]), args[1]);
            Console.WriteLine("ChannelStub listening on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(int port, string data)
        {
            dataFolder = data;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { handle(listener.GetContext()); }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void handle(HttpListenerContext ctx)
        {
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string[] path = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
            string answer;
            lock (this)
            {
                try
                {
                    if (path[0] == "satin") answer = satin(body);
                    else if (path[0] == "staah") answer = staah(load(body));
                    else if (path[0] == "useross") answer = useross(load(body));
                    else if (path[0] == "aldedex") answer = aldedex(path[path.Length - 1], load(body));
                    else if (path[0] == "siteminder" || path[0] == "levart") answer = ota(path[0].ToUpper(), load(body), ctx.Request.Headers["Authorization"]);
                    else if (path[0] == "resonline") answer = resonline(load(body), ctx.Request.Headers["SOAPAction"]);
                    else answer = "<Errors><Error ShortText=\"no such path\"/></Errors>";
                }
                catch (Exception e)
                {
                    answer = "<Errors><Error ShortText=\"" + HttpUtility.HtmlEncode(e.Message) + "\"/></Errors>";
                }
            }
            byte[] buf = Encoding.UTF8.GetBytes(answer);
            ctx.Response.ContentType = "text/xml";
            ctx.Response.OutputStream.Write(buf, 0, buf.Length);
            ctx.Response.Close();
        }

        private static XmlDocument load(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>What the channel's server holds: stubs/data/&lt;channel&gt;.xml.</summary>
        public XmlElement data(string channel)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(dataFolder, channel + ".xml"));
            return doc.DocumentElement;
        }

        /// <summary>Text of the first element below node with this local name, or "".</summary>
        public static string text(XmlNode node, string name)
        {
            XmlNode n = node.SelectSingleNode(".//*[local-name()='" + name + "']");
            return n == null ? "" : n.InnerText.Trim();
        }

        public static XmlNodeList all(XmlNode node, string name)
        {
            return node.SelectNodes(".//*[local-name()='" + name + "']");
        }

        public static bool hasRoom(XmlElement data, string room)
        {
            return data.SelectSingleNode("room[@id='" + room + "']") != null;
        }

        /// <summary>Keeps value for each date from start to end and prints the change.</summary>
        public void set(string channel, string room, string start, string end, string kind, string value)
        {
            DateTime from = DateTime.Parse(start);
            DateTime to = end == "" ? from : DateTime.Parse(end);
            for (DateTime d = from; d <= to; d = d.AddDays(1))
                values[channel + " " + room + " " + d.ToString("yyyy-MM-dd") + " " + kind] = value;
            print(channel + " room " + room + " " + from.ToString("yyyy-MM-dd") + ".." + to.ToString("yyyy-MM-dd") + " " + kind + "=" + value);
        }

        public void print(string line)
        {
            printed.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>
        /// The central server: saves the fields of each post in satin-out/ and names the action.
        /// </summary>
        private string satin(string body)
        {
            posts++;
            string action = "";
            StringBuilder sb = new StringBuilder();
            foreach (string pair in body.Split('&'))
            {
                string[] kv = pair.Split(new char[] { '=' }, 2);
                string value = kv.Length > 1 ? HttpUtility.UrlDecode(kv[1]) : "";
                if (kv[0] == "action") action = value;
                sb.Append(HttpUtility.UrlDecode(kv[0]) + "=" + value + "\n");
            }
            Directory.CreateDirectory(Path.Combine(dataFolder, "satin-out"));
            File.WriteAllText(Path.Combine(dataFolder, "satin-out", posts.ToString("0000") + "-" + action + ".txt"), sb.ToString());
            return "ok " + action;
        }
    }
}
