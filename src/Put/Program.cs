/*
 * Sends queued files to a cm destination named in the configuration. Main reads the path and cm
 * arguments, initialises webServices, and runs process on a worker thread, which it polls every 3
 * seconds and aborts after 200 polls. process copies an optional input file into the put-<cm>
 * folder under the path, then walks every file there. Files older than one day are deleted; the
 * rest go to the sender class matching the cm name and are deleted only while
 * webServices.g.programStatus stays true. The helper types at the end keep a date-sorted list of
 * counts, format timestamps and decode masked text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Net.Security;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Put
{
    class Program
    {
        public static string putstatus;
        /// <summary>
        /// Input file from the infile or file argument; process later reuses it for the file being
        /// sent, which is the one deleted after a send.
        /// </summary>
        private static string availabilityfile = "";
        /// <summary>
        /// cm name from the configuration; it picks both the folder put-&lt;cm&gt; and the sender.
        /// </summary>
        private static string destination;


        /// <summary>
        /// Arguments have the form name=value and are lowercased before parsing, so path=C:\Data
        /// gives c:\data\. Only path and cm are read here; process parses the full list again.
        /// </summary>
        static void Main(string[] args)
        {
            string sPath = webServices.g.getExecutablePath();
            string sCM = "1";

            for (int i = 0; i < args.Length; i++)
            {
                string[] parms = args[i].ToLower().Split('=');
                if (parms[0] == "path") sPath = parms[1];
                else if (parms[0] == "cm") sCM = parms[1];
            }
            if (!sPath.EndsWith("\\")) sPath += "\\";
            webServices.webService.new_init(sPath);

            // When Run46 returns true, the program ends before doing any work.
            if (webServices.g.Run46("valrovan-cm-put")) return;
            if (webServices.g.cmIni == null)
            {
                // The wait is 200 sleeps of 3000 ms, or 600 seconds, the 10 minutes in the log
                // text; the loop returns as soon as the worker ends.
                Thread t = new Thread(() => process(args));
                t.Start();
                for (int i = 0; i < 200; i++)
                {
                    Thread.Sleep(3000);
                    if (!t.IsAlive) return;
                }
                if (t.IsAlive)
                {
                    webServices.g.WriteLog("Process still going after 10 minutes - aborting", -1, false);
                    t.Abort();
                }
            }
            else
            {
                // cm is 1-based on the command line and stored 0-based: cm=2 gives currentCM 1,
                // and a missing or non-numeric value gives 0.
                if (!int.TryParse(sCM, out webServices.g.currentCM)) webServices.g.currentCM = 1;
                webServices.g.currentCM--;
                Thread t = new Thread(() => process(args));
                t.Start();
                for (int i = 0; i < 200; i++)
                {
                    Thread.Sleep(3000);
                    if (!t.IsAlive)
                    {
                        break;
                    }
                }
                if (t.IsAlive)
                {
                    webServices.g.WriteLog("Process still going after 10 minutes - aborting", -1, false);
                    t.Abort();
                }
            }
        }

        /// <summary>
        /// Does the whole send on the worker thread. Any exception ends the run with a -1600 log
        /// entry and leaves the unsent files in the folder for the next run.
        /// </summary>
        private static void process(string[] args)
        {
            try
            {
                string sConfigFile = "cm-config.xml";
                string sPath = webServices.g.getExecutablePath();
                bool doProvoke = false;

                for (int i = 0; i < args.Length; i++)
                {
                    // -provoke has no value part, so only its name is checked.
                    string[] parms = args[i].ToLower().Split('=');
                    if (parms[0] == "infile") availabilityfile = parms[1];
                    else if (parms[0] == "file") availabilityfile = parms[1];
                    else if (parms[0] == "path")
                        sPath = parms[1];
                    else if (parms[0] == "config")
                        sConfigFile = parms[1];
                    else if (parms[0] == "-provoke")
                        doProvoke = true;

                }

                if (!sPath.EndsWith("\\")) sPath += "\\";

                webServices.webService.availabilityfile = availabilityfile;
                webServices.webService.process = "cm-put";
                webServices.webService.init("cm-put.txt", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), sConfigFile);

                // Provoke only pings and then exits the process; no files are sent.
                if (doProvoke)
                {
                    webServices.g.WriteLog("Performing provoke");
                    provoke.provoke.ping("cm-put", webServices.g.WriteLog);
                    Environment.Exit(0);
                }
                if (!webServices.webService.iniExists)
                {
                    webServices.g.WriteLog("cm.ini does not exist");
                    Environment.Exit(0);
                }

                webServices.g.filepath = sPath;
                destination = webServices.g.getConfigValue("cm");
                System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;


                webServices.g.WriteLog(" ");
                webServices.g.WriteLog("v" + ver.ToString() + " cm-put.exe");
                webServices.g.WriteLog(Environment.CommandLine);
                // *** or an empty value is treated as no cm configured, so nothing is sent.
                if (destination == "***" || destination == "")
                {
                    webServices.g.WriteLog("cm file does not exist", -99, false);
                    return;
                }

                // create destination folder
                if (!System.IO.Directory.Exists(sPath + "put-" + destination))
                {
                    System.IO.Directory.CreateDirectory(sPath + "put-" + destination);
                }
                if (availabilityfile != "")
                {
                    // Input named cm-put-data.txt is queued under a new sequence number: put_value
                    // 000041 becomes 000042 and the copy is cm-put-000042.txt, while a missing or
                    // non-numeric value restarts at 000001. The counter is saved before the copy,
                    // so a failed copy still uses up the number.
                    if (availabilityfile.Contains("cm-put-data.txt"))
                    {
                        string seq = webServices.g.getConfigValue("put_value");
                        int iVal = 0;
                        int.TryParse(seq, out iVal);
                        iVal++;
                        seq = iVal.ToString("000000");
                        webServices.g.setConfigValue("put_value", seq);
                        System.IO.File.Copy(availabilityfile, sPath + "put-" + destination + "\\cm-put-" + seq + ".txt", true);

                    }
                    else
                    {
                        // Other files keep their name; an earlier queued copy with the same name
                        // is replaced.
                        System.IO.FileInfo afile = new System.IO.FileInfo(availabilityfile);
                        if (System.IO.File.Exists(sPath + "put-" + destination + "\\" + afile.Name)) System.IO.File.Delete(sPath + "put-" + destination + "\\" + afile.Name);
                        afile.CopyTo(sPath + "put-" + destination + "\\" + afile.Name);
                    }
                }
                webServices.g.WriteLog("cm = " + destination);
                foreach (string file in System.IO.Directory.GetFiles(sPath + "put-" + destination))
                {
                    try
                    {
                        // Set to true before each file; if it is false after the send, the file is
                        // kept and the loop stops.
                        webServices.g.programStatus = true;
                        System.IO.FileInfo fileinfo = new System.IO.FileInfo(file);

                        DateTime dnow = DateTime.Now;
                        availabilityfile = file;
                        // A file created more than one day before now is deleted unsent; one
                        // created at 09:00 yesterday is gone at 09:01 today.
                        if (dnow.CompareTo(fileinfo.CreationTime.AddDays(1)) > 0) fileinfo.Delete();
                        else
                        {
                            // cm names are matched case-insensitively; an unknown name is logged
                            // and the file is not sent.
                            if (destination.ToUpper() == "SITEMINDER")
                            {
                                Siteminder siteminder = new Siteminder();
                                siteminder.send(availabilityfile);
                            }
                            else if (destination.ToUpper() == "LEVART")
                            {
                                Levart levart = new Levart();
                                levart.send(availabilityfile);
                            }
                            else if (destination.ToUpper() == "STAAH")
                            {
                                STAAH.STAAHInterface staah = new STAAH.STAAHInterface();
                                staah.send(availabilityfile);
                            }
                            else if (destination.ToUpper() == "USEROSS")
                            {
                                UseROSS.UseROSS useross = new UseROSS.UseROSS();
                                useross.send(availabilityfile);
                            }
                            else if (destination.ToUpper() == "ALDEDEX")
                            {
                                Aldedex.Aldedex aldedex = new Aldedex.Aldedex();
                                aldedex.send(availabilityfile);
                            }
                            else if (destination.ToUpper() == "RESONLINE")
                            {
                                ResOnLine.ResOnline resonline = new ResOnLine.ResOnline();
                                resonline.send(availabilityfile);
                            }

                            else
                            {
                                webServices.g.WriteLog("cm-put: bad cm :" + destination, -1001, false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        webServices.g.WriteLog("cm-put: unhandled errors :" + ex.Message, -1600, false);
                        return;
                    }
                    // This delete is what removes a sent file from the queue; returning instead
                    // leaves it and any later files for the next run.
                    if (webServices.g.programStatus)
                    {
                        System.IO.File.Delete(availabilityfile);
                    }
                    else return;
                }
            }
            catch (Exception err)
            {
                webServices.g.WriteLog("cm-put: unhandled errors :" + err.Message, -1600, false);
                return;
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the TLS check reported no policy errors.
        /// </summary>
        private static bool ValidateRemoteCertificate(Object sender, X509Certificate certificate,
              X509Chain chain, SslPolicyErrors policyErrors)
        {
            return policyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// One date with its count.
        /// </summary>
        public class dateItem
        {
            public DateTime dt;
            public int iVal;

            public dateItem()
            {
                dt = new DateTime();
                iVal = 0;
            }
        }

        /// <summary>
        /// Keeps dateItems sorted by ascending date with one item per distinct DateTime value, and
        /// tracks the first and last dates in StartDate and FinishDate.
        /// </summary>
        public class dateCollection
        {
            public DateTime StartDate, FinishDate;
            private System.Collections.ArrayList a;

            public dateCollection()
            {
                a = new System.Collections.ArrayList();
            }

            /// <summary>
            /// Adds every day from sd to fd inclusive with the same count: 1 to 3 March gives three
            /// items, and sd after fd adds none.
            /// </summary>
            public void AddRange(DateTime sd, DateTime fd, int count)
            {
                for (DateTime d = sd; d.CompareTo(fd) <= 0; d = d.AddDays(1)) Add(d, count);
            }

            /// <summary>
            /// Inserts in date order and replaces the count when the date is already present. With
            /// 1 and 3 March stored, adding 2 March reaches the middle branch, the scan stops at
            /// index 1 (3 March), and the new item goes in at index 1. Comparison uses the full
            /// DateTime, time included.
            /// </summary>
            public void Add(DateTime dt, int count)
            {
                dateItem d = new dateItem();
                int j = 0;
                d.dt = dt;
                d.iVal = count;

                if (a.Count == 0)
                {
                    a.Add(d);
                    StartDate = dt;
                    FinishDate = dt;
                }
                else
                {
                    if (dt.CompareTo(((dateItem)a[0]).dt) < 0)
                    {
                        a.Insert(0, d);
                        StartDate = dt;
                    }
                    else if (dt.CompareTo(((dateItem)a[a.Count - 1]).dt) > 0)
                    {
                        a.Insert(a.Count, d);
                        FinishDate = dt;
                    }
                    else
                    {
                        // The scan ends inside the list because dt is known not to be after the
                        // last item.
                        for (j = 0; dt.CompareTo(((dateItem)a[j]).dt) > 0; j++) { }
                        if (dt.CompareTo(((dateItem)a[j]).dt) == 0)
                        {
                            ((dateItem)a[j]).dt = dt;
                            ((dateItem)a[j]).iVal = count;
                        }
                        else
                        {
                            a.Insert(j, d);
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the item with an equal date, or the first item when none matches; an empty
            /// collection throws.
            /// </summary>
            public dateItem Find(DateTime dt)
            {
                for (int i = 0; i < a.Count; i++)
                {
                    if (dt.CompareTo(((dateItem)a[i]).dt) == 0) return ((dateItem)a[i]);
                }
                return ((dateItem)a[0]);
            }

            public int Count()
            {
                return a.Count;
            }

            public dateItem Item(int i)
            {
                return (dateItem)a[i];
            }
            /// <summary>
            /// Throws on an empty collection.
            /// </summary>
            public dateItem Last()
            {
                return (dateItem)a[a.Count - 1];
            }
        }

        /// <summary>
        /// returntype 1 gives "yyyy-MM-dd HH:mm:ss", 2 gives only the date, and any other value
        /// only the time, all from the local clock.
        /// </summary>
        private static string getheader(int returntype)
        {
            DateTime dt = DateTime.Now;
            string sDate = dt.ToString("yyyy-MM-dd");
            string sTime = dt.ToString("HH:mm:ss");
            if (returntype == 1) return sDate + " " + sTime;
            else if (returntype == 2) return sDate; else return sTime;
        }

        /// <summary>
        /// Subtracts, character by character, the mask character at the same position, counting
        /// within the 94 characters from code 32 up and wrapping below 32. For example, 'C' (67)
        /// with mask 'A' (65) gives 35 - 33 = 2 and so Chr(34), a double quote, while 'A' with mask
        /// 'C' gives -2 + 94 = 92 and so Chr(124), '|'. Decoding stops at the first space in
        /// encode.
        /// </summary>
        private static void decodepassword(string decode, string encode)
        {
            string mask = "MASK_PLACEHOLDER_MASK_PLACEHOLDER_MASK_";
            int encodePos, maskOffset, decodeOffset, skipOffset;
            Char[] source = new Char[255];

            decode = "";
            encodePos = 0;
            Char s = System.Convert.ToChar(encode.Substring(encodePos, 1));
            Char m = System.Convert.ToChar(mask.Substring(encodePos, 1));
            Char target = s;
            while ((s != ' ') && (encodePos < encode.Length))
            {
                maskOffset = Asc(s) - 32;
                decodeOffset = Asc(m) - 32;
                skipOffset = maskOffset - decodeOffset;
                if (skipOffset < 0) skipOffset += 94;
                target = Chr(skipOffset + 32);
                decode += target;
                encodePos++;
                s = System.Convert.ToChar(encode.Substring(encodePos, 1));
                m = System.Convert.ToChar(mask.Substring(encodePos, 1));
            }
        }

        /// <summary>
        /// Maps a value from 0 to 255 to the character that code page 1252 gives for that byte;
        /// values outside the range throw.
        /// </summary>
        private static char Chr(int p_intByte)
        {
            if (p_intByte < 0 || p_intByte > 255)
            {
                throw new ArgumentOutOfRangeException("p_intByte", p_intByte, "Must be between 1 and 255.");
            }

            byte[] bytByte = new byte[] { System.Convert.ToByte(p_intByte) };

            return System.Convert.ToChar(System.Text.Encoding.GetEncoding(1252).GetString(bytByte));
        }

        /// <summary>
        /// Returns the UTF-16 code unit of the character, which is a byte value only for characters
        /// below 256.
        /// </summary>
        private static Int32 Asc(char p_Char)
        {
            return p_Char;
        }

    }

}
