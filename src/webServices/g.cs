using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace webServices
{
    /// <summary>
    /// Shared state of the run: the working folder, the cm.ini records and the one being worked
    /// on, and the helpers that log, keep settings and number files.
    /// </summary>
    public class g
    {
        public static string filepath;
        public static string cm_config;
        public static List<Dictionary<string, string>> cmIni;
        public static int currentCM;
        public static bool programStatus = true;

        private static FileStream runLock;
        private static object logLock = new object();

        public static string getExecutablePath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;
        }

        private static string workPath()
        {
            return filepath == null ? getExecutablePath() : filepath;
        }

        /// <summary>
        /// True when another run holds the lock named name. Otherwise this run takes it and keeps
        /// it until the process ends.
        /// </summary>
        public static bool Run46(string name)
        {
            try
            {
                Directory.CreateDirectory(workPath() + "log");
                runLock = new FileStream(workPath() + "log\\" + name + ".lck", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                runLock.Lock(0, 1);
                return false;
            }
            catch (IOException)
            {
                WriteLog(name + " is already running");
                return true;
            }
        }

        public static void WriteLog(string message)
        {
            WriteLog(message, 0, false);
        }

        /// <summary>
        /// A negative code marks an error and fails the current send. flag also shows the line on
        /// the console.
        /// </summary>
        public static void WriteLog(string message, int code, bool flag = false)
        {
            if (code < 0) programStatus = false;
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + code + " " + message;
            if (flag) Console.WriteLine(line);
            try
            {
                lock (logLock)
                    File.AppendAllText(workPath() + "log\\" + webService.logFileName, line + Environment.NewLine);
            }
            catch { }
        }

        public static string getConfigValue(string key)
        {
            string value;
            if (cmIni != null && currentCM < cmIni.Count && cmIni[currentCM] != null && cmIni[currentCM].TryGetValue(key, out value))
                return value;
            return "***";
        }

        /// <summary>
        /// Sets key in the current record and in the same section of cm.ini, replacing its line
        /// or adding one under the section's header.
        /// </summary>
        public static void setConfigValue(string key, string value)
        {
            cmIni[currentCM][key] = value;
            string ini = workPath() + webService.iniFile;
            List<string> lines = new List<string>(File.ReadAllLines(ini));
            int section = -1;
            int header = -1;
            int found = -1;
            for (int i = 0; i < lines.Count && found < 0; i++)
            {
                if (lines[i].Trim().StartsWith("["))
                {
                    section++;
                    if (section == currentCM) header = i;
                }
                else if (section == currentCM && lines[i].Trim().Split(new char[] { '=' }, 2)[0] == key)
                    found = i;
            }
            if (found < 0) lines.Insert(header + 1, key + "=" + value);
            else lines[found] = key + "=" + value;
            File.WriteAllLines(ini, lines.ToArray());
        }

        public static string[] getCredentials()
        {
            return new string[] { getConfigValue("username"), getConfigValue("password") };
        }

        /// <summary>
        /// The file counter kept in cm-id.txt, so numbers go on across runs. next advances it.
        /// </summary>
        public static string GetID(bool next)
        {
            string counter = workPath() + "cm-id.txt";
            int id = 0;
            if (File.Exists(counter))
                int.TryParse(File.ReadAllText(counter).Trim(), out id);
            if (next)
            {
                id++;
                File.WriteAllText(counter, id.ToString());
            }
            return id.ToString();
        }

        public static string GetNextID()
        {
            return GetID(true);
        }

        /// <summary>
        /// Writes one fixed-width record under a tmp- name and then renames it to
        /// in-cm-put-&lt;id&gt;.txt, so a reader looking for in-* files never sees a partial write.
        /// The id must parse as an Int32. File.Move throws if the target name already exists.
        /// </summary>
        public static void writeInfile(string Status, string Message)
        {
            string id = webServices.g.GetID(true);
            System.IO.TextWriter infile = new System.IO.StreamWriter(webServices.g.filepath + "interface\\" + "tmp-in-cm-put-" + id + ".txt");
            // The id is zero-padded to nine digits, so "42" becomes "000000042".
            string datastring = Convert.ToInt32(id).ToString("000000000") + " " + DateTime.Now.ToString("dd/MM/yy  HH:mm:ss  ") + "cm-put    ";   // record 0.23
            // The status is padded or cut to exactly 10 characters, so "OK" becomes "OK" followed
            // by eight spaces.
            datastring += (Status + "          ").Substring(0, 10);
            // The message length is written as at least three digits. Messages longer than 999
            // characters widen the field.
            datastring += (Message.Length.ToString("000"));
            datastring += "       ";
            string prim = " ";
            // One space plus 39 more gives the 40-character blank field, so PadRight adds nothing.
            for (int i = 0; i < 39; i++) prim += " ";
            prim = prim.PadRight(40, ' ');
            datastring += prim;
            // Messages are padded to 200 characters but never cut, so a longer message lengthens
            // the record.
            datastring += Message.PadRight(200, ' ');
            infile.WriteLine(datastring);
            infile.Close();
            System.IO.File.Move(webServices.g.filepath + "interface\\" + "tmp-in-cm-put-" + id + ".txt", webServices.g.filepath + "interface\\" + "in-cm-put-" + id + ".txt");
        }

        /// <summary>
        /// A log over 1 MB is moved to path.old, replacing the older one.
        /// </summary>
        public static void CleanLog(string path)
        {
            try
            {
                if (File.Exists(path) && new FileInfo(path).Length > 1024 * 1024)
                {
                    if (File.Exists(path + ".old")) File.Delete(path + ".old");
                    File.Move(path, path + ".old");
                }
            }
            catch { }
        }

        public static string checkMD5(string path)
        {
            byte[] hash = MD5.Create().ComputeHash(File.ReadAllBytes(path));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// Sends a booking file to the central server.
        /// </summary>
        public static void UploadFile(string path)
        {
            Hashtable site = new Hashtable();
            if (!getSiteData(site))
                site.Add("site name", "unknown");
            Library.satinPost s = new Library.satinPost();
            s.add("action", "upload");
            s.add("sitename", (string)site["site name"]);
            s.add("filename", Path.GetFileName(path));
            s.add("data", File.ReadAllText(path));
            s.post(new Library.satinPost.WriteLogDelegate(WriteLog));
        }

        /// <summary>
        /// Fills site with the settings of cm-config.xml; false when it is missing or unreadable.
        /// </summary>
        public static bool getSiteData(Hashtable site)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(workPath() + cm_config);
                foreach (XmlNode n in doc.SelectNodes("/config/setting"))
                    site[n.Attributes["name"].Value] = n.InnerText;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void XMLgetValue(XmlNode node, string xpath, TextWriter writer, string label)
        {
            XmlNode n = node.SelectSingleNode(xpath);
            if (n != null)
                writer.WriteLine(label + "=" + n.InnerText);
        }
    }
}
