/*
 * Fetches hotel reservations from a channel manager over HTTP, writes each one as a key=value
 * booking text file, and acknowledges it back to the service. A caller runs init (and new_init for
 * the ini sections) and sets Source. It then calls OTA_ReadRQ, which fills a per-source request
 * template, stores the credentials, URL and a prepared acknowledgement template in static fields,
 * and sends the request through request. The parsed reply goes to OTA_ResRetrieveRS, which checks
 * it for errors and writes one booking file per HotelReservation through outputReservation. When
 * replying, it also acknowledges each booking through OTA_NotifReportRQ, drops files whose MD5 is
 * already recorded and uploads the rest. All state lives in static fields shared by every call, so
 * these calls must run in this order.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Web;
using System.Text;
using System.Collections.Generic;
using System.Collections;


namespace webServices
{
    public class webService
    {


        /// <summary>
        /// Log file name under the log folder; init replaces this default and hands the resulting
        /// path to g.CleanLog.
        /// </summary>
        public static string logFileName = "common.txt";
        /// <summary>
        /// Output folder for booking files; init resets it to the output folder under g.filepath,
        /// and outputReservation and OTA_ResRetrieveRS build booking-&lt;n&gt;.txt paths from it.
        /// </summary>
        public static string folder = @"c:\satin\output";
        /// <summary>
        /// url, Username and Password are set by OTA_ReadRQ and reused by OTA_NotifReportRQ, so
        /// acknowledgements go to the same endpoint with the same credentials as the last read.
        /// </summary>
        public static string url      = "";
        public static string Username = "";
        public static string Password = "";
        public static bool initialised = false;
        public static string action = "unknown";

        /// <summary>
        /// Name appended to the path passed to new_init; new_init sets iniExists false when that
        /// combined path does not exist.
        /// </summary>
        public static string iniFile = "cm.ini";
        public static bool iniExists = true;

        /// <summary>
        /// Holds the last document built by Error; each call replaces it.
        /// </summary>
        private static XmlDocument xmlFail;
        /// <summary>
        /// Channel-manager name that selects templates, authentication and parsing branches.
        /// Comparisons are exact and case-sensitive; request uppercases it, but OTA_ReadRQ compares
        /// it before request runs, so it must already be upper case there. request throws if it is
        /// null.
        /// </summary>
        public static string Source;

        /// <summary>
        /// SOAP request for the reservations of one hotel, with a WS-Security UsernameToken that
        /// carries the password as plain text. OTA_ReadRQ replaces UUUU, PPPP and HHHH with the
        /// username, password and hotel code. The request asks for SelectionType Undelivered.
        /// </summary>
        internal static string SiteminderOTA_ReadRQ = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"> " +
"<soap:Header> " +
"<wsse:Security soap:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\"> " +
"<wsse:UsernameToken> " +
"<wsse:Username>UUUU</wsse:Username> " +
" <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">PPPP</wsse:Password> " +
"</wsse:UsernameToken> " +
"</wsse:Security> " +
"</soap:Header> " +
"<soap:Body> " +
"<OTA_ReadRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" Version=\"1.0\" EchoToken=\"echo\">     " +
" <POS> \n " +
"       <Source> \n " +
"         <RequestorID Type=\"22\" ID=\"SATIN\" > \n " +
"          </RequestorID> \n " +
"       </Source> \n " +
"     </POS> \n " +
"    <ReadRequests>" +
"         <HotelReadRequest HotelCode=\"HHHH\">" +
"             <SelectionCriteria SelectionType=\"Undelivered\"/>" +
"         </HotelReadRequest>" +
"      </ReadRequests> " +
"</OTA_ReadRQ>   " +
"</soap:Body> " +
"</soap:Envelope> ";
        /// <summary>
        /// Acknowledgement template for the current source. OTA_ReadRQ copies it from one of the
        /// NotifReport templates with the credentials already filled in, leaving IIII, XXXX and
        /// JJJJ for OTA_NotifReportRQ. It stays empty until OTA_ReadRQ has run with a known Source.
        /// </summary>
        private static string strOTA_NotifReportRQ = "";
        /// <summary>
        /// Status set by outputReservation for a Siteminder reservation (Cancel, Modify or Book).
        /// OTA_NotifReportRQ writes it into ResStatus, so it must be set before each
        /// acknowledgement. A Siteminder reservation without a ResStatus attribute leaves the
        /// previous value in place.
        /// </summary>
        private static string resStatus = "";

        /// <summary>
        /// Siteminder acknowledgement: IIII becomes the reservation's ID, XXXX the local booking
        /// number sent as HotelReservationID, and JJJJ the value of resStatus.
        /// </summary>
        private static string SiteminderOTA_NotifReportRQ = 
"<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"> " +
"<soap:Header> " +
"<wsse:Security soap:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\"> " +
"<wsse:UsernameToken> " +
"<wsse:Username>UUUU</wsse:Username> " +
" <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">PPPP</wsse:Password> " +
"</wsse:UsernameToken> " +
"</wsse:Security> " +
"</soap:Header> " +
"<soap:Body> " +
@"<OTA_NotifReportRQ xmlns=""http://www.opentravel.org/OTA/2003/05"" Version=""1.0"" EchoToken=""echo"">      " +
 " <POS> \n " +
"       <Source> \n " +
"         <RequestorID Type=\"22\" ID=\"SATIN\" > \n " +
"          </RequestorID> \n " +
"       </Source> \n " +
"     </POS> \n " +
"<Success/> " +
"<NotifDetails>" +
"    <HotelNotifReport>" +
"       <HotelReservations>" +
"         <HotelReservation CreateDateTime=\"2010-01-01T12:00:00\"  ResStatus=\"JJJJ\">" +
"           <UniqueID Type=\"14\" ID=\"IIII\"/>" +
"           <ResGlobalInfo>" +
"             <HotelReservationIDs>" +
"               <HotelReservationID ResID_Type=\"14\" ResID_Value=\"XXXX\"/>" +
"             </HotelReservationIDs>" +
"           </ResGlobalInfo>" +
"         </HotelReservation>" +
"       </HotelReservations>" +
"     </HotelNotifReport>" +
"   </NotifDetails> " +
"</OTA_NotifReportRQ> " +
"</soap:Body> " +
"</soap:Envelope> ";

        /// <summary>
        /// Unlike the Siteminder template, this one has no credential placeholders and only HHHH is
        /// replaced; request sends the credentials in a Basic Authorization header instead.
        /// </summary>
        private static string LevartOTA_ReadRQ = @"<OTA_ReadRQ xmlns=""http://www.opentravel.org/OTA/2003/05"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.opentravel.org/OTA/2003/05 OTA_ReadRQ.xsd"" EchoToken=""Echo"" TimeStamp=""2010-08-27T11:22:33"" Target=""Production"" Version=""1.001"">   <ReadRequests>       <HotelReadRequest HotelCode=""HHHH"" />   </ReadRequests></OTA_ReadRQ>";
        /// <summary>
        /// Set to "satin" followed by the booking file number for each reservation written; it is
        /// used in the booking file and in the missing-total log line.
        /// </summary>
        private static string pmsreference;

        /// <summary>
        /// Levart acknowledgement: IIII fills the CrsConfirmNumber UniqueID and XXXX the
        /// PmsConfirmNumber. There is no JJJJ, so resStatus has no effect for this source.
        /// </summary>
        private static string LevartOTA_NotifReportRQ = @"<OTA_NotifReportRQ xmlns=""http://www.opentravel.org/OTA/2003/05"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.opentravel.org/OTA/2003/05 OTA_NotifReportRQ.xsd"" Version=""3.000""> <Success/> <NotifDetails>    <HotelNotifReport>    <HotelReservations>        <HotelReservation>            <UniqueID Type=""14"" ID_Context=""CrsConfirmNumber"" ID=""IIII"" />            <UniqueID Type=""14"" ID_Context=""PmsConfirmNumber"" ID=""XXXX"" />        </HotelReservation>    </HotelReservations>    </HotelNotifReport> </NotifDetails> </OTA_NotifReportRQ>";

        
        /// <summary>
        /// Loads path+iniFile into g.cmIni as one dictionary per section, in file order, and
        /// returns whether the file exists. Section names are not kept: a line starting with '['
        /// only closes the previous dictionary and opens a new one. Every other line is trimmed
        /// whole and split at its first '=', so "a=b=c" gives key "a" and value "b=c", while "key =
        /// v" gives key "key " and value " v". Lines without '=' are skipped. A key repeated within
        /// one section makes Dictionary.Add throw.
        /// </summary>
        public static bool new_init(string path)
        {
            // Removes the previous run's log\<process>-last.txt, relative to the working
            // directory. A failed delete is ignored so start-up continues.
            if (File.Exists("log\\" + process + "-last.txt"))
            {
                try
                {
                    File.Delete("log\\" + process + "-last.txt");
                }
                catch { }
            }


            // Cleared first, so a missing file leaves g.cmIni null rather than holding the result
            // of an earlier call.
            g.cmIni = null;
            if (File.Exists(path +  iniFile))
            {
                g.cmIni = new List<Dictionary<string, string>>();
                // FileShare.ReadWrite lets this open succeed while another process has the file
                // open for writing.
                StreamReader textFile = new StreamReader(File.Open(path + iniFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                Dictionary<string, string> rec = null;
                while (!textFile.EndOfStream)
                {
                    string v = textFile.ReadLine();
                    if (v.Trim().StartsWith("[")) {
                        if (rec != null)
                            g.cmIni.Add(rec);
                        rec = new Dictionary<string, string>();
                    }
                    else
                    {
                        string[] a = v.Trim().Split(new char[] { '=' }, 2);
                        if (a.Length == 2)
                        {
                            rec.Add(a[0], a[1]);
                        }

                    }
                }

                textFile.Close();
                // The last section has no following '[' line to close it, so it is added after the
                // loop.
                g.cmIni.Add(rec);
            }
            else
            {
                iniExists = false;
                return false;
            }


            return true;
        }
        
        /// <summary>
        /// Records the version, log name and config file, and prepares the folder tree under
        /// g.filepath, which defaults to the executable's path. Each directory is created only when
        /// it is missing.
        /// </summary>
        public static void init(string LogFile, string mainversion, string configfile)
        {
            webServices.webService.mainVersion = mainversion;

            webServices.webService.logFileName = LogFile;

            if (g.filepath == null)
                g.filepath = g.getExecutablePath();

            // FileInfo.Exists is true only for a file, so this catches a plain file named output
            // and moves it to outputOld to make room for the directory. File.Move throws if
            // outputOld already exists.
            FileInfo outputFile = new FileInfo(g.filepath + @"\output");
            if (outputFile.Exists)
                if (outputFile.Attributes != FileAttributes.Directory)
                    File.Move(g.filepath + @"\output", g.filepath + @"\outputOld");


            DirectoryInfo directoryInfo = new DirectoryInfo(g.filepath + @"\output");
            if (!directoryInfo.Exists)
                Directory.CreateDirectory(g.filepath + @"\output");
            folder = g.filepath + @"\output";

            g.cm_config = configfile;

            directoryInfo = new DirectoryInfo(g.filepath + @"\output\archive");
            if (!directoryInfo.Exists)
                Directory.CreateDirectory(g.filepath + @"\output\archive");

            // tx, stash, interface, log and tmp are created under g.getExecutablePath(), while
            // request and OTA_ResRetrieveRS later write tx and interface files under g.filepath.
            // Both roots matter when a caller set g.filepath to something else before init.
            directoryInfo = new DirectoryInfo(g.getExecutablePath() + @"\tx");
            if (!directoryInfo.Exists)
                Directory.CreateDirectory(g.getExecutablePath() + @"\tx");

            directoryInfo = new DirectoryInfo(g.getExecutablePath() + @"\stash");
            if (!directoryInfo.Exists)
                Directory.CreateDirectory(g.getExecutablePath() + @"\stash");

            directoryInfo = new DirectoryInfo(g.getExecutablePath() + @"\interface");
            if (!directoryInfo.Exists)
                Directory.CreateDirectory(g.getExecutablePath() + @"\interface");

            directoryInfo = new DirectoryInfo(g.getExecutablePath() + @"\log");
            if (!directoryInfo.Exists)
                Directory.CreateDirectory(g.getExecutablePath() + @"\log");

            directoryInfo = new DirectoryInfo(g.getExecutablePath() + @"\tmp");
            if (!directoryInfo.Exists)
                Directory.CreateDirectory(g.getExecutablePath() + @"\tmp");

            // stash is created under both roots.
            directoryInfo = new DirectoryInfo(g.filepath + @"\stash");
            if (!directoryInfo.Exists)
                Directory.CreateDirectory(g.filepath + @"\stash");


            // Joined without a separator, like the tx, interface and hash-file paths elsewhere, so
            // these paths assume g.filepath ends with a backslash.
            g.CleanLog(g.filepath + "log\\" + logFileName);
        }

        /// <summary>
        /// Wraps a message in &lt;Errors&gt;&lt;Error ShortText="..."/&gt;&lt;/Errors&gt; with an
        /// XML declaration. CheckError and OTA_ResRetrieveRS look for this shape, so a failed
        /// request returned from request is reported there like an error sent by the service.
        /// ShortText is set through the DOM, so quotes or angle brackets in the message are escaped
        /// when the document is serialised.
        /// </summary>
        public static XmlDocument Error(string strMessage)
        {
            xmlFail = new XmlDocument();
            XmlNode xmlNode = xmlFail.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xmlFail.AppendChild(xmlNode);
            XmlElement xElement = xmlFail.CreateElement("", "Errors", "");
            XmlElement xEl = xmlFail.CreateElement("", "Error", "");
            XmlAttribute xAttr = xmlFail.CreateAttribute("", "ShortText", "");

            xAttr.Value = strMessage;
            xEl.Attributes.Append(xAttr);
            xElement.AppendChild(xEl);
            xmlFail.AppendChild(xElement);
            return xmlFail;
        }

        

        /// <summary>
        /// Must run before OTA_ResRetrieveRS with DoReply set. It stores the credentials, URL and
        /// acknowledgement template in static fields that OTA_NotifReportRQ reads later.
        /// </summary>
        public static XmlDocument OTA_ReadRQ(string HotelCode, string username, string password, string URL)
        {
            Username = username;
            Password = password;
            url = URL;

            // If Source is neither LEVART nor SITEMINDER, r stays empty and the acknowledgement
            // template keeps whatever it held before.
            string r = "";

            if (webServices.webService.Source == "LEVART")
            {
                r = LevartOTA_ReadRQ;
                strOTA_NotifReportRQ = LevartOTA_NotifReportRQ;
            }
            else if (webServices.webService.Source == "SITEMINDER")
            {
                r = SiteminderOTA_ReadRQ;
                strOTA_NotifReportRQ = SiteminderOTA_NotifReportRQ;
            }


            // Replace is literal over the whole text, so every occurrence of each placeholder is
            // filled.
            r = r.Replace("UUUU", username);
            r = r.Replace("PPPP", password);
            r = r.Replace("HHHH", HotelCode);

            // Only the credentials are filled now; IIII, XXXX and JJJJ vary per reservation and
            // are filled in OTA_NotifReportRQ.
            strOTA_NotifReportRQ = strOTA_NotifReportRQ.Replace("UUUU", username);
            strOTA_NotifReportRQ = strOTA_NotifReportRQ.Replace("PPPP", password);


            g.WriteLog("cm-get:sending request", 1, false);
            // A retry value of 0 lets request retry once after a WebException. "Get" becomes part
            // of the saved response file name.
            return request(r, username, password, URL, "Get",0);
        }

        /// <summary>
        /// Returns false and logs each message when the document holds any element named Error or
        /// SOAP-ENV:Fault, and true otherwise. GetElementsByTagName matches the qualified name, so
        /// it finds unprefixed Error elements, including those built by Error, and finds faults
        /// only under the literal SOAP-ENV prefix.
        /// </summary>
        public static bool CheckError(XmlDocument xmldoc)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
            nsmgr.AddNamespace("ota", @"http://www.opentravel.org/OTA/2003/05");
            nsmgr.AddNamespace("SOAP-ENV", @"http://schemas.xmlsoap.org/soap/envelope/");

            XmlNodeList n = xmldoc.GetElementsByTagName("Error");
            if (n.Count != 0)
            {
                for (int i = 0; i < n.Count; i++)
                    g.WriteLog(Source + "Error retrieving reservations: " + n[i].Attributes.GetNamedItem("ShortText").Value);
                return false;
            }
            else
            {
                n = xmldoc.GetElementsByTagName("SOAP-ENV:Fault");
                if (n.Count != 0)
                {
                    for (int i = 0; i < n.Count; i++)
                        g.WriteLog(Source + "Error retrieving reservations: " + n[i].SelectSingleNode("faultstring").InnerText);
                    return false;

                }
                else
                    return true;

            }
        }
        /// <summary>
        /// With DoReply false, booking files and the notice are still written, but nothing is
        /// acknowledged, de-duplicated or uploaded. Returns false when the response holds Error or
        /// SOAP-ENV:Fault elements.
        /// </summary>
        public static bool OTA_ResRetrieveRS(XmlDocument xmldoc, bool DoReply)
        {

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
            nsmgr.AddNamespace("ota", @"http://www.opentravel.org/OTA/2003/05");
            nsmgr.AddNamespace("SOAP-ENV", @"http://schemas.xmlsoap.org/soap/envelope/");

            // The same checks as CheckError, except that an Error without ShortText falls back to
            // its inner text.
            XmlNodeList n = xmldoc.GetElementsByTagName("Error");
            if (n.Count != 0)
            {
                for (int i = 0; i < n.Count; i++)
                    if (n[i].Attributes.GetNamedItem("ShortText") != null)
                        g.WriteLog(Source + "Error retrieving reservations: " + n[i].Attributes.GetNamedItem("ShortText").Value);
                    else if (n[i].InnerText != null)
                        g.WriteLog(Source + "Error retrieving reservations: " + n[i].InnerText);

                return false;
            }
            else
            {
                n = xmldoc.GetElementsByTagName("SOAP-ENV:Fault");
                if (n.Count != 0)
                {
                    for (int i = 0; i < n.Count; i++)
                        g.WriteLog(Source + "Error retrieving reservations: " + n[i].SelectSingleNode("faultstring").InnerText);
                    return false;

                }
                else
                {

                    // This value is overwritten for each reservation below, and with no
                    // reservations it is never used.
                    string filenumber = g.GetID(false);
                    // The booking files name the file of this response, not of the
                    // acknowledgements sent in between.
                    xmlMainFile = xmlFile;

                    // Finds every element named HotelReservation anywhere in the response,
                    // including inside a SOAP envelope.
                    XmlNodeList resl = xmldoc.GetElementsByTagName("HotelReservation");
                    for (int i = 0; i < resl.Count; i++)
                    {
                        string retID;
                        // Writes booking-<n>.txt and returns the reference. retID receives the ID
                        // to acknowledge, which for Siteminder is the Type 16 UniqueID when one is
                        // present.
                        string uniqueId = outputReservation(resl[i], nsmgr, out retID);
                        
                        filenumber = g.GetID(false);
                        if (DoReply)
                        {
                            // The acknowledgement goes out before the duplicate check and carries
                            // the booking file number as the PMS number. A booking dropped as a
                            // duplicate below has therefore already been acknowledged.
                            OTA_NotifReportRQ(retID, filenumber, true);
                            // The booking just written carries the number GetID returned above.
                            // Its MD5 is what gets compared and recorded.
                            FileInfo booking = new FileInfo(folder + "\\booking-" + filenumber + ".txt");
                            string filemd5 = g.checkMD5(booking.FullName);

                            List<string> strings = new List<string>();
                            // cm-get-hashes.dat holds one MD5 per line. A match with any line
                            // deletes the booking just written, and a match needs the whole file
                            // to be byte-for-byte equal to an earlier one.
                            if (File.Exists(g.filepath + "cm-get-hashes.dat"))
                            {
                                StreamReader sr = new StreamReader(g.filepath + "cm-get-hashes.dat");
                                while (!sr.EndOfStream)
                                {
                                    strings.Add(sr.ReadLine());
                                }
                                sr.Close();

                                for (int j = 0; j < strings.Count; j++)
                                {
                                    string h = strings[j];
                                    if (filemd5 == h)
                                    {
                                        booking.Delete();
                                        g.WriteLog("Duplicate record found");
                                    }
                                }
                                File.Delete(g.filepath + "cm-get-hashes.dat");
                            }

                            // Rewrites the list without any copy of the current hash and then
                            // appends it, so each hash appears once and the most recent comes
                            // last. Example: stored A, B, C with current hash B gives A, C, B.
                            StreamWriter sw = new StreamWriter(g.filepath + "cm-get-hashes.dat");
                            for (int j = 0; j < strings.Count; j++)
                            {
                                string h = strings[j];
                                if (!(h.Equals(filemd5)))
                                {
                                    sw.WriteLine(h);
                                }
                            } 
                            sw.WriteLine(filemd5);
                            sw.Close();



                            // Refreshes the FileInfo that the duplicate branch may have deleted,
                            // so Exists is current before uploading.
                            booking.Refresh();
                            if (booking.Exists)
                                g.UploadFile(booking.FullName);
                        }
                    }

                    // A notice is written only when the response held at least one reservation,
                    // and it is named after the last file number.
                    if (resl.Count != 0)
                    {
                        // Written under a tmp- name and renamed once complete, so anything
                        // watching for in-cm-get-* files only sees finished content.
                        TextWriter tx = new StreamWriter(g.filepath + "interface\\tmp-in-cm-get-" + filenumber + ".txt");
                        // The line holds the file number zero-padded to nine digits (42 gives
                        // 000000042), the date and time, the "cm-get    file rx" tag, then 250
                        // spaces. Convert.ToInt32 throws if the number is not numeric.
                        tx.Write(Convert.ToInt32(filenumber).ToString("000000000") + " " + DateTime.Now.ToString("dd/MM/yy  HH:mm:ss  ") + "cm-get    file rx   ");
                        for (int i = 0; i < 250; i++)
                            tx.Write(" ");
                        tx.WriteLine();
                        tx.Close();
                        // File.Move throws if an in-cm-get file with this number already exists.
                        File.Move(g.filepath + "interface\\tmp-in-cm-get-" + filenumber + ".txt", g.filepath + "interface\\in-cm-get-" + filenumber + ".txt");
                    }

                    return true;
                }
            }
        }
                    
        /// <summary>
        /// Fills the template prepared by OTA_ReadRQ with the reservation ID (IIII), the local
        /// booking number (XXXX) and resStatus (JJJJ), then posts it with action get_ack. Returns
        /// false when request returned null or the reply contains an ota:Error, logging only the
        /// first error's text.
        /// </summary>
        private static bool OTA_NotifReportRQ(string UniqueID, string PMSNumber, bool Success)
        {
            string strOut = strOTA_NotifReportRQ.Replace("IIII", UniqueID);
            strOut = strOut.Replace("XXXX",PMSNumber);
            strOut = strOut.Replace("JJJJ",resStatus);

            XmlDocument xmldoc = request(strOut, Username, Password, url, "get_ack",0);
            if (xmldoc != null)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
                nsmgr.AddNamespace("ota", @"http://www.opentravel.org/OTA/2003/05");
                nsmgr.AddNamespace("SOAP-ENV", @"http://schemas.xmlsoap.org/soap/envelope/");

                // Unlike CheckError, this query uses the namespace and matches Error elements in
                // the OTA namespace at any depth.
                XmlNodeList errors = xmldoc.SelectNodes(@"//ota:Error", nsmgr);

                if (errors.Count > 0)
                {
                    g.WriteLog("Error acknowledging tx: " + errors[0].InnerText, -10, false);
                    return false;
                }
            }
            else
                return false;
            return true;
        }


        /// <summary>
        /// Certificate callback registered by request: a server certificate is accepted only when
        /// the platform reported no SSL policy errors.
        /// </summary>
        private static bool ValidateRemoteCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Posts strXML to URL and returns the parsed reply. On failure it returns an Errors
        /// document built by Error, or null if the request object cannot be created. Every call
        /// logs the outgoing body under tx. Every parsed reply is posted through Library.satinPost
        /// and saved under tx, and xmlFile is set to its name. A retry value of 0 marks the first
        /// attempt; a WebException then calls this method once more with 1, which waits first and
        /// does not retry again.
        /// </summary>
        public static XmlDocument request(string strXML, string username, string password, string URL, string action, int retry=0)
        {
            // Each occurrence of the password is masked as **** in the logged copy. An empty
            // password skips masking because string.Replace rejects an empty search string. The
            // file name carries a timestamp down to five fractional digits of a second.
            File.WriteAllText(g.filepath + @"tx\tx" + System.DateTime.Now.ToString("yyMMdd-HHmmss-fffff") + "-send.xml", string.IsNullOrEmpty(password) ? strXML : strXML.Replace(password, "****"));
            Random rn = new Random();
            if (retry==1)
            {
                g.WriteLog("retrying after error");
                // The upper bound of Random.Next is exclusive, so the wait is a whole number of
                // seconds from 5 to 19.
                System.Threading.Thread.Sleep(rn.Next(5,20) * 1000);
            }
            // Uppercased here, so every source comparison below, and in later outputReservation
            // calls, sees upper case.
            Source = Source.ToUpper();
            HttpWebRequest req = null;
            try
            {
                req = (HttpWebRequest)WebRequest.Create(URL);
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1.Message + " " + url);
                return null;
            }

            // When the system proxy applies to this URL, it is replaced with an explicit WebProxy
            // for the same address that carries the logged-on user's default credentials.
            IWebProxy proxyvalue = req.Proxy;
            if (proxyvalue != null && !proxyvalue.IsBypassed(req.RequestUri))
            {
                string proxyUrl = proxyvalue.GetProxy(req.RequestUri).ToString();
                req.UseDefaultCredentials = true;
                try
                {
                    req.Proxy = new WebProxy(proxyUrl, false);
                    req.Proxy.Credentials = CredentialCache.DefaultCredentials;
                    g.WriteLog("proxy used " + proxyUrl);
                }
                catch
                {
                    // On failure a fresh request is created, which drops the UseDefaultCredentials
                    // change made above.
                    req = (HttpWebRequest)WebRequest.Create(URL);
                }
            }
            req.Method = "POST";
            req.ContentType = "text/xml";
            // KeepAlive false closes the connection after each request.
            req.KeepAlive = false;

            // RESONLINE needs a SOAPAction header. It is chosen by the first operation name found
            // in the body, checked in this order, and no header is added when none matches.
            if (Source == "RESONLINE")
            {
                if (strXML.Contains("GetBookings"))
                    req.Headers.Add("SOAPAction", "http://cm.schema.com/direct/2.0/InventoryService/GetBookings");
                else if (strXML.Contains("GetRatePackages"))
                    req.Headers.Add("SOAPAction", "http://cm.schema.com/direct/2.0/InventoryService/GetRatePackages");
                else if (strXML.Contains("UpdateRatePackages"))
                    req.Headers.Add("SOAPAction", "http://cm.schema.com/direct/2.0/InventoryService/UpdateRatePackages");
                else if (strXML.Contains("GetHotelRooms"))
                    req.Headers.Add("SOAPAction", "http://cm.schema.com/direct/2.0/ContentService/GetHotelRooms");
                else if (strXML.Contains("GetStaticData"))
                    req.Headers.Add("SOAPAction", "http://cm.schema.com/direct/2.0/ContentService/GetStaticData");
               
            }
            

            // Registers ValidateRemoteCertificate on the process-wide ServicePointManager, so it
            // applies to every HTTPS request in the process.
            System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ValidateRemoteCertificate);

            // These sources use HTTP Basic authentication. The header is added directly as well as
            // through Credentials, so it goes out on the first request. Example: user u with
            // password p encodes "u:p" as dTpw.
            if (Source == "LEVART" || Source == "SITEMINDER" || Source == "USEROSS" || Source == "RATE MANAGER")
            {
                req.Credentials = new NetworkCredential(username, password);

                req.PreAuthenticate = true;
                byte[] credentialBuffer = new UTF8Encoding().GetBytes(username + ":" + password);
                req.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(credentialBuffer));
            }
            
            // The timeout is in milliseconds: 1,200,000 ms is 20 minutes.
            req.Timeout = 1200000;

            Stream reqFile;
            try
            {
                reqFile = req.GetRequestStream();
            }
            catch (Exception e1)
            {
                // A failure to open the request stream is returned as an Errors document and is
                // not retried.
                return Error(e1.Message);
            }

            // The body is sent as UTF-8 bytes; ContentType carries no charset.
            byte[] buf = Encoding.UTF8.GetBytes(strXML);
            reqFile.Write(buf, 0, buf.Length);
            reqFile.Close();

            HttpWebResponse myResp = null;
            try
            {
                myResp = (HttpWebResponse)req.GetResponse();
            }
            catch (WebException we)
            {
                // After the first WebException the error is logged and the request is tried once
                // more. On the retry, an HTTP error reply whose body the exception carries is read
                // like a normal response; otherwise the message becomes an Errors document.
                if (retry == 0)
                {
                    g.WriteLog("First try error " + we.Message);
                    return request(strXML,username,password,URL,action,1);
                }
                myResp = (HttpWebResponse)we.Response;
                if (myResp == null)
                    return Error(we.Message);
            }
            catch (Exception e1)
            {
                return Error(e1.Message);
            }
            Stream ResponseStream = myResp.GetResponseStream();
            g.WriteLog("getting response",1,false);
            StreamReader myStreamReader = new StreamReader(ResponseStream, Encoding.GetEncoding("utf-8"));
            // XML predefines only five named entities, so these HTML ones would make LoadXml fail.
            // They are rewritten as numeric references, for example Caf&eacute; becomes Caf&#233;.
            // No other HTML entity is rewritten.
            string responseString = myStreamReader.ReadToEnd().Replace("&acirc;", "&#226;").Replace("&eacute;", "&#233;").Replace("&atilde;", "&#227;").Replace("&ordm;", "&#186;");
            XmlDocument mydoc = new XmlDocument();
            try
            {
                mydoc.LoadXml(responseString);
            }
            catch (Exception e1)
            {
                g.WriteLog("Error parsing web response " + e1.Message, -10, false);
                // The raw response text becomes the ShortText, so the caller logs what the server
                // actually sent.
                return Error(responseString);
            }

            if (!Directory.Exists(g.filepath + @"tx"))
                Directory.CreateDirectory(g.filepath + @"tx");

            // Set only after a successful parse. OTA_ResRetrieveRS copies it into xmlMainFile
            // because the acknowledgement calls that follow overwrite it.
            xmlFile = @"tx\tx" + DateTime.Now.ToString("yyMMdd-HHmmss-fffff") + "-" + action + ".xml";

            try
            {
                Hashtable site = new Hashtable();
                // g.getSiteData fills the table; when it returns false, the site name is sent as
                // "unknown".
                if (!g.getSiteData(site))
                {
                    site.Add("site name", "unknown");
                }
                Library.satinPost s = new Library.satinPost();
                s.add("action", "xml");
                s.add("sitename", (string)site["site name"]);
                s.add("xml", mydoc.OuterXml);

                // The post and the save share one try, so if posting throws, the document is still
                // saved under a name ending in _1.xml.
                s.post(new Library.satinPost.WriteLogDelegate(g.WriteLog));
                mydoc.Save(g.filepath + xmlFile);
            }
            catch
            {
                mydoc.Save(g.filepath + @"tx\tx" + DateTime.Now.ToString("yyMMdd-HHmmss-fffff") + "-" + action + "_1.xml");
            }


            return mydoc;
        }
        /// <summary>
        /// Version text written into every booking file as "cm-get version".
        /// </summary>
        public static string mainVersion;
        /// <summary>
        /// tx-relative name of the last response saved by request.
        /// </summary>
        public static string xmlFile;
        /// <summary>
        /// Name of the response that held the reservations, written into booking files as "tx file
        /// name".
        /// </summary>
        public static string xmlMainFile;
        public static string availabilityfile;
        /// <summary>
        /// Name used for the log\&lt;process&gt;-last.txt file that new_init removes.
        /// </summary>
        public static string process;

        /// <summary>
        /// Writes one reservation as booking-&lt;n&gt;.txt in folder, using a new number from
        /// g.GetNextID, and returns its reference. The first line gives the action: cancel, modify
        /// or new. A cancellation writes a short file and returns early. Other reservations get
        /// guest, payment, total, room and rate sections, an [end] marker and the raw reservation
        /// XML. retID receives the ID to acknowledge. A missing UniqueID (outside Siteminder),
        /// CreateDateTime or TimeSpan throws.
        /// </summary>
        static string outputReservation(XmlNode x, XmlNamespaceManager nsmgr, out string retID)
        {
            XmlNode n;

            string filenumber = g.GetNextID();

            TextWriter o = null;
            string uniqueID = "";
            retID = "";

            // Scales Siteminder totals and per-night amounts; no shown path sets it to anything
            // but 1.
            double multiplier = 1;

            

            if (x.Attributes["ResStatus"] != null)
            { 
                if (x.Attributes["ResStatus"].Value == "Cancel")
                {
                    
                    if (webServices.webService.Source == "SITEMINDER")
                    {
                        // Siteminder sends several UniqueIDs: Type 14 fills uniqueID and Type 16
                        // fills retID. The else binds to the inner if, so a UniqueID without a
                        // Type attribute is skipped.
                        XmlNodeList UId = x.SelectNodes(@"ota:UniqueID", nsmgr);
                        foreach (XmlNode m in UId)
                        {
                            if (m.Attributes["Type"] != null)
                                if (m.Attributes["Type"].Value == "14")
                                    uniqueID = m.Attributes["ID"].Value;
                                else if (m.Attributes["Type"].Value == "16")
                                    retID = m.Attributes["ID"].Value;
                        }
                        // Read by OTA_NotifReportRQ, which OTA_ResRetrieveRS calls right after
                        // this method returns.
                        webServices.webService.resStatus = "Cancel";
                    }
                    else
                    {
                        // For other sources, the first UniqueID's ID serves as both the reference
                        // and the acknowledgement ID.
                        uniqueID = x.SelectSingleNode(@"ota:UniqueID", nsmgr).Attributes["ID"].Value;
                        retID = uniqueID;
                    }

                    o = new StreamWriter(webServices.webService.folder + "\\booking-" + filenumber + ".txt");
                    o.WriteLine("action=cancel");

                    g.WriteLog("Cancelled booking " + filenumber + " ID = " + uniqueID);
                    o.WriteLine("cm-get version=" + webServices.webService.mainVersion);
                    o.WriteLine("tx file name=" + xmlMainFile);
                    o.WriteLine("reference=" + uniqueID);

                    // The PMS reference is "satin" plus the file number; file 42 gives satin42.
                    webServices.webService.pmsreference = "satin" + filenumber;
                    o.WriteLine("pms reference=" + webServices.webService.pmsreference);
                    string s = webServices.webService.Source;
                    if (webServices.webService.Source == "SITEMINDER")
                    {
                        // For Siteminder the booking source is the channel Code from POS. LEVART
                        // writes no source line for cancellations.
                        n = x.SelectSingleNode(@"ota:POS/ota:Source/ota:BookingChannel/ota:CompanyName", nsmgr);
                        s = n.Attributes["Code"].Value;
                        o.WriteLine("booking source=" + s);
                    }
                    else if (webServices.webService.Source == "LEVART")
                    {
                    }
                    else
                    {
                        o.WriteLine("booking source=" + webServices.webService.Source);
                    }

                   
                    o.Close();
                    g.WriteLog("reservation " + uniqueID + " cancelled", 0, false);
                    // Returns before the common lines below, so a cancellation file has no channel
                    // manager, dates, guest or room data, and retID keeps whatever the branch
                    // above set.
                    return uniqueID;

                }
                else if (x.Attributes["ResStatus"].Value == "Modify")
                {
                    if (webServices.webService.Source == "SITEMINDER")
                    {
                        XmlNodeList UId = x.SelectNodes(@"ota:UniqueID", nsmgr);
                        foreach (XmlNode m in UId)
                        {
                            if (m.Attributes["Type"] != null)
                                if (m.Attributes["Type"].Value == "14")
                                    uniqueID = m.Attributes["ID"].Value;
                                else if (m.Attributes["Type"].Value == "16")
                                    retID = m.Attributes["ID"].Value;
                        }

                        webServices.webService.resStatus = "Modify";


                    }
                    else
                    {
                        uniqueID = x.SelectSingleNode(@"ota:UniqueID", nsmgr).Attributes["ID"].Value;
                        retID = uniqueID;
                    }
                    o = new StreamWriter(webServices.webService.folder + "\\booking-" + filenumber + ".txt");
                    o.WriteLine("action=modify");
                    g.WriteLog("Modified booking " + filenumber + " ID = " + uniqueID);
                }
                else
                {
                    if (webServices.webService.Source == "SITEMINDER")
                    {
                        XmlNodeList UId = x.SelectNodes(@"ota:UniqueID", nsmgr);
                        foreach (XmlNode m in UId)
                        {
                            if (m.Attributes["Type"] != null)
                                if (m.Attributes["Type"].Value == "14")
                                    uniqueID = m.Attributes["ID"].Value;
                                else if (m.Attributes["Type"].Value == "16")
                                    retID = m.Attributes["ID"].Value;
                        }
                        // Any ResStatus other than Cancel or Modify is written as a new booking
                        // and acknowledged with Book.
                        webServices.webService.resStatus = "Book";


                    }
                    else
                    {
                        uniqueID = x.SelectSingleNode("ota:UniqueID", nsmgr).Attributes["ID"].Value;
                        retID = uniqueID;
                    }
                    o = new StreamWriter(webServices.webService.folder + "\\booking-" + filenumber + ".txt");
                    o.WriteLine("action=new");
                    g.WriteLog("New booking " + filenumber + " ID = " + uniqueID);
                }
            }
            else
            {
                // Without a ResStatus attribute the booking is always treated as new, and
                // resStatus is left unchanged.
                if (Source == "SITEMINDER")
                {
                    XmlNodeList UId = x.SelectNodes(@"ota:UniqueID", nsmgr);
                    foreach (XmlNode m in UId)
                    {
                        if (m.Attributes["Type"] != null)
                            if (m.Attributes["Type"].Value == "14")
                                uniqueID = m.Attributes["ID"].Value;
                            else if (m.Attributes["Type"].Value == "16")
                                retID = m.Attributes["ID"].Value;
                    }
                }
                else
                    uniqueID = x.SelectSingleNode(@"ota:UniqueID", nsmgr).Attributes["ID"].Value;

                o = new StreamWriter(webServices.webService.folder + "\\booking-" + filenumber + ".txt");
                o.WriteLine("action=new");
                g.WriteLog("New booking " + filenumber + " ID = " + uniqueID);
            }

            // When no Type 16 UniqueID was found, the reference itself is acknowledged.
            if (retID == "")
                retID = uniqueID;

            o.WriteLine("channel manager=" + Source);

            o.WriteLine("file create date=" + DateTime.Now.ToString("yyyy-MM-dd"));
            o.WriteLine("file create time=" + DateTime.Now.ToString("HH:mm:ss"));

            o.WriteLine("cm-get version=" + mainVersion);
            o.WriteLine("tx file name=" + webServices.webService.xmlMainFile);

            XmlNode n0 = null;
            string bookingSource = webServices.webService.Source;
            // "booking source" and "channel code" always get the same value: the CompanyName Code
            // for SITEMINDER and LEVART, and the Source name otherwise.
            if (webServices.webService.Source == "SITEMINDER")
            {
                n0 = x.SelectSingleNode(@"ota:POS/ota:Source/ota:BookingChannel/ota:CompanyName", nsmgr);
                bookingSource = n0.Attributes["Code"].Value;
                o.WriteLine("booking source=" + bookingSource);
                o.WriteLine("channel code=" + bookingSource);
            }
            else if (webServices.webService.Source == "LEVART")
            {
                bookingSource = x.SelectSingleNode(@"ota:POS/ota:Source/ota:BookingChannel/ota:CompanyName", nsmgr).Attributes["Code"].Value;
                o.WriteLine("booking source=" + bookingSource);
                o.WriteLine("channel code=" + bookingSource);
            }
            else
            {
                o.WriteLine("booking source=" + webServices.webService.Source);
                o.WriteLine("channel code=" + webServices.webService.Source);
            }

            // Set when Siteminder's after-tax total is less than 1% above its before-tax total; it
            // then stops the 1.1 markup on per-night before-tax amounts.
            bool DoubleTax = false;

                    o.WriteLine("reference=" + uniqueID);

                    webServices.webService.pmsreference = "satin" + filenumber;
                    o.WriteLine("pms reference=" + pmsreference);

                    if (webServices.webService.Source == "SITEMINDER")
                    {
                        // For channel code WTF with a fee Amount, the fee is written as commission
                        // with two decimals, so 12.5 gives 12.50.
                        if (bookingSource == "WTF")
                            if (x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Fees/ota:Fee", nsmgr).Attributes["Amount"] != null)
                            {
                                double commission = double.Parse(x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Fees/ota:Fee", nsmgr).Attributes["Amount"].Value);
                                double totalAfterTax = 0;
                                o.WriteLine("commission=" + commission.ToString("0.00"));
                                if (x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Total", nsmgr).Attributes["AmountAfterTax"] != null)
                                {
                                    totalAfterTax = double.Parse(x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Total", nsmgr).Attributes["AmountAfterTax"].Value);
                                    multiplier = 1.0;
                                }
                            }
                        // Siteminder reservation total: the after-tax amount when given; otherwise
                        // the before-tax amount times 1.1 (200 gives 220.00); otherwise 0 with a
                        // logged error.
                        if (x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Total", nsmgr) != null)
                            if (x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Total", nsmgr).Attributes["AmountAfterTax"] != null)
                            {
                                o.WriteLine("total=" + (multiplier * double.Parse(x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Total", nsmgr).Attributes["AmountAfterTax"].Value)).ToString("0.00"));
                                double afterTax = double.Parse(x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Total", nsmgr).Attributes["AmountAfterTax"].Value);
                                if (x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Total", nsmgr).Attributes["AmountBeforeTax"] != null)
                                {
                                    double beforeTax = double.Parse(x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Total", nsmgr).Attributes["AmountBeforeTax"].Value);
                                    // Example: 110 after tax over 100 before gives 1.10, so there
                                    // is no flag; 100 over 100 gives 1.00, so DoubleTax is set. A
                                    // zero before-tax amount gives infinity or NaN, neither of
                                    // which is below 1.01.
                                    if ((afterTax / beforeTax) < 1.01)
                                        DoubleTax = true;
                                }
                            }
                            else if (x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Total", nsmgr).Attributes["AmountBeforeTax"] != null)
                            {            
                                float total = float.Parse(x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Total", nsmgr).Attributes["AmountBeforeTax"].Value);
                                total *= 1.1F;
                                
                                o.WriteLine("total=" + (multiplier * total).ToString("0.00"));
                            }
                            else
                            {
                                g.WriteLog("cm-get siteminder error no total value (pmsreference=" + pmsreference + ")",-10,false);
                                o.WriteLine("total=0");
                            }
                        
                    }

                    // Guest details come from the ResGuest marked PrimaryIndicator='true'. If that
                    // guest has no GivenName, the first ResGuest is used instead, and the same
                    // choice applies to the surname, address, phone and email below.
                    string primIndicator = "[@PrimaryIndicator='true']";

                    n0 = x.SelectSingleNode(@"ota:ResGuests/ota:ResGuest" + primIndicator + "/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:PersonName/ota:GivenName", nsmgr);
                    if (n0 == null)
                        primIndicator = "[1]";

                    n0 = x.SelectSingleNode(@"ota:ResGuests/ota:ResGuest" + primIndicator + "/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:PersonName/ota:GivenName", nsmgr);
                    if (n0 != null)
                        o.WriteLine("first name=" + n0.InnerText);


                    n0 = x.SelectSingleNode(@"ota:ResGuests/ota:ResGuest" + primIndicator + "/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:PersonName/ota:Surname", nsmgr);
                    // When no surname exists, the booking source is written in its place.
                    if (n0 != null)
                        o.WriteLine("surname=" + n0.InnerText);
                    else
                        o.WriteLine("surname=" + bookingSource);

                    // Only the first Address is used, and only if it has child nodes. Country
                    // defaults to Australia, and at most two AddressLine elements are written.
                    XmlNodeList p = x.SelectNodes(@"ota:ResGuests/ota:ResGuest" + primIndicator + "/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:Address", nsmgr);
                    if (p.Count > 0)
                        if (p[0].ChildNodes.Count != 0)
                        {

                            XmlNode c = p[0].SelectSingleNode(@"ota:CountryName", nsmgr);
                            string country = "Australia";

                            if (c != null)
                                country = c.InnerText;

                            XmlNodeList lines = p[0].SelectNodes(@"ota:AddressLine", nsmgr);
                            if (lines.Count > 0)
                                o.WriteLine("address 1=" + lines[0].InnerText);

                            if (lines.Count > 1)
                                o.WriteLine("address 2=" + lines[1].InnerText);

                            n0 = p[0].SelectSingleNode(@"ota:CityName", nsmgr);
                            if (n0 != null)
                                o.WriteLine("suburb=" + n0.InnerText);

                            n0 = p[0].SelectSingleNode(@"ota:StateProv", nsmgr);
                            if (n0 != null)
                                o.WriteLine("state=" + n0.InnerText);

                            n0 = p[0].SelectSingleNode(@"ota:PostalCode", nsmgr);
                            if (n0 != null)
                                o.WriteLine("postcode=" + n0.InnerText);

                            o.WriteLine("country=" + country);
                        }

                    // Siteminder's arrival time comes from the first ResGuest, whatever its
                    // PrimaryIndicator. An ETA in the comments below can add a second arrival time
                    // line.
                    if (Source == "SITEMINDER")
                    {
                        n0 = x.SelectSingleNode(@"ota:ResGuests/ota:ResGuest[1]", nsmgr);
                        if (n0 != null)
                            if (n0.Attributes["ArrivalTime"] != null)
                                o.WriteLine("arrival time=" + n0.Attributes["ArrivalTime"].Value);
                    }

                    XmlNodeList v = null;
                    
                    // For Siteminder, phones come from the reservation-level profile first, then
                    // from the chosen guest; other sources use the first guest only.
                    if (Source == "SITEMINDER")
                    {
                        if (x.SelectNodes(@"ota:ResGlobalInfo/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:Telephone", nsmgr).Count != 0)
                            v = x.SelectNodes(@"ota:ResGlobalInfo/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:Telephone", nsmgr);
                        else if (x.SelectNodes(@"ota:ResGuests/ota:ResGuest" + primIndicator + "/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:Telephone", nsmgr).Count != 0)
                            v = x.SelectNodes(@"ota:ResGuests/ota:ResGuest" + primIndicator + "/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:Telephone", nsmgr);
                    }
                    else
                        v = x.SelectNodes(@"ota:ResGuests/ota:ResGuest[1]/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:Telephone", nsmgr);
                    if (v != null)
                    {
                        // A PhoneTechType that is absent or 1 gives a home phone, 3 gives fax and
                        // 5 gives mobile; other types are skipped. Each written phone needs a
                        // PhoneNumber attribute.
                        foreach (XmlNode z in v)
                            if (z.Attributes["PhoneTechType"] == null)
                                o.WriteLine("home phone #=" + z.Attributes["PhoneNumber"].Value);
                            else if (z.Attributes["PhoneTechType"].Value == "1")
                                o.WriteLine("home phone #=" + z.Attributes["PhoneNumber"].Value);
                            else if (z.Attributes["PhoneTechType"].Value == "3")
                                o.WriteLine("fax #=" + z.Attributes["PhoneNumber"].Value);
                            else if (z.Attributes["PhoneTechType"].Value == "5")
                                o.WriteLine("mobile phone #=" + z.Attributes["PhoneNumber"].Value);
                    }



                    n0 = null;
                    

                    // Email follows the same lookup order as phones. Both branches write the key
                    // as "email " with a space before the equals sign.
                    if (Source == "SITEMINDER")
                    {
                        if (x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:Email", nsmgr) != null)
                            n0 = x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:Email", nsmgr);
                        else if (x.SelectSingleNode(@"ota:ResGuests/ota:ResGuest" + primIndicator + "/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:Email", nsmgr) != null)
                            n0 = x.SelectSingleNode(@"ota:ResGuests/ota:ResGuest" + primIndicator + "/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:Email", nsmgr);
                    }
                    else
                        n0 = x.SelectSingleNode(@"ota:ResGuests/ota:ResGuest[1]/ota:Profiles/ota:ProfileInfo/ota:Profile/ota:Customer/ota:Email", nsmgr);

                    if (n0 != null)
                            if (Source == "SITEMINDER")
                                o.WriteLine("email =" + n0.InnerText);
                            else
                                o.WriteLine("email =" + n0.InnerText);
                  

                    // CreateDateTime is required; DateTime.Parse throws if it is missing or
                    // unreadable.
                    string d = x.Attributes["CreateDateTime"].Value;
                    DateTime dt = DateTime.Parse(d);

                    o.WriteLine("date booked=" + dt.ToString("yyyy-MM-dd"));
                    o.WriteLine("time booked=" + dt.ToString("HH:mm:ss"));


                    // Uses the first PaymentCard found anywhere under ResGlobalInfo.
                    n0 = x.SelectSingleNode(@"ota:ResGlobalInfo//ota:PaymentCard", nsmgr);
                    if (n0 != null)
                    {
                        if (n0.Attributes["CardCode"] != null)
                            o.WriteLine("payment method=" + n0.Attributes["CardCode"].Value);
                        if (n0.Attributes["CardNumber"] != null)
                            o.WriteLine("card #=" + n0.Attributes["CardNumber"].Value);
                        if (n0.Attributes["ExpireDate"] != null)
                        {
                            string cardExpire = n0.Attributes["ExpireDate"].Value;
                            // An ExpireDate of MMYY or MMYYYY becomes YYYY/MM/01, so 0526 and
                            // 052026 both give 2026/05/01. Other lengths write nothing.
                            if (cardExpire.Length == 4)
                                o.WriteLine("card expiry date=20" + cardExpire.Substring(2, 2) + "/" + cardExpire.Substring(0, 2) + "/01");
                            else if (cardExpire.Length == 6)
                                o.WriteLine("card expiry date=" + cardExpire.Substring(2, 4) + "/" + cardExpire.Substring(0, 2) + "/01");

                        }
                        
                        if (n0.SelectSingleNode(@"ota:CardHolderName", nsmgr) != null)
                            o.WriteLine("cardholder name="+n0.SelectSingleNode(@"ota:CardHolderName", nsmgr).InnerText);
                    }

                    // Runs for every source and searches descendants, so a Siteminder booking can
                    // get a second total line here. The before-tax path multiplies by 1.1 without
                    // applying multiplier.
                    n0 = x.SelectSingleNode(@"ota:ResGlobalInfo//ota:Total", nsmgr);
                    if (n0 != null)
                    {
                        if (n0.Attributes["AmountAfterTax"] != null)
                            o.WriteLine("total=" + (multiplier * double.Parse(n0.Attributes["AmountAfterTax"].Value)).ToString("0.00"));
                        else
                            if (n0.Attributes["AmountBeforeTax"] != null)
                            {
                                float total = 1.1F * float.Parse(n0.Attributes["AmountBeforeTax"].Value);
                                o.WriteLine("total=" + total.ToString("0.00"));
                            }
                    }

                    // Each RoomStay opens a [room type] section that holds its dates, room, rates
                    // and guest counts.
                    XmlNodeList roomStays = x.SelectNodes(@"ota:RoomStays/ota:RoomStay", nsmgr);

                    
                    foreach (XmlNode roomStay in roomStays)
                    {
                        o.WriteLine("[room type]");
                        n0 = roomStay.SelectSingleNode(@"ota:TimeSpan", nsmgr);

                        // A TimeSpan with Start and End attributes is required for each stay.
                        dt = DateTime.Parse(n0.Attributes["Start"].Value);
                        o.WriteLine("arrive=" + dt.ToString("yyyy-MM-dd"));

                        dt = DateTime.Parse(n0.Attributes["End"].Value);
                        o.WriteLine("depart=" + dt.ToString("yyyy-MM-dd"));

                        // LEVART writes a per-stay total from the stay's after-tax amount.
                        if (Source == "LEVART")
                        {
                            o.WriteLine("total=" + roomStay.SelectSingleNode(@"ota:Total", nsmgr).Attributes["AmountAfterTax"].Value);
                        }

                        XmlNodeList roomRates;
                        if (Source == "SITEMINDER")
                        {
                            // Siteminder takes the room type and room count once per stay, from
                            // the first RoomType and the first RoomRate. It writes one rate code
                            // line per RatePlan, keyed by the plan's effective date.
                            o.WriteLine("room type=" + roomStay.SelectSingleNode(@"ota:RoomTypes/ota:RoomType", nsmgr).Attributes["RoomTypeCode"].Value);
                            o.WriteLine("room count=" + roomStay.SelectSingleNode(@"ota:RoomRates/ota:RoomRate[1]", nsmgr).Attributes["NumberOfUnits"].Value);

                            XmlNodeList ratePlans = roomStay.SelectNodes(@"ota:RatePlans/ota:RatePlan", nsmgr);
                            foreach (XmlNode ratePlan in ratePlans)
                            {

                                DateTime effectiveDate = DateTime.Parse(ratePlan.Attributes["EffectiveDate"].Value);
                                if (ratePlan.Attributes["RatePlanCode"] != null)
                                    o.WriteLine("rate code " + effectiveDate.ToString("yyyy-MM-dd") + "=" + ratePlan.Attributes["RatePlanCode"].Value);

                            }
                        }
                        
                        roomRates = roomStay.SelectNodes(@"ota:RoomRates/ota:RoomRate", nsmgr);

                        foreach (XmlNode roomRate in roomRates)
                        {
                            // Other sources write the room type, rate code and room count per
                            // RoomRate. A missing RatePlanCode throws, and the catch skips only
                            // that line.
                            if (Source != "SITEMINDER")
                            {
                                if (roomRate.Attributes["RoomTypeCode"] != null)
                                {
                                    o.WriteLine("room type=" + roomRate.Attributes["RoomTypeCode"].Value);
                                    try
                                    {                                        
                                        o.WriteLine("rate code=" + roomRate.Attributes["RatePlanCode"].Value);
                                    }
                                    catch { }
                                    o.WriteLine("room count=" + roomRate.Attributes["NumberOfUnits"].Value);
                                }
                            }
                            // Each Rate with an EffectiveDate yields one "rate amount" line per
                            // night in its range, all with the same amount.
                            v = roomRate.SelectNodes(@"ota:Rates/ota:Rate", nsmgr);
                            foreach (XmlNode vv in v)
                            {
                                if (vv.Attributes["EffectiveDate"] != null)
                                {
                                    dt = DateTime.Parse(vv.Attributes["EffectiveDate"].Value);
                                    DateTime dte = dt;
                                    // LEVART and SITEMINDER read ExpireDate as the end of the
                                    // range; other sources use the effective date for both ends.
                                    if (Source == "LEVART" || Source == "SITEMINDER")
                                    {
                                        dte = DateTime.Parse(vv.Attributes["ExpireDate"].Value);
                                    }
                                    string totalAmount = "";
                                    try
                                    {
                                        // Siteminder reads Rate/Total and other sources read
                                        // Rate/Base. The after-tax amount is used as given;
                                        // otherwise the before-tax amount is multiplied by 1.1
                                        // unless DoubleTax is set (100 gives 110.00). Only the
                                        // Siteminder path applies multiplier.
                                        if (Source == "SITEMINDER")
                                        {
                                            if (vv.SelectSingleNode(@"ota:Total", nsmgr).Attributes["AmountAfterTax"] != null)
                                                totalAmount = (multiplier * double.Parse(vv.SelectSingleNode(@"ota:Total", nsmgr).Attributes["AmountAfterTax"].Value)).ToString("0.00");
                                            else
                                            if (vv.SelectSingleNode(@"ota:Total", nsmgr).Attributes["AmountBeforeTax"] != null)
                                            {
                                                float t = float.Parse(vv.SelectSingleNode(@"ota:Total", nsmgr).Attributes["AmountBeforeTax"].Value);
                                                if (!DoubleTax)
                                                    t *= 1.1F;
                                                totalAmount = (multiplier * t).ToString("0.00");
                                            }
                                        }
                                        else
                                        {
                                            if (vv.SelectSingleNode(@"ota:Base", nsmgr).Attributes["AmountAfterTax"] != null)
                                                totalAmount = vv.SelectSingleNode(@"ota:Base", nsmgr).Attributes["AmountAfterTax"].Value;
                                            else
                                            if (vv.SelectSingleNode(@"ota:Base", nsmgr).Attributes["AmountBeforeTax"] != null)
                                            {
                                                float t = float.Parse(vv.SelectSingleNode(@"ota:Base", nsmgr).Attributes["AmountBeforeTax"].Value);
                                                if (!DoubleTax)
                                                    t *= 1.1F;
                                                totalAmount = t.ToString("0.00");
                                            }
                                        }

                                    }
                                    catch
                                    {
                                        // If the first lookup throws, for example because Base is
                                        // missing, Rate/Total is tried instead; if that also
                                        // fails, the amount is 0.0.
                                        try
                                        {
                                            if (vv.SelectSingleNode(@"ota:Total", nsmgr).Attributes["AmountAfterTax"] != null)
                                                totalAmount = vv.SelectSingleNode(@"ota:Total", nsmgr).Attributes["AmountAfterTax"].Value;
                                            else
                                                if (vv.SelectSingleNode(@"ota:Total", nsmgr).Attributes["AmountBeforeTax"] != null)
                                                {
                                                    double t = double.Parse(vv.SelectSingleNode(@"ota:Total", nsmgr).Attributes["AmountBeforeTax"].Value);
                                                    if (!DoubleTax)
                                                        t *= 1.1;
                                                    totalAmount = (multiplier * t).ToString("0.00");
                                                }
                                        }
                                        catch
                                        {
                                            totalAmount = "0.0";
                                        }
                                    }

                                    // LEVART includes the expire date and other sources stop
                                    // before it. Effective on the 1st with expiry on the 3rd
                                    // writes the 1st, 2nd and 3rd for LEVART, but only the 1st and
                                    // 2nd for SITEMINDER.
                                    if (Source == "LEVART")
                                    {
                                        while (dt <= dte)
                                        {
                                            o.WriteLine("rate amount " + dt.ToString("yyyy-MM-dd") + "=" + totalAmount);
                                            dt = dt.AddDays(1);
                                        }
                                    }
                                    else
                                        while (dt < dte)
                                        {
                                            o.WriteLine("rate amount " + dt.ToString("yyyy-MM-dd") + "=" + totalAmount);
                                            dt = dt.AddDays(1);
                                        }
                                }
                            }
                        }


                        // Guest counts per stay by AgeQualifyingCode: 1 and 10 are adults, 2 is
                        // seniors, 11 is "senior", 3 and 7 are infants, 4 and 8 are children, and
                        // 5, 6 and 9 are teenagers. Other codes are skipped, and a GuestCount
                        // without the attribute throws.
                        v = roomStay.SelectNodes(@"ota:GuestCounts/ota:GuestCount", nsmgr);
                        foreach (XmlNode vv in v)
                            if (vv.Attributes["AgeQualifyingCode"].Value == "1")
                                o.WriteLine("adults=" + vv.Attributes["Count"].Value);
                            else if (vv.Attributes["AgeQualifyingCode"].Value == "2")
                                o.WriteLine("seniors=" + vv.Attributes["Count"].Value);
                            else if (vv.Attributes["AgeQualifyingCode"].Value == "3")
                                o.WriteLine("infants=" + vv.Attributes["Count"].Value);
                            else if (vv.Attributes["AgeQualifyingCode"].Value == "4")
                                o.WriteLine("children=" + vv.Attributes["Count"].Value);
                            else if (vv.Attributes["AgeQualifyingCode"].Value == "5")
                                o.WriteLine("teenagers=" + vv.Attributes["Count"].Value);
                            else if (vv.Attributes["AgeQualifyingCode"].Value == "6")
                                o.WriteLine("teenagers=" + vv.Attributes["Count"].Value);
                            else if (vv.Attributes["AgeQualifyingCode"].Value == "7")
                                o.WriteLine("infants=" + vv.Attributes["Count"].Value);
                            else if (vv.Attributes["AgeQualifyingCode"].Value == "8")
                                o.WriteLine("children=" + vv.Attributes["Count"].Value);
                            else if (vv.Attributes["AgeQualifyingCode"].Value == "9")
                                o.WriteLine("teenagers=" + vv.Attributes["Count"].Value);
                            else if (vv.Attributes["AgeQualifyingCode"].Value == "10")
                                o.WriteLine("adults=" + vv.Attributes["Count"].Value);
                            else if (vv.Attributes["AgeQualifyingCode"].Value == "11")
                                o.WriteLine("senior=" + vv.Attributes["Count"].Value);
                    }
                    
                    
                    // The four characters after the last "ETA:" in the first comment become an
                    // arrival time, so "ETA:1430" gives 1430. With fewer than four characters
                    // left, Substring throws and the catch drops the line.
                    n0 = x.SelectSingleNode(@"ota:ResGlobalInfo/ota:Comments/ota:Comment/ota:Text", nsmgr);
                    if (n0 != null)
                    {
                        string comments = n0.InnerText;
                        int pos = comments.LastIndexOf("ETA:");
                        if (pos >= 0)
                        {
                            pos += 4;
                            try
                            {
                                string eta = comments.Substring(pos, 4);
                                o.WriteLine("arrival time=" + eta);
                            }
                            catch (Exception)
                            {
                            }
                        }     
                    }

                    // Every Text element under the room stays, then under ResGlobalInfo, is
                    // written as notes, so the comment read above also appears as notes.
                    v = x.SelectNodes(@"ota:RoomStays//ota:Text", nsmgr);
                    foreach (XmlNode vv in v)
                        writeNotes(o, vv.InnerText);

                    v = x.SelectNodes(@"ota:ResGlobalInfo//ota:Text", nsmgr);
                    foreach (XmlNode vv in v)
                        writeNotes(o, vv.InnerText);

                    // After [end] and three blank lines, the reservation's inner XML is appended
                    // unchanged; this content is part of the MD5 used for duplicate detection.
                    o.WriteLine("[end]");
                    o.WriteLine();
                    o.WriteLine();
                    o.WriteLine();
                    o.WriteLine(x.InnerXml);
                    o.Close();
                    return uniqueID;
                    
        }

        /// <summary>
        /// Writes each non-empty line of innerText as note=&lt;line&gt;. Splitting on CR and LF
        /// separately turns "a\r\nb" into a, an empty piece and b, and the empty piece is skipped.
        /// Any exception, such as one from a null innerText, is swallowed here.
        /// </summary>
        public static void writeNotes(TextWriter stream, string innerText)
        {
            try
            {
                char[] delim = { '\r', '\n' };

                string[] lines = innerText.Split(delim);
                foreach (string line in lines)
                {
                    if (line.Length != 0)
                        stream.WriteLine("note=" + line); 

                }
            }
            catch { }
        }
    }
}
