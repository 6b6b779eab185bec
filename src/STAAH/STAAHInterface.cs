/*
 * Exchanges hotel data with the STAAH service over XML and HTTP, using credentials, config values,
 * logging and the static request helper from webServices. getStatic sends a fetch request built
 * from a template and writes each returned room type and rate plan pair as a CSV line. send reads
 * an availability file of key=value pairs into a private request object, posts its XML to the
 * configured put endpoint, saves the parsed reply under a timestamped name and logs the outcome.
 * Before serializing, the request merges neighbouring periods that have equal counts.
 * dateCollection and dateItem keep per-day integer values sorted by date.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace STAAH
{
    public class STAAHInterface
    {
        /// <summary>
        /// Request template with three placeholders, UUUUUU for the username, PPPPPP for the
        /// password and HHHHHH for the hotel code, which getStatic replaces.
        /// </summary>
        string getstatic = @"<?xml version=""1.0"" encoding=""UTF-8""?> 
<THS_FetchRoomTypeRQ> 
  <Authentication> 
      <Username>UUUUUU</Username> 
      <Password>PPPPPP</Password> 
      <HotelCode>HHHHHH</HotelCode> 
  </Authentication> 
</THS_FetchRoomTypeRQ>";
        public STAAHInterface()
        {
        }

        /// <summary>
        /// Overwrites output because of FileMode.Create. Each Room becomes one line,
        /// rt,"rtname",rp,"rpname". For example, RoomType Id 12 Name Deluxe with RatePlan Id 3 Name
        /// BAR gives 12,"Deluxe",3,"BAR".
        /// </summary>
        public void getStatic(string output)
        {
            // Source is a static member of webService, so the value set here is shared with
            // anything else reading it, and it is in place before the request call below.
            webServices.webService.Source = "STAAH";
            // Index 0 is used as the username and index 1 as the password, both in the
            // placeholders and in the request call.
            string[] credentials = webServices.g.getCredentials();
            // Only the first three of the seven slots are filled.
            string[] parameters = new string[7];

            parameters[0] = webServices.g.getConfigValue("hotel");
            parameters[1] = credentials[0];
            parameters[2] = credentials[1];

            // Fills the placeholders in a copy of the template field, so the field keeps them for
            // the next call.
            string fetch = getstatic.Replace("HHHHHH", parameters[0]);
            fetch = fetch.Replace("UUUUUU", parameters[1]);
            fetch = fetch.Replace("PPPPPP", parameters[2]);

            // Sends the filled XML to the endpoint from the getep config value with the action
            // name fetchroomtype. A null result is the only failure case checked here.
            System.Xml.XmlDocument xmlResponse = webServices.webService.request(fetch, credentials[0], credentials[1], webServices.g.getConfigValue("getep"), "fetchroomtype");
            if (xmlResponse == null)
            {
                // No output file is opened on this path, so an existing file at output is left as
                // it was.
                webServices.g.WriteLog("STAAH Error retrieving channels", -17);
            }
            else
            {
                // The // axis finds Room elements at any depth of the response.
                System.Xml.XmlNodeList rooms = xmlResponse.SelectNodes("//Room");
                StreamWriter sw = new StreamWriter(File.Open(output, FileMode.Create));
                for (int i = 0; i < rooms.Count; i++)
                {
                    // Every Room needs RoomType and RatePlan children carrying Id and Name
                    // attributes. If one is missing, a NullReferenceException leaves getStatic.
                    string rt = rooms[i].SelectSingleNode("RoomType").Attributes["Id"].Value;
                    string rtname = rooms[i].SelectSingleNode("RoomType").Attributes["Name"].Value;
                    string rp = rooms[i].SelectSingleNode("RatePlan").Attributes["Id"].Value;
                    string rpname = rooms[i].SelectSingleNode("RatePlan").Attributes["Name"].Value;
                    sw.WriteLine(rt + ",\"" + rtname + "\"," + rp + ",\"" + rpname + "\"");
                }
                sw.Close();
            }

        }

        /// <summary>
        /// Builds a document of the form declaration, then Errors, holding one Error whose
        /// ShortText attribute is strMessage. The declaration is appended first so it comes before
        /// the root element.
        /// </summary>
        public XmlDocument Error(string strMessage)
        {
            // return error response here

            XmlDocument doc = new XmlDocument();

            System.Xml.XmlNode docNode = doc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            doc.AppendChild(docNode);

            XmlElement a = doc.CreateElement("", "Errors", "");
            XmlElement e = doc.CreateElement("", "Error", "");
            XmlAttribute s = doc.CreateAttribute("", "ShortText", "");
            s.Value = strMessage;
            e.Attributes.Append(s);

            a.AppendChild(e);
            doc.AppendChild(a);

            return doc;
        }//Error()

        /// <summary>
        /// Each file line holds comma-separated key=value pairs, read in order. A RoomTypeID must
        /// come before that room's FromDate or Date entries, and a FromDate must come before its
        /// ToDate and Count.
        /// </summary>
        public int send(string availabilityfile)
        {
            StreamReader file;
            try
            {
                //open the file...
                file = new StreamReader(availabilityfile);
            }
            catch
            {
                //file could not be opened...
                webServices.g.WriteLog("Error opening file " + availabilityfile);
                webServices.g.writeInfile("error", "Error opening file " + availabilityfile);
                return 1;
            }
            // Credentials and hotel code go into the XML body through toXML rather than into HTTP
            // authentication.
            string[] cred = webServices.g.getCredentials();
            request req = new request();
            req.username = cred[0];
            req.password = cred[1];
            req.HotelCode = webServices.g.getConfigValue("hotel");

            // These indexes persist across pairs and lines, so ToDate and Count always apply to
            // the most recently added room and period.
            int roomCounter = 0;
            int availCounter = 0;
            string line; string[] parts;
            string[] keyval;
            while (!file.EndOfStream)
            {
                // for each row
                line = file.ReadLine();
                parts = line.Split(',');
                for (int i = 0; i <= parts.GetUpperBound(0); i++)
                {
                    //for each keyval pair
                    keyval = parts[i].Split('=');
                    // Only the value is stripped of quotes and spaces. The key is not trimmed, so
                    // a key with a leading space matches no case and is ignored.
                    if (keyval.GetUpperBound(0) > 0) keyval[1] = keyval[1].Trim(new char[] { '\"', ' ' });
                    switch (keyval[0])
                    {
                        case "RoomTypeCount":
                            //we can ignore this as it is just a count of room types
                            break;
                        case "RoomTypeID":
                            // Reads roomCount before roomadd increments it, so roomCounter becomes
                            // the index of the room being added. With two rooms already present it
                            // is 2.
                            roomCounter = req.roomCount;
                            req.roomadd(keyval[1]);
                            break;
                        case "AvailabilityCount":
                            //we can ignore this as it is just a count of availability entries
                            break;
                        case "RateCount":
                            break;
                        case "MinStayCount":
                            break;
                        case "FromDate":
                            // FromDate opens a new period for the current room, and a later ToDate
                            // sets that same period's end.
                            availCounter = req.rooms[roomCounter].add();
                            req.rooms[roomCounter].avail[availCounter].StartDate = Convert.ToDateTime(keyval[1]);
                            break;
                        case "ToDate":
                            req.rooms[roomCounter].avail[availCounter].FinishDate = Convert.ToDateTime(keyval[1]);
                            break;
                        // Date makes a one-day period whose start and finish are equal.
                        // Convert.ToDateTime parses with the current culture, and text that does
                        // not parse throws out of send.
                        case "Date":
                            availCounter = req.rooms[roomCounter].add();
                            req.rooms[roomCounter].avail[availCounter].StartDate = Convert.ToDateTime(keyval[1]);
                            req.rooms[roomCounter].avail[availCounter].FinishDate = Convert.ToDateTime(keyval[1]);
                            break;
                        case "Count":
                            // A non-numeric Count throws FormatException, which is not caught
                            // inside send.
                            req.rooms[roomCounter].avail[availCounter].Count = Convert.ToInt32(keyval[1]);
                            break;
                    }
                }//for each keyval pair
            }//EOF
            // The whole file is read and closed before any network traffic starts.
            file.Close();

            // The availability request is posted to the URL in the putep config value.
            HttpWebRequest http = (HttpWebRequest)HttpWebRequest.Create(webServices.g.getConfigValue("putep"));

            http.Method = "POST";
            http.ContentType = "text/xml";
            // Timeout is in milliseconds, so 1200000 allows 20 minutes for the response.
            http.Timeout = 1200000;
            // write request
            Stream str = http.GetRequestStream();
            // toXML merges periods in place before it serializes, so req holds merged data after
            // this call.
            byte[] b = Encoding.UTF8.GetBytes(req.toXML());
            str.Write(b, 0, b.Length);
            str.Close();

            // get response
            HttpWebResponse webResponse = null;
            // Marks an HTTP error status that still came with a response body, so the body is
            // logged below instead of being parsed.
            bool error = false;
            try
            {
                webResponse = (HttpWebResponse)http.GetResponse();

            }
            catch (System.Net.WebException e)
            {
                error = true;
                // WebException.Response carries the server's reply for protocol errors and is null
                // when no reply arrived, for example on a connection failure.
                webResponse = (HttpWebResponse)e.Response;
                if (webResponse == null)
                {
                    webServices.g.WriteLog("STAAH put error: " + e.Message, -18);
                    return 1;
                }
            }
            catch (System.Exception e)
            {
                webServices.g.WriteLog("STAAH put error: " + e.Message, -18);
                return 1;
            }
            Stream responseStream = webResponse.GetResponseStream();
            XmlDocument doc = new XmlDocument();
            StreamReader reader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string r = reader.ReadToEnd();
            // On an error status the raw body text is logged and nothing is saved.
            if (error)
            {
                webServices.g.WriteLog("STAAH Server error:" + r, -18);
                responseStream.Close();
                return 1;
            }
            try
            {
                doc.LoadXml(r);
            }
            catch (Exception e)
            {
                webServices.g.WriteLog("Error parsing web response " + e.Message, -18);
                responseStream.Close();
                return 1;
            }
            // The path is relative to g.filepath. The name holds the date, time and five
            // fractional-second digits, followed by -put.xml.
            string filename = "tx\\tx" + DateTime.Now.ToString("yyMMdd-HHmmss-fffff") + "-put.xml";
            try
            {
                doc.Save(webServices.g.filepath + filename);
            }
            catch
            {
                // Retries once with a _1 suffix and a fresh timestamp. If this second save fails,
                // the exception leaves send.
                doc.Save(webServices.g.filepath + "tx\\tx" + DateTime.Now.ToString("yyMMdd-HHmmss-fffff") + "-put_1.xml");
            }
            // some checks
            // Assumes the response begins with an XML declaration, so index 1 is the root element.
            // Its first child is either OTA_ErrorRS or the node whose first child is checked for
            // Success.
            System.Xml.XmlNode node = doc.ChildNodes[1];
            node = node.ChildNodes[0];
            if (node.Name == "OTA_ErrorRS")
            {
                // OTA_ErrorRS must carry TimeStamp, ErrorCode and ErrorMessage attributes, or
                // reading them throws.
                string timeStamp = node.Attributes["TimeStamp"].Value;
                string errorCode = node.Attributes["ErrorCode"].Value;
                string errorMessage = node.Attributes["ErrorMessage"].Value;
                webServices.g.WriteLog("Error sending availability", -18);
                webServices.g.WriteLog("Error (" + errorCode + ") " + errorMessage);
                webServices.g.writeInfile("error", "error sending " + errorMessage);

            }
            else if (node.FirstChild.Name == "Success")
            {
                // When the node is neither OTA_ErrorRS nor one whose first child is Success,
                // nothing is logged.
                webServices.g.WriteLog("Availability successfully updated");
            }
            responseStream.Close();
            // Returns 0 whenever a parsable response came back, even if it was OTA_ErrorRS, which
            // is logged as an error so the file stays queued. A return of 1 means the file, the
            // connection or the response parsing failed.
            return 0;
        }

        //private class definition for the availability request
        private class request
        {
            //defines the request
            public string username;
            public string password;
            public string HotelCode;
            /// <summary>
            /// Fixed capacity of 50 room types. roomCount is the number of slots in use, and a 51st
            /// roomadd throws IndexOutOfRangeException.
            /// </summary>
            public roomTypes[] rooms;
            public int roomCount;

            public request()
            {
                rooms = new roomTypes[50];
                roomCount = 0;
            }//request

            /// <summary>
            /// Fills the next free slot and returns it. send ignores the returned object and
            /// reaches the room through roomCounter instead.
            /// </summary>
            public roomTypes roomadd(string invcode)
            {
                rooms[roomCount] = new roomTypes();
                rooms[roomCount].InvCode = invcode;
                roomCount++;
                return rooms[roomCount - 1];
            }

            /// <summary>
            /// Works in two phases: first it merges each room's periods in place, then it builds
            /// the XML string from the result.
            /// </summary>
            public string toXML()
            {
                string retXML;
                for (int r = 0; r < roomCount; r++)
                {
                    int a = 0;
                    // Merging runs only for rooms with more than five periods. Rooms with five or
                    // fewer are sent exactly as read.
                    if (rooms[r].Count > 5)
                    { // great for limiting traffic to STAAH
                        do //test all available dates
                        {
                            // Merges two neighbours when the counts match and the next period
                            // starts the day after the current one ends. Periods 1–1 count 3 and
                            // 2–2 count 3 become 1–2 count 3. Only neighbours in file order are
                            // compared, so the input must be in date order for runs to join.
                            if (rooms[r].avail[a].Count == rooms[r].avail[a + 1].Count &&
                                rooms[r].avail[a].FinishDate.AddDays(1) == rooms[r].avail[a + 1].StartDate)
                            {
                                // a is not advanced after a merge, so the widened period is tested
                                // against its new neighbour and whole runs collapse into one.
                                rooms[r].avail[a].FinishDate = rooms[r].avail[a + 1].FinishDate;
                                //next test daterange  
                                for (int na = a + 1; na < rooms[r].Count - 1; na++)
                                {
                                    // Shifts every later period down one slot over the absorbed
                                    // one. The last slot keeps its old copy, but it lies beyond
                                    // the reduced Count and is never read.
                                    rooms[r].avail[na].Count = rooms[r].avail[na + 1].Count;
                                    rooms[r].avail[na].StartDate = rooms[r].avail[na + 1].StartDate;
                                    rooms[r].avail[na].FinishDate = rooms[r].avail[na + 1].FinishDate;
                                }
                                rooms[r].Count--;
                            }
                            else
                            {
                                a++;
                            }
                        } while (a < rooms[r].Count - 1); //test all available dates
                    }
                }


                // above chunk combines availability ahead of sending results
                retXML = @"<?xml version=""1.0"" encoding=""UTF-8""?><THS_InvCountNotifRQ> ";
                retXML = retXML + @"<Authentication> <Username>" + username + "</Username> <Password>" + password + "</Password> </Authentication> ";
                // The OTA namespace declared here applies to this element and all its children,
                // such as Inventories and Inventory.
                retXML = retXML + @"<OTA_HotelInvCountNotifRQ xmlns=""http://www.opentravel.org/OTA/2003/05"" xmlns:xsi=""http://www.w3.org/2001/XMLSchemainstance"" xsi:schemaLocation=""http://www.opentravel.org/OTA/2003/05/OTA_HotelInvCountNotifRQ.xsd"" Version=""1.000"" Target=""Production""> ";
                retXML = retXML + @"<Inventories HotelCode=""" + HotelCode + @"""> ";
                for (int r = 0; r < roomCount; r++)
                {

                    for (int t = 0; t < rooms[r].Count; t++)
                    {
                        // Writes one Inventory per stored period. Start and End come from
                        // StartDate and FinishDate formatted as yyyy-MM-dd, so a one-day period
                        // has equal Start and End.
                        retXML = retXML + @"<Inventory><StatusApplicationControl InvCodeApplication=""InvCode"" InvCode=""" + rooms[r].InvCode +
                            @""" Start=""" + rooms[r].avail[t].StartDate.ToString("yyyy-MM-dd") + @""" End=""" + rooms[r].avail[t].FinishDate.ToString("yyyy-MM-dd") + @""">  ";
                        retXML = retXML + @"</StatusApplicationControl>  <InvCounts> ";
                        // Each period's Count is sent with ActionType Allocation.
                        retXML = retXML + @"<InvCount Count=""" + rooms[r].avail[t].Count.ToString() + @""" ActionType=""Allocation"" />  ";
                        retXML = retXML + @"</InvCounts>  </Inventory> ";
                    }
                }
                retXML = retXML + @"</Inventories></OTA_HotelInvCountNotifRQ></THS_InvCountNotifRQ>";
                return retXML;
            }
        }

        /// <summary>
        /// A room's periods: avail has space for 720, and Count is how many are filled.
        /// </summary>
        public class roomTypes
        {
            public availability[] avail;
            //defines the room info
            public int Count;
            public string InvCode;
            public roomTypes()
            {
                avail = new availability[720];
                Count = 0;
            }
            /// <summary>
            /// Returns the index of the new period, which send keeps in availCounter.
            /// </summary>
            public int add()
            {
                avail[Count] = new availability();
                Count++;
                return Count - 1;
            }
        }

        /// <summary>
        /// One period with inclusive start and finish days. Count starts at 0 unless a Count key
        /// sets it.
        /// </summary>
        public class availability
        {
            public System.DateTime StartDate;
            public System.DateTime FinishDate;
            public int Count;
            public availability()
            {
                Count = 0;
            }
        }

        /// <summary>
        /// Pairs one day with one integer value inside dateCollection.
        /// </summary>
        public class dateItem { 
            public System.DateTime dt;
            public int iVal;
            public dateItem()
            {
                dt = new DateTime();
                iVal = 0;
            }
        }
        /// <summary>
        /// Keeps dateItems sorted by ascending date. StartDate and FinishDate follow the first and
        /// last items as entries are added.
        /// </summary>
        public class dateCollection { 
            public System.DateTime StartDate;
            public System.DateTime FinishDate;
            private System.Collections.ArrayList a;
            
            public dateCollection()
            {
                a = new System.Collections.ArrayList();
            }

            /// <summary>
            /// Both ends are inclusive, so sd equal to fd adds one item and sd after fd adds none.
            /// With fd two days after sd, three items are added with the same count.
            /// </summary>
            public void AddRange(System.DateTime sd, System.DateTime fd, int count) {
                for (System.DateTime d = sd; d.CompareTo(fd) <= 0; d = d.AddDays(1))
                    this.Add(d, count);
            }

            public void Add(System.DateTime dt, int count) {
                dateItem d = new dateItem();
                d.dt = dt;
                d.iVal = count;
                //add in order
                if (a.Count == 0) { 
                //if this is the first one then ignore this bit
                a.Add(d);
                this.StartDate = dt;
                this.FinishDate = dt;
                }
                else if (dt.CompareTo(((dateItem)a[0]).dt) < 0)
                {
                        a.Insert(0, d);
                        this.StartDate = dt;
                        //add at beginning - less than first item in the list
                }
                else if (dt.CompareTo(((dateItem)a[a.Count - 1]).dt) > 0)
                {
                        a.Insert(a.Count, d);
                        this.FinishDate = dt;
                    //add at end of list
                }
                else { //add in the right position
                    // A date equal to the first or last item passes neither earlier test and lands
                    // here. A matching date overwrites that item's value, so the list never holds
                    // duplicate dates. Otherwise the new item is inserted before the first later
                    // date.
                    for (int i = 0; i < a.Count; i++) {
                        if (dt.CompareTo(((dateItem)a[i]).dt) == 0) {
                            ((dateItem)a[i]).dt = dt;
                            ((dateItem)a[i]).iVal = count;
                            break;
                        }
                        else if (dt.CompareTo(((dateItem)a[i]).dt) < 0) {
                            a.Insert(i, d);
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Linear search for an exact date match. When nothing matches it returns the first
            /// item, and on an empty list the index throws ArgumentOutOfRangeException.
            /// </summary>
            public dateItem Find(System.DateTime dt)
            {
                for (int i = 0; i < a.Count; i++)
                {
                    if (dt.CompareTo(((dateItem)a[i]).dt) == 0)
                        return (dateItem)a[i];
                }
                return (dateItem)a[0];
            }

            public int Count() {
                return a.Count;
            }
            public dateItem Item(int i )
            {
                return (dateItem)a[i];
            }
            public dateItem Last()
            {
                // Because the list is sorted, this is the item with the latest date. An empty list
                // throws.
                return (dateItem)a[a.Count-1];
            }
        }

    }
}
