/*
 * Collects name=value pairs through add and sends them as one form-urlencoded POST body through
 * post. The server's reply, or the failure, goes to the caller's log delegate. Fields are never
 * cleared, so a second post resends them all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Library
{
    /// <summary>
    /// Posts named fields, form-urlencoded, to the central server named by "satin url" in the
    /// site data (cm-config.xml).
    /// </summary>
    public class satinPost
    {
        public delegate void WriteLogDelegate(string message);

        private List<string> fields = new List<string>();

        public void add(string name, string value)
        {
            // Encoding both sides keeps an '&' or '=' inside a value from splitting the field;
            // UrlEncode turns a space into +.
            fields.Add(HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(value));
        }

        public void post(WriteLogDelegate log)
        {
            Hashtable site = new Hashtable();
            // Without the site data or its satin url key, nothing is sent and the caller gets only
            // the log line.
            if (!webServices.g.getSiteData(site) || site["satin url"] == null)
            {
                log("satinPost: no satin url, nothing sent");
                return;
            }
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create((string)site["satin url"]);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                // For add("a","x y") then add("b","1"), the body is a=x+y&b=1.
                byte[] buf = Encoding.UTF8.GetBytes(string.Join("&", fields.ToArray()));
                Stream s = req.GetRequestStream();
                s.Write(buf, 0, buf.Length);
                s.Close();
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                StreamReader sr = new StreamReader(resp.GetResponseStream());
                log("satinPost: " + sr.ReadToEnd());
                sr.Close();
            }
            catch (Exception e)
            {
                // GetResponse throws for an error HTTP status as well, so every failure ends here
                // as a log line rather than an exception.
                log("satinPost failed: " + e.Message);
            }
        }
    }
}
