/*
 * Downloads channels, room types, bookings and cancellations from a SOAP web service into local
 * files, and pushes room availability back to it. Every call goes through sendROSSMessage, which
 * wraps a body template in a SOAP envelope, fills placeholder tokens from a parameters array
 * (index 1 login, 2 password, 3 booking id, 4 the RRRRRR token) and returns the inner result as a
 * new XmlDocument, or null when the service reports an error. downloadBookings fills the room map
 * d and the reservation list resv, then passes each new booking's and each unseen cancellation's
 * detail to outputReservation. That method writes a key=value booking file and uploads it, and
 * reads d for base room types, so d must be loaded first. send parses an availability file into
 * request, roomTypes and availability objects, and request.toXML posts them in runs of consecutive
 * dates.
 */
using BTR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using webServices;
using System.Reflection;
using System.Web;

namespace UseROSS
{
    public class UseROSS
    {
        /// <summary>
        /// Relative path under g.filepath of the most recently saved booking detail document;
        /// downloadBookings sets it before each outputReservation call.
        /// </summary>
        public string xmlFile;
        /// <summary>
        /// Room id to roomDescription map, loaded by downloadBookings through getRoomDetails;
        /// outputReservation looks up base room types here, and an id missing from it is caught and
        /// logged there.
        /// </summary>
        private Dictionary<int, roomDescription> d;
        /// <summary>
        /// Set true only when the first record of the reservation file was read; while true,
        /// outputReservation returns "FUDGE" for any booking whose id is in resv. The cancellation
        /// loop sets it back to false.
        /// </summary>
        private bool useReservationList = false;
        /// <summary>
        /// Reservation numbers read from the record file, used only as keys (the value is always
        /// "x"); a duplicate key throws inside a swallowed catch, so each number is held once.
        /// </summary>
        private Dictionary<string, string> resv = new Dictionary<string, string>();

        public UseROSS()
        {
        }

        /// <summary>
        /// Body template for the motel id request; sendROSSMessage replaces UUUUUU with the login
        /// and PPPPPP with the password, and the vendor_id text stays literal.
        /// </summary>
        string getmotelid = "<SOAP-ENV:getMotelId> \n" +
              "    <vendor_id xsi:type=\"xsd:string\">VENDOR_ID</vendor_id> \n" +
              "    <login xsi:type=\"xsd:string\">UUUUUU</login> \n" +
              "    <password xsi:type=\"xsd:string\">PPPPPP</password> \n" +
              " </SOAP-ENV:getMotelId> ";

        private string getrooms = "<SOAP-ENV:getRooms> \n" +
                "    <vendor_id xsi:type=\"xsd:string\">VENDOR_ID</vendor_id> \n" +
                "    <login xsi:type=\"xsd:string\">UUUUUU</login> \n" +
                "    <password xsi:type=\"xsd:string\">PPPPPP</password> \n" +
              "</SOAP-ENV:getRooms> ";
        private string getcancellations = "<SOAP-ENV:getCancellations> " +
            "<vendor_id xsi:type=\"xsd:string\">VENDOR_ID</vendor_id>" +
            "<login xsi:type=\"xsd:string\">UUUUUU</login>" +
            "<password xsi:type=\"xsd:string\">PPPPPP</password>" +
            "</SOAP-ENV:getCancellations> ";
        private string getbookings = "<SOAP-ENV:getBookings> " +
            "<vendor_id xsi:type=\"xsd:string\">VENDOR_ID</vendor_id>" +
            "<login xsi:type=\"xsd:string\">UUUUUU</login>" +
            "<password xsi:type=\"xsd:string\">PPPPPP</password>" +
            "</SOAP-ENV:getBookings> ";
        /// <summary>
        /// BBBBBB is replaced with parameters[3], which the download loops set to the booking id
        /// being fetched.
        /// </summary>
        private string getbookingdetails = "<SOAP-ENV:getBookingDetails> " +
            "<vendor_id xsi:type=\"xsd:string\">VENDOR_ID</vendor_id> " +
            "<login xsi:type=\"xsd:string\">UUUUUU</login> " +
            "<password xsi:type=\"xsd:string\">PPPPPP</password> " +
            "<booking_id xsi:type=\"xsd:int\">BBBBBB</booking_id> " +
            "</SOAP-ENV:getBookingDetails> ";
        /// <summary>
        /// The template carries no password token, so only the login is filled in.
        /// </summary>
        private string getChannels = " <SOAP-ENV:getChannels> " +
            " <vendor_id xsi:type=\"xsd:string\">VENDOR_ID</vendor_id>  " +
            "<login xsi:type=\"xsd:string\">UUUUUU</login>  " +
            "</SOAP-ENV:getChannels> ";


        /// <summary>
        /// Writes channels.csv under g.filepath, one line per returned item as id, quoted name,
        /// quoted long name, where the long name repeats the name; for example channel_id 5 named
        /// Direct gives 5,"Direct","Direct". FileMode.Create truncates any existing file, and a
        /// failed request leaves the old file untouched.
        /// </summary>
        public void getStatic()
        {
            webService.Source = "USEROSS";
            // Seven slots are allocated because sendROSSMessage reads indexes 1 to 4; unset slots
            // stay null, and String.Replace with a null replacement removes the token.
            string[] parameters = new string[7];
            string[] creds = g.getCredentials();
            parameters[0] = g.getConfigValue("hotel");
            parameters[1] = creds[0];
            parameters[2] = creds[1];

            XmlDocument doc = sendROSSMessage(getChannels, parameters, "getChannelsReturn");
            if (doc == null)
            {
                g.WriteLog("USEROSS Error retrieving channels", -17, false);
            }
            else
            {
                // "//item" matches item elements at any depth of the returned document.
                XmlNodeList channels = doc.SelectNodes("//item");
                StreamWriter strFile = new StreamWriter(File.Open(g.filepath + "channels.csv", FileMode.Create));

                for (int i = 0; i < channels.Count; i++)
                {
                    string id = channels[i].SelectSingleNode("channel_id").InnerText;
                    string name = channels[i].SelectSingleNode("name").InnerText;
                    string longName = name;

                    strFile.WriteLine(id + ",\"" + name + "\",\"" + longName + "\"");
                }
                strFile.Close();
            }
        }

        /// <summary>
        /// Requests the motel id and then the room list, and returns a map from room id to
        /// roomDescription. The motel id request must succeed before rooms are asked for. Either
        /// failure logs and returns an empty map, which downloadBookings treats as a reason to
        /// stop.
        /// </summary>
        public Dictionary<int, UseROSS.roomDescription> getRoomDetails()
        {
            Dictionary<int, UseROSS.roomDescription> rd = new Dictionary<int, UseROSS.roomDescription>();
            webService.Source = "USEROSS";
            string[] parameters = new string[7];
            string[] creds = g.getCredentials();
            parameters[0] = g.getConfigValue("hotel");
            parameters[1] = creds[0];
            parameters[2] = creds[1];

            XmlDocument doc = sendROSSMessage(getmotelid, parameters, "getMotelIdReturn");
            if (doc == null)
            {
                g.WriteLog("USEROSS Error retrieving motelid", -17, false);
                return rd;
            }

            XmlNode hotel = doc.SelectSingleNode("//data");

            doc = sendROSSMessage(getrooms, parameters, "getRoomsReturn");
            if (doc == null)
            {
                g.WriteLog("USEROSS Error retrieving room types", -17, false);
                return rd;
            }

            // Unlike getRoomCodes this path is relative, so it only finds items under a top-level
            // result/data element.
            XmlNodeList rooms = doc.SelectNodes("result/data/item");

            for (int i = 0; i < rooms.Count; i++)
            {
                XmlNode room = rooms[i];
                // int.Parse throws on a missing or non-numeric room_id, and Dictionary.Add throws
                // on a repeated id; neither is caught in this method.
                int id = int.Parse(room.SelectSingleNode("room_id").InnerText);
                string name = room.SelectSingleNode("name").InnerText;
                int baseID = id;
                // A derived room takes as its base the room_id of the first derived_rooms item,
                // otherwise the room is its own base; for example room 12 derived from room 7 is
                // stored as roomDescription(12, name, 7).
                if (room.SelectSingleNode("is_derived").InnerText == "1")
                    baseID = int.Parse(room.SelectSingleNode("derived_rooms/item/room_id").InnerText);
                rd.Add(id, new roomDescription(id, name, baseID));
            }

            return rd;
        }

        /// <summary>
        /// Writes to the given path a header line "#-hotel-id," followed by the motel id text, then
        /// one "room_id,name" line for each room that is not derived, for example "7,Queen".
        /// </summary>
        public void getRoomCodes(string output)
        {
            webService.Source = "USEROSS";
            string[] parameters = new string[7];
            string[] creds = g.getCredentials();
            parameters[0] = g.getConfigValue("hotel");
            parameters[1] = creds[0];
            parameters[2] = creds[1];

            XmlDocument doc = sendROSSMessage(getmotelid, parameters, "getMotelIdReturn");
            if (doc == null)
            {
                g.WriteLog("USEROSS Error retrieving motelid", -17, false);
                return;
            }

            XmlNode hotel = doc.SelectSingleNode("//data");

            doc = sendROSSMessage(getrooms, parameters, "getRoomsReturn");
            if (doc == null)
            {
                g.WriteLog("USEROSS Error retrieving room types", -17, false);
                return;
            }

            XmlNodeList rooms = doc.SelectNodes("//data/item");
            FileInfo fi = new FileInfo(output);
            TextWriter tw = fi.CreateText();

            XmlNode xn;
            tw.WriteLine("#-hotel-id," + hotel.InnerText);
            for (int i = 0; i < rooms.Count; i++)
            {
                xn = rooms[i].SelectSingleNode("is_derived");
                // The comparison is on InnerXml, so only an exact "1" marks a room as derived and
                // excludes it.
                if(xn.InnerXml != "1")
                    tw.WriteLine(rooms[i].SelectSingleNode("room_id").InnerText
                        + "," + rooms[i].SelectSingleNode("name").InnerText);
            }
            tw.Close();
        }

        public void downloadBookings()
        {
                        
            // Receives the interface file id from g.GetID whenever a trigger file is written.
            string id = "";
            string[] parameters = new string[7];

            // The map must be filled before any outputReservation call because base type lookups
            // read it; an empty map ends the run before anything is downloaded.
            d = getRoomDetails();

            if (d.Count == 0)
            {
                g.WriteLog("Error Retrieving Rooms,-17");
                return;
            }

            // Reads the reservation number from each record of data\FOFIL080.dat into resv. Any
            // exception while opening or reading is logged and the download carries on, with
            // useReservationList set only if the first record had been read.
            BTR.BTR btr = new BTR.BTR(1024);
            try
            {
                if (btr.OpenBTRFile(g.filepath + "data\\FOFIL080.dat"))
                {
                    // Read Reservation Numbers from Satin
                    string tmpstr = "";
                    if (btr.GetBTRFirstRec(ref tmpstr))
                    {
                        int status = 0;
                        useReservationList = true;
                        // Reading continues while GetBTRNextRec returns 0; any other status ends
                        // the loop. A record shorter than 60 characters makes Substring throw,
                        // which is swallowed like a duplicate key.
                        while (status == 0)
                        {
                            try
                            {
                                resv.Add(tmpstr.Substring(30, 30).Trim(), "x");
                            }
                            catch (Exception)
                            {
                            }
                            status = btr.GetBTRNextRec(ref tmpstr);
                        }
                    }
                }
            }
            catch (Exception)
            {
                g.WriteLog("Error getting reservation list from Satin");
            }

            webService.Source = "USEROSS";

            string[] creds = g.getCredentials();
            parameters[0] = g.getConfigValue("hotel");
            parameters[1] = creds[0];
            parameters[2] = creds[1];
            XmlDocument doc = sendROSSMessage(getbookings, parameters, "getBookingsReturn");
            if (doc == null)
            {
                g.WriteLog("USEROSS Error retrieving reservation list", -17, false);
                return;
            }

            // URLastReservation holds the highest booking id already handled; a missing or
            // non-numeric value counts as 0, so every booking is considered.
            int lastAuth = 0;
            try { lastAuth = Convert.ToInt32(g.getConfigValue("URLastReservation")); }
            catch { lastAuth = 0; }

            bool flag = false;
            int newLastAuth = lastAuth;

            XmlNodeList bookings = doc.SelectNodes("//item");
            // The SortedList orders booking ids numerically, so details are fetched in ascending
            // order and URLastReservation only moves forward; a repeated id in the response makes
            // Add throw.
            SortedList<int, string> sl = new SortedList<int, string>();

            for (int i = 0; i < bookings.Count; i++)
            {
                sl.Add(Convert.ToInt32(bookings[i].InnerText), bookings[i].InnerText);
            }

            foreach (KeyValuePair<int, string> kvp in sl)
            {
                // A booking is skipped when it is in the reservation file or not above lastAuth;
                // for example with lastAuth 1005 and ids 1003, 1006 and 1010, only 1006 and 1010
                // are fetched unless resv holds them.
                if (resv.ContainsKey(kvp.Value) || kvp.Key <= lastAuth)
                    continue;

                parameters[3] = kvp.Value;
                g.WriteLog("Downloading Reservation ID " + kvp.Value);
                int intValue = Convert.ToInt32(kvp.Value);
                // newLastAuth follows the highest id attempted, whether or not its detail request
                // succeeds.
                if (intValue > newLastAuth) newLastAuth = intValue;

                XmlDocument retDoc = sendROSSMessage(getbookingdetails, parameters, "getBookingDetailsReturn");

                if (retDoc != null)
                {
                    // The name uses a timestamp with five fractional-second digits, so successive
                    // saves get distinct files.
                    xmlFile = "tx\\tx" + DateTime.Now.ToString("yyMMdd-HHmmss-fffff") + "-getDetailsInner.xml";
                    retDoc.Save(g.filepath + xmlFile);

                    XmlNode xr = retDoc.SelectSingleNode("//result");

                    string retstr = outputReservation(xr);
                    // "ERROR" ends the whole run, skipping the trigger file and cancellations;
                    // since URLastReservation was set only for earlier successes, the failing
                    // booking is above it and is tried again next run.
                    if (retstr == "ERROR")
                    {
                        g.WriteLog("USEROSS Error decoding reservation", -30, false);
                        return;
                    }
                    // "FUDGE" means outputReservation skipped a booking already in resv; any other
                    // result is the booking reference, and the config value is updated straight
                    // away so later failures keep this progress.
                    if (retstr != "FUDGE")
                    {
                        flag = true;
                        g.setConfigValue("URLastReservation", kvp.Value);
                    }
                }
            }

            // When at least one booking file was written, a trigger line is produced: the id
            // zero-padded to nine digits, date and time, "cm-get", "file rx" and 250 spaces of
            // padding, so id 42 starts "000000042 ".
            if (flag)
            {
                id = g.GetID(false);
                lastAuth = newLastAuth;

                TextWriter tw = new StreamWriter(g.filepath + "interface\\tmp-in-cm-get-" + id + ".txt");
                tw.Write(Convert.ToInt32(id).ToString("000000000") + " "
                    + DateTime.Now.ToString("dd/MM/yy  HH:mm:ss  ") + "cm-get    " + "file rx"
                    + "   ");
                for (int i = 0; i < 250; i++) tw.Write(" ");
                tw.WriteLine();
                tw.Close();

                // The line is written under a tmp- name and then moved, so a reader of in-cm-get-
                // files only sees complete files.
                File.Move(g.filepath + "interface\\tmp-in-cm-get-" + id + ".txt", g.filepath + "interface\\in-cm-get-" + id + ".txt");

            }

            doc = sendROSSMessage(getcancellations, parameters, "getCancellationsReturn");
            if (doc == null)
            {
                g.WriteLog("USEROSS Error retrieving reservation list", -17, false);
                return;
            }

            flag = false;

            bookings = doc.SelectNodes("//item");
            sl = new SortedList<int, string>();

            for (int i = 0; i < bookings.Count; i++)
            {
                sl.Add(Convert.ToInt32(bookings[i].InnerText), bookings[i].InnerText);
            }


            // cancellations.xml, opened relative to the current directory rather than g.filepath,
            // lists the cancellation ids seen in the previous run; if it is missing or unreadable
            // the set is empty and every cancellation is fetched.
            XmlDocument cancellations = new XmlDocument();
            Dictionary<int, string> can = new Dictionary<int, string>();
            try
            {
                cancellations.Load("cancellations.xml");
                foreach (XmlNode xnode in cancellations.SelectNodes("//id"))                
                    can.Add(Convert.ToInt32(xnode.InnerText), xnode.InnerText);                
            }
            catch { }
            // Cancellations are filtered only by the previous list, not by lastAuth or the
            // reservation file.
            foreach (KeyValuePair<int, string> kvp in sl)
            {
                if (can.ContainsKey(kvp.Key))
                    continue;

                // With the flag cleared, outputReservation writes cancellations even for
                // reservation numbers present in resv; the flag stays false for the rest of the
                // object's life.
                useReservationList = false;
                parameters[3] = kvp.Value;
                g.WriteLog("Downloading Cancellation ID " + kvp.Value);

                XmlDocument retDoc = sendROSSMessage(getbookingdetails, parameters, "getBookingDetailsReturn");
                if (retDoc != null)
                {
                    xmlFile = "tx\\tx" + DateTime.Now.ToString("yyMMdd-HHmmss-fffff") + "-getDetailsInner.xml";
                    retDoc.Save(g.filepath + xmlFile);

                    XmlNode xr = retDoc.SelectSingleNode("//result");

                    // As with bookings, "ERROR" returns before cancellations.xml is rewritten, so
                    // all unseen cancellations are fetched again next run.
                    string retstr = outputReservation(xr);
                    if (retstr == "ERROR")
                    {
                        g.WriteLog("USEROSS Error decoding reservation", -30, false);
                        return;
                    }
                    if (retstr != "FUDGE")
                    {
                        flag = true;
                        g.WriteLog("UniqueID "+ retstr);
                    }
                }
                else
                    g.WriteLog("Null returned");
            }

            // Same trigger-file step as for bookings, producing a second trigger file when
            // cancellations were written.
            if (flag)
            {
                id = g.GetID(false);
                lastAuth = newLastAuth;

                TextWriter tw = new StreamWriter(g.filepath + "interface\\tmp-in-cm-get-" + id + ".txt");
                tw.Write(Convert.ToInt32(id).ToString("000000000") + " "
                    + DateTime.Now.ToString("dd/MM/yy  HH:mm:ss  ") + "cm-get    " + "file rx"
                    + "   ");
                for (int i = 0; i < 250; i++) tw.Write(" ");
                tw.WriteLine();
                tw.Close();

                File.Move(g.filepath + "interface\\tmp-in-cm-get-" + id + ".txt", g.filepath + "interface\\in-cm-get-" + id + ".txt");

            }

            // write out cancellation list
            TextWriter twc = new StreamWriter("cancellations.xml");
            // The file is replaced with exactly the ids in the current server response, in
            // ascending order, and that list is the filter for the next run.
            twc.WriteLine("<ids>");
            foreach (KeyValuePair<int, string> kvp in sl)
            {
                twc.WriteLine("<id>" + kvp.Value + "</id>");
            }
            twc.WriteLine("</ids>");
            twc.Close();


        }

        /// <summary>
        /// Writes one booking to webService.folder\booking-&lt;id&gt;.txt as key=value lines,
        /// appends a summary line to log\cm-resv.txt, uploads the booking file and returns the
        /// booking reference. It returns "ERROR" when the reference, modified flag, booking file or
        /// total cannot be read, and "FUDGE" for a known reservation while the list is in use;
        /// other missing fields are logged and left out. Every lookup uses a "//" path, so it
        /// searches the whole document that x belongs to, not only x.
        /// </summary>
        private string outputReservation(XmlNode x)
        {
            // id names the booking file and forms the pms reference; it is taken before any checks
            // run.
            string id = g.GetNextID();

            TextWriter tw = null;
            XmlNode xml;
            string ID = "";

            try
            {
                // The reference is extbook_id; if that is empty, group_id is used instead, and a
                // missing element in either case returns "ERROR".
                ID = x.SelectSingleNode("//extbook_id").InnerText;
            }
            catch
            {
                g.WriteLog("Get USEROSS Error extracting ID", -31, false);
                return "ERROR";
            }

            if (ID == "")
            {
                try
                {
                    ID = x.SelectSingleNode("//group_id").InnerText;
                }
                catch
                {
                    g.WriteLog("Get USEROSS Error extracting ID", -31, false);
                    return "ERROR";
                }
            }

            int modified = 0;
            // The booking's own id is used for the duplicate check, the id= line and both logs.
            string uniqueId = x.SelectSingleNode("//id").InnerText;
            if (useReservationList)
            {
                if (resv.ContainsKey(uniqueId))
                    return "FUDGE";
            }

            try
            {
                modified = Convert.ToInt32(x.SelectSingleNode("//modified").InnerText);
            }
            catch
            {
                g.WriteLog("Get USEROSS Error getting modify flag", -40, false);
                return "ERROR";
            }

            // A status of "cancelled" gives action=cancel whatever the modified flag says;
            // otherwise modified 1 gives modify and any other value gives new.
            string action = x.SelectSingleNode("//status").InnerText;

            try
            {
                tw = new StreamWriter(webService.folder + "\\booking-" + id + ".txt");
            }
            catch
            {
                g.WriteLog("cm-get::USEROSS Error opening booking file", -32, false);
                return "ERROR";
            }

            tw.WriteLine("channel manager=USEROSS");
            tw.WriteLine("file create date=" + System.DateTime.Now.ToString("yyyy-MM-dd"));
            tw.WriteLine("file create time=" + System.DateTime.Now.ToString("HH:mm:ss"));

            // write new reservation info local log            
            StreamWriter resvLog = new StreamWriter(File.Open(g.filepath + "log\\cm-resv.txt", FileMode.Append));
            // The log line is built in pieces (time, id, status, modified, created, reference,
            // surname, address, arrival dates) and ended with WriteLine after the room loop; the
            // early "ERROR" return for the total closes both writers first.
            resvLog.Write(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + uniqueId + " " + action + " " + modified.ToString());

            g.WriteLog("booking: " + uniqueId + " " + action + " " + modified.ToString() + " " + x.SelectSingleNode("//created").InnerText, 0, true);
            resvLog.Write(" " + x.SelectSingleNode("//created").InnerText);

            tw.WriteLine("id=" + uniqueId);

            if (action == "cancelled")
            {
                tw.WriteLine("action=cancel");
                g.WriteLog("Cancelled booking " + id + " ID = " + ID);
            }
            else
            {
                if (modified == 1)
                {
                    tw.WriteLine("action=modify");
                    g.WriteLog("Modified booking " + id + " ID = " + ID);
                }
                else
                {
                    tw.WriteLine("action=new");
                    g.WriteLog("New booking " + id + " ID = " + ID);
                }
            }

            tw.WriteLine("cm-get version=" + Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // The recorded file name comes from webService.xmlFile.
            tw.WriteLine("tx file name=" + webService.xmlFile);

            xml = null;

            resvLog.Write(" " + ID);

            try
            {
                // If first_name is missing the exception skips both name lines; surname is also
                // copied to the log.
                xml = x.SelectSingleNode("//first_name");
                tw.WriteLine("first name=" + xml.InnerText);

                xml = x.SelectSingleNode("//last_name");
                tw.WriteLine("surname=" + xml.InnerText);

                resvLog.Write(" " + xml.InnerText);
            }
            catch (Exception)
            {
                g.WriteLog("cm-get::USEROSS Error getting booking name", -31, false);
            }


            tw.WriteLine("reference=" + ID);

            // The pms reference is a fixed prefix followed by the id from GetNextID.
            string PMS = "satin" + id;

            tw.WriteLine("pms reference=" + PMS);

            double total = 0;
            try
            {
                // The total is written exactly as received and then parsed; a parse failure closes
                // both files and returns "ERROR", leaving the partial booking file on disk without
                // uploading it.
                tw.WriteLine("total=" + x.SelectSingleNode("//price_total").InnerText);
                total = Double.Parse(x.SelectSingleNode("//price_total").InnerText);
            }
            catch (Exception)
            {
                g.WriteLog("cm-get::USEROSS Error extracting total", -33, false);
                tw.Close();
                resvLog.Close();
                return "ERROR";
            }

            string address = "";
            try
            {
                address = x.SelectSingleNode("//address").InnerText;
                resvLog.Write(" " + address + " ");

            }
            catch (Exception)
            {
                g.WriteLog("cm-get::USEROSS Error extracting address", -34, false);
            }

            // The address is split on commas: six parts give two address lines, suburb, state,
            // postcode and country; five parts drop the second line; four parts also drop the
            // state; any other count writes the whole string as address 1. For example "a,b,c,d,e"
            // gives address 1=a, suburb=b, state=c, postcode=d, country=e.
            if (address.Length != 0)
            {
                // sendROSSMessage turns every "&" into "and" after decoding, so an entity left in
                // the text arrives as "and#47;"; this puts the slash back.
                address = address.Replace("and#47;", "/");
                string[] addressParts = address.Split(',');
                if (addressParts.Length == 6)
                {
                    tw.WriteLine("address 1=" + addressParts[0]);
                    tw.WriteLine("address 2=" + addressParts[1]);
                    tw.WriteLine("suburb=" + addressParts[2]);
                    tw.WriteLine("state=" + addressParts[3]);
                    tw.WriteLine("postcode=" + addressParts[4]);
                    tw.WriteLine("country=" + addressParts[5]);
                }
                else if (addressParts.Length == 5)
                {
                    tw.WriteLine("address 1=" + addressParts[0]);
                    tw.WriteLine("suburb=" + addressParts[1]);
                    tw.WriteLine("state=" + addressParts[2]);
                    tw.WriteLine("postcode=" + addressParts[3]);
                    tw.WriteLine("country=" + addressParts[4]);
                }
                else if (addressParts.Length == 4)
                {
                    tw.WriteLine("address 1=" + addressParts[0]);
                    tw.WriteLine("suburb=" + addressParts[1]);
                    tw.WriteLine("postcode=" + addressParts[2]);
                    tw.WriteLine("country=" + addressParts[3]);
                }
                else
                    tw.WriteLine("address 1=" + address);
            }

            // Optionals........
            xml = x.SelectSingleNode("//arrival_time");
            // Optional fields are written only when their element exists.
            if (xml != null)
                tw.WriteLine("arrival time=" + xml.InnerText);

            xml = x.SelectSingleNode("//phone");
            if (xml != null)
                tw.WriteLine("home phone #=" + xml.InnerText);

            xml = x.SelectSingleNode("//email");
            if (xml != null)
                tw.WriteLine("email=" + xml.InnerText);

            string[] tariff = null;
            List<double> tariffList = new List<double>();

            try
            {
                // price_per_night is a comma list of nightly rates; a non-empty first entry writes
                // calculated_daily_rates=no and parses each entry, with unparsable ones counted as
                // 0, while an empty value writes yes and rates are derived from the total. A
                // missing element is logged and neither line is written.
                tariff = x.SelectSingleNode("//price_per_night").InnerText.Split(',');
                if (tariff[0] != "")
                {
                    tw.WriteLine("calculated_daily_rates=no");
                    foreach (string item in tariff)
                    {
                        double temp = 0;
                        if (!Double.TryParse(item, out temp))
                            temp = 0;
                        tariffList.Add(temp);
                    }
                }
                else
                    tw.WriteLine("calculated_daily_rates=yes");
            }
            catch (Exception)
            {
                g.WriteLog("cm-get::USEROSS Error extracting source", -35, false);
            }

            try
            {
                tw.WriteLine("booking source=" + x.SelectSingleNode("//channel_id").InnerText);
                tw.WriteLine("channel code=" + x.SelectSingleNode("//channel_id").InnerText);
            }
            catch (Exception)
            {
                g.WriteLog("cm-get::USEROSS Error extracting source", -35, false);
            }

            // Defaults to one room; a count below 1 is reset to 1, so the per-room arrays and the
            // rate division always have at least one room.
            int roomcount = 1;
            try
            {
                roomcount = Convert.ToInt32(x.SelectSingleNode("//rooms_count").InnerText);
            }
            catch (Exception)
            {
                g.WriteLog("cm-get::USEROSS Error extracting room count", -39, false);
            }
            if (roomcount < 1)
            {
                g.WriteLog("cm-get::USEROSS Error extracting room count", -39, false);
                roomcount = 1;
            }


            // Only the first item element in the document supplies the adult and child totals,
            // which are then spread across the rooms.
            XmlNode roomNode = x.SelectSingleNode("//item");
            int adults = 0;
            int children = 0;
            try
            {
                xml = roomNode.SelectSingleNode("adults");
                if (xml != null)
                    adults = adults + Convert.ToInt32(xml.InnerText);

                xml = roomNode.SelectSingleNode("children");
                if (xml != null)
                    children = children + Convert.ToInt32(xml.InnerText);
            }
            catch (Exception)
            {
                g.WriteLog("cm:get::USEROSS No person count", 0, false);
            }

            int[] adultsPerRoom = new int[roomcount];
            int[] childrenPerRoom = new int[roomcount];

            // Guests are dealt out one per room per pass until none remain; for example 5 adults
            // over 2 rooms gives 1,1 then 2,2 then 3,2. The do-while runs at least once, so zero
            // guests leaves every room at 0.
            do
            {
                for (int i = 0; i < roomcount; i++)
                    if (adults > 0)
                    {
                        adultsPerRoom[i]++;
                        adults--;
                    }
            } while (adults > 0);

            do
            {
                for (int i = 0; i < roomcount; i++)
                    if (children > 0)
                    {
                        childrenPerRoom[i]++;
                        children--;
                    }
            } while (children > 0);


            // Every room block repeats the same dates and room type, because each lookup reads the
            // first match in the document.
            for (int i = 0; i < roomcount; i++)
            {
                tw.WriteLine("[room type]");

                // Falls back to the current time when start_date is missing or unparsable.
                DateTime arriveDate = DateTime.Now;
                try
                {
                    arriveDate = DateTime.Parse(x.SelectSingleNode("//start_date").InnerText);
                    tw.WriteLine("arrive=" + arriveDate.ToString("yyyy-MM-dd"));
                    resvLog.Write(" " + arriveDate.ToString("yyyy-MM-dd"));
                }
                catch (Exception)
                {
                    g.WriteLog("cm-get::USEROSS Error extracting arrive date", -36, false);
                }

                // arriveDate is reused for departure; if end_date fails, until equals from, giving
                // zero nights and no rate lines.
                DateTime from = arriveDate;
                try
                {
                    arriveDate = DateTime.Parse(x.SelectSingleNode("//end_date").InnerText);
                    tw.WriteLine("depart=" + arriveDate.ToString("yyyy-MM-dd"));
                }
                catch (Exception)
                {
                    g.WriteLog("cm-get::USEROSS Error extracting depature date", -37, false);
                }

                DateTime until = arriveDate;

                DateTime dt = from;
                TimeSpan ts = until.Subtract(from);
                double nights = ts.Days;
                // Even split of the total; for example 600 over 3 nights and 2 rooms gives 100 per
                // night per room. With zero nights the value is not finite, but the rate loop
                // writes nothing.
                double rateAmount = total / nights / roomcount;

                try
                {
                    tw.WriteLine("room type=" + x.SelectSingleNode("//room_id").InnerText);
                    // A room_id missing from d throws KeyNotFoundException, caught below; the room
                    // type line has already been written by then.
                    tw.WriteLine("base type=" + d[int.Parse(x.SelectSingleNode("//room_id").InnerText)].baseID.ToString());
                }
                catch (Exception e)
                {
                    g.WriteLog("cm-get::USEROSS Error extracting room type " + e.Message, -38, false);
                }

                // m indexes the nightly rates and stops at the last entry, which repeats for the
                // remaining nights; for example rates 100,120 over 3 nights give 100, 120, 120,
                // and extra entries are ignored.
                int m = 0;
                while (dt < until)
                {
                    if (tariffList.Count > 0)
                        tw.WriteLine("rate amount " + dt.ToString("yyyy-MM-dd") + "=" + tariffList[m]);
                    else
                        tw.WriteLine("rate amount " + dt.ToString("yyyy-MM-dd") + "=" + rateAmount);

                    dt = dt.AddDays(1);
                    if (m + 1 < tariffList.Count)
                        m++;
                }

                tw.WriteLine("adults=" + adultsPerRoom[i].ToString());
                tw.WriteLine("children=" + childrenPerRoom[i].ToString());
            }
            resvLog.WriteLine();
            resvLog.Close();

            // The comments text is passed to webService.writeNotes, which writes it into the
            // booking file.
            webService.writeNotes(tw, x.SelectSingleNode("//comments").InnerText);

            if (x.SelectSingleNode("//payment_details/title") != null)
                tw.WriteLine("payment method=" + x.SelectSingleNode("//payment_details/title").InnerText);

            // Each card field is passed to g.XMLgetValue together with its label for the booking
            // file.
            g.XMLgetValue(x, "//cc_number", tw, "card #");
            g.XMLgetValue(x, "//cc_exp_date", tw, "card expiry date");
            g.XMLgetValue(x, "//card_name", tw, "cardholder name");
            g.XMLgetValue(x, "//cc_cvv", tw, "cvv");

            // After the [end] marker and three blank lines, the raw inner XML of the result is
            // appended to the booking file.
            tw.WriteLine("[end]");
            tw.WriteLine();
            tw.WriteLine();
            tw.WriteLine();
            tw.WriteLine(x.InnerXml);

            tw.Close();

            g.UploadFile(webService.folder + "\\booking-" + id + ".txt");

            return ID;
        }

        /// <summary>
        /// Wraps the body in a SOAP envelope, fills the tokens and sends it to the endpoint from
        /// the "getep" config value. When the response has the returnName element, its text is
        /// HTML-decoded, every "&amp;" becomes "and" and the result is loaded as a new document; an
        /// error element whose code is not "0" logs its description and returns null. Without that
        /// element, the first Error element's ShortText or the first faultstring is logged and null
        /// returned. If none of these appear, an empty XmlDocument is returned rather than null.
        /// </summary>
        public XmlDocument sendROSSMessage(string strXML, string[] parameters, string returnName)
        {
            strXML = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" "
                + "xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" "
                + "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" "
                + "xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\" "
                + "SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"> "
                + "<SOAP-ENV:Body> " + strXML;

            strXML += "</SOAP-ENV:Body> </SOAP-ENV:Envelope> ";

            // VVVVVV becomes the literal text VENDOR_ID; templates that already contain VENDOR_ID
            // are unchanged by this step.
            strXML = strXML.Replace("VVVVVV", "VENDOR_ID");
            strXML = strXML.Replace("UUUUUU", parameters[1]);
            strXML = strXML.Replace("PPPPPP", parameters[2]);
            // parameters[3] and [4] are null for most callers, so these two tokens are removed
            // when unset.
            strXML = strXML.Replace("BBBBBB", parameters[3]);
            strXML = strXML.Replace("RRRRRR", parameters[4]);

            XmlDocument oXmlDoc = webService.request(strXML, parameters[1], parameters[2], g.getConfigValue("getep"), returnName, 0);
            XmlNode x = oXmlDoc.SelectSingleNode("//" + returnName);
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs or external entities named in the returned text are not
            // fetched while loading.
            doc.XmlResolver = null;
            if (x != null)
            {
                string str = x.InnerText;
                str = HttpUtility.HtmlDecode(str);
                // Replacing every "&" after decoding lets text with bare ampersands parse, so data
                // fields carry "and" where "&" was sent.
                str = str.Replace("&", "and");
                doc.LoadXml(str);
                XmlNodeList errors = doc.GetElementsByTagName("error");
                if (errors.Count != 0)
                {
                    for (int i = 0; i < errors.Count; i++)
                    {
                        // Error entries with code "0" are ignored; the first entry with any other
                        // code ends the call with null.
                        if (errors[i].SelectSingleNode("code").InnerText != "0")
                        {
                            webServices.g.WriteLog(webService.Source + ":: USEROSS : USEROSS returned: " + errors[i].SelectSingleNode("description").InnerText, -1800, false);
                            return null;
                        }
                    }
                }
            }
            else
            {
                XmlNodeList errors = oXmlDoc.GetElementsByTagName("Error");
                if (errors.Count != 0)
                {
                    int i = 0;
                    // The loop body returns on its first pass, so only the first Error element is
                    // logged.
                    while (i < errors.Count)
                    {
                        webServices.g.WriteLog(webService.Source + ":: Error sending availability: USEROSS returned: " + errors[i].Attributes["ShortText"].Value, -1800, false);
                        return null;

                    }
                }
                else
                {
                    errors = oXmlDoc.GetElementsByTagName("faultstring");
                    if (errors.Count != 0)
                    {
                        int i = 0;
                        while (i < errors.Count)
                        {
                            webServices.g.WriteLog(webService.Source + ":: Error sending availability: USEROSS returned: " + errors[i].InnerText, -1800, false);
                            return null;
                        }
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Collects the rooms to be sent, with room for 730 of them; roomadd appends a new
        /// roomTypes with the given code and returns it.
        /// </summary>
        private class request
        {
            public string username;
            public string password;
            public string HotelCode;
            public string HotelName;
            public roomTypes[] rooms;
            public int roomCount;

            public request()
            {
                rooms = new roomTypes[730];
                roomCount = 0;
            }

            public roomTypes roomadd(string invcode)
            {
                rooms[roomCount] = new roomTypes();
                rooms[roomCount].InvCode = invcode;
                roomCount++;
                return rooms[roomCount - 1];
            }

            /// <summary>
            /// Posts each room's availability as one setAllotments request per run of consecutive
            /// entries, each carrying one count per date. Returns null if any request fails, the
            /// response document as soon as its code is not "0", and otherwise the last response;
            /// with no rooms it returns null, which send reports as failure.
            /// </summary>
            public XmlDocument toXML()
            {
                webService.Source = "USEROSS";
                string[] parameters = new string[7];
                string[] creds = g.getCredentials();
                XmlDocument doc=null;
                parameters[0] = g.getConfigValue("hotel");
                parameters[1] = creds[0];
                parameters[2] = creds[1];
                parameters[3] = " ";
                
                string msg = "<SOAP-ENV:setAllotments> " + 
                    "<vendor_id xsi:type=\"xsd:string\">VVVVVV</vendor_id>" +
                    "<login xsi:type=\"xsd:string\">UUUUUU</login>" +
                    "<password xsi:type=\"xsd:string\">PPPPPP</password> ";


                for (int x = 0; x < roomCount; x++)
                {
                    g.WriteLog("USEROSS: sending roomid [" + rooms[x].InvCode + "], records=" + rooms[x].Count);

                    int start = 0;
                    int finish = 0;
                    // A run grows while the whole-day gap from the run's start date to
                    // avail[finish].FinishDate equals finish minus start. For entries dated day 1,
                    // 2, 3 and 5 the first run is days 1 to 3 and the second is day 5 alone.
                    while (start < rooms[x].Count)
                    {
                        DateTime sd = rooms[x].avail[start].StartDate;
                        finish = start;
                        do
                        {
                            finish++;
                            try
                            {
                                DateTime fd = rooms[x].avail[finish].FinishDate;
                                TimeSpan ts = fd - sd;
                                if (ts.TotalDays != (finish - start))
                                    break;
                            }
                            catch
                            {
                                // Past the last filled slot avail[finish] is null (or past the
                                // array end), so the lookup throws; the catch compares a zero span
                                // with a positive gap, which always ends the run.
                                TimeSpan depart = sd - sd;
                                if (depart.TotalDays != (finish - start))
                                    break;
                            }
                        }
                        while (true);
                        // finish was advanced one past the last matching entry, so it is stepped
                        // back to the run's final index.
                        finish--;

                        string m = msg;
                        m += "<room_id xsi:type=\"xsd:int\">" + rooms[x].InvCode + "</room_id> \n";
                        m += "<start_date xsi:type=\"xsd:string\">" + rooms[x].avail[start].StartDate.ToString("yyyy-MM-dd") + "</start_date> \n" +
                            "<end_date xsi:type=\"xsd:string\">" + rooms[x].avail[finish].FinishDate.ToString("yyyy-MM-dd") + "</end_date> \n ";
                        // The array length is the number of entries in the run, one item per
                        // entry.
                        m += "<values SOAP-ENC:arrayType=\"ns1:int[" + (finish - start+ 1).ToString() + "]\" xsi:type=\"ns1:intArray\"> \n";
                        for (int i = start; i < (finish + 1); i++)
                        {
                            m += "<item xsi:type=\"xsd:string\">" + rooms[x].avail[i].Count.ToString() + "</item> \n";
                        }
                        m += "</values> \n";
                        m += " </SOAP-ENV:setAllotments>";

                        // A new UseROSS is created just to call sendROSSMessage, which reads no
                        // instance state.
                        UseROSS r = new UseROSS();
                        doc = r.sendROSSMessage(m, parameters, "setAllotmentsReturn");
                        if (doc == null)
                            return null;

                        // A nonzero code stops all further runs and rooms and hands the response
                        // back to send.
                        XmlNode error = doc.SelectSingleNode("//code");
                        if (error != null)
                            if (error.InnerText != "0")
                                return doc;

                        start = finish + 1;
                    }
                }
                return doc;
            }
        }

        /// <summary>
        /// One room's availability entries, up to 730; add creates the next entry and returns its
        /// index, and Count is the number of entries filled.
        /// </summary>
        public class roomTypes
        {
            public availability[] avail;
            public int Count;
            public string InvCode;

            public roomTypes()
            {
                avail = new availability[730];
                Count = 0;
            }

            public int add()
            {
                avail[Count] = new availability();
                Count++;
                return Count - 1;
            }
        }

        /// <summary>
        /// One availability entry: a date range and the number to send for it, 0 by default.
        /// </summary>
        public class availability
        {
            public DateTime StartDate;
            public DateTime FinishDate;
            public int Count;
            public availability()
            {
                Count = 0;
            }
        }

        /// <summary>
        /// Pairs a date with an integer value for dateCollection.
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

        public class roomDescription
        {
            public int ID;
            public string name;
            public int baseID;

            public roomDescription(int _id, string _name, int _baseID)
            {
                ID = _id;
                name = _name;
                baseID = _baseID;
            }
        }

        /// <summary>
        /// Keeps dateItems in ascending date order, with StartDate and FinishDate holding the
        /// earliest and latest dates added.
        /// </summary>
        public class dateCollection
        {
            public DateTime StartDate;
            public DateTime FinishDate;
            private ArrayList a;

            public dateCollection()
            {
                a = new ArrayList();
            }

            public void AddRange(DateTime sd, DateTime fd, int count)
            {
                // Adds every day from sd to fd inclusive with the same count; fd earlier than sd
                // adds nothing.
                for (DateTime dt = sd; dt.CompareTo(fd) <= 0; dt = dt.AddDays(1))
                    this.Add(dt, count);
            }

            /// <summary>
            /// A date before the first goes to the front and one after the last is appended; any
            /// other date replaces the value of an equal date or is inserted before the first later
            /// one. For example adding day 3, then day 1, then day 2 yields 1, 2, 3.
            /// </summary>
            public void Add(DateTime dt, int count)
            {
                dateItem di = new dateItem();
                di.dt = dt;
                di.iVal = count;

                if (a.Count == 0)
                {
                    a.Add(di);
                    StartDate = dt;
                    FinishDate = dt;
                }
                else if (dt.CompareTo(((dateItem)a[0]).dt) < 0)
                {
                    a.Insert(0, di);
                    StartDate = dt;
                }
                else if (dt.CompareTo(((dateItem)a[a.Count - 1]).dt) > 0)
                {
                    a.Insert(a.Count, di);
                    FinishDate = dt;
                }
                else
                {
                    for (int i = 0; i < a.Count; i++)
                    {
                        if (dt.CompareTo(((dateItem)a[i]).dt) == 0)
                        {
                            ((dateItem)a[i]).dt = dt;
                            ((dateItem)a[i]).iVal = count;
                            break;
                        }
                        else if (dt.CompareTo(((dateItem)a[i]).dt) < 0)
                        {
                            a.Insert(i, di);
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the item with an equal date, otherwise the first item; an empty collection
            /// throws.
            /// </summary>
            public dateItem Find(DateTime dt)
            {
                for (int i = 0; i < a.Count; i++)
                {
                    if (dt.CompareTo(((dateItem)a[i]).dt) == 0)
                        return (dateItem)a[i];
                }
                return (dateItem)a[0];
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
        /// Reads an availability file and sends it, returning 0 on success and 1 on failure. Each
        /// line holds comma-separated key=value fields: RoomTypeID starts a new room, FromDate or
        /// Date starts a new entry on the current room, and ToDate and Count update the current
        /// entry. For example RoomTypeID=12,Date=&lt;day&gt;,Count=3 gives room 12 one single-day
        /// entry with count 3.
        /// </summary>
        public int send(string availabilityfile)
        {
            StreamReader sr;
   
            try
            {
                sr = new StreamReader(availabilityfile);
            }
            catch
            {
                g.WriteLog("Error opening file "+availabilityfile);
		        g.writeInfile("error", "Error opening file "+availabilityfile);
		        // A file that cannot be opened is deleted so it is not picked up again; the result
		        // is 1 whether or not the delete works.
		        try	{	File.Delete(availabilityfile); }
		        catch
			    {
			        g.WriteLog("Could not delete availabilityfile"); 
			        return 1;
			    }
		        return 1;
            }

            string[] creds = g.getCredentials();

            UseROSS.request r = new UseROSS.request();
            r.username = creds[0];
            r.password = creds[1];

            // roomcount is the index of the current room and idx the index of its current entry;
            // both persist across lines, so a Count on a later line applies to the most recent
            // entry.
            int roomcount = 0;
            int idx = 0;

            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                string[] fields = line.Split(',');
                for (int x = 0; x <= fields.GetUpperBound(0); x++)
                {
                    string[] txt = fields[x].Split('=');
                    // Values lose surrounding quotes and spaces; a field without '=' has only a
                    // key and matches no case that reads a value.
                    if (txt.GetUpperBound(0) > 0)
                        txt[1] = txt[1].Trim(new char[] { '"', ' ' });
                    switch (txt[0])
                    {
                        // Count summary keys are accepted and ignored.
                        case "RoomTypeCount":
                        case "AvailabilityCount":
                        case "RateCount":
                        case "MinStayCount":
                            break;

                        case "RoomTypeID":
                            roomcount = r.roomCount;
                            r.roomadd(txt[1]);
                            break;

                        case "FromDate":
                            idx = r.rooms[roomcount].add();
                            if (!DateTime.TryParse(txt[1], out r.rooms[roomcount].avail[idx].StartDate))
                            {
                                g.WriteLog("PUT::Bad input Date: " + txt[1], -25, false);
								g.writeInfile("error", "PUT::Bad input Date:: " + txt[1]);
                                sr.Close();
                                return 1;
                            }
                            break;

                        case "ToDate":
                            if (!DateTime.TryParse(txt[1], out r.rooms[roomcount].avail[idx].FinishDate))
                            {
                                g.WriteLog("PUT::Bad input Date: " + txt[1], -25, false);
								g.writeInfile("error", "PUT::Bad input Date:: " + txt[1]);
                                sr.Close();
								return 1;
							}
                            break;
                        case "Date":
                            idx = r.rooms[roomcount].add();
                            if (!DateTime.TryParse(txt[1], out r.rooms[roomcount].avail[idx].StartDate))
                            {
                                g.WriteLog("PUT::Bad input Date: " + txt[1], -25, false);
    							g.writeInfile("error", "PUT::Bad input Date:: " + txt[1]);
                                sr.Close();
                                return 1;
                            }
                            // A single Date entry covers one day, so its start and finish are the
                            // same.
                            r.rooms[roomcount].avail[idx].FinishDate = r.rooms[roomcount].avail[idx].StartDate;
                            break;

                        case "Count":
                            r.rooms[roomcount].avail[idx].Count = Convert.ToInt32(txt[1]);
                            break;
                    }
                }
            }
            sr.Close();

            XmlDocument oXmlDoc = r.toXML();
            if (oXmlDoc == null)
                return 1;

            // A nonzero code is reported with the response's description; OTA_ErrorRS elements are
            // checked next, and either one returns 1.
            XmlNode error = oXmlDoc.SelectSingleNode("//code");
            if (error != null)            
                if (error.InnerText != "0")
                {
                    error = oXmlDoc.SelectSingleNode("//description");

                    webServices.g.WriteLog("PUT::Server returned error: " + error.InnerText, -25, false);
					webServices.g.writeInfile("error", "Server returned error: " + error.InnerText);
                    return 1;
                }

            XmlNodeList errors=oXmlDoc.GetElementsByTagName("OTA_ErrorRS");
            if (errors.Count != 0)
            {
                webServices.g.WriteLog("PUT::Server returned error: " + errors[0].Attributes["ErrorMessage"].Value, -26, false);
				webServices.g.writeInfile("error","Server returned error: "+errors[0].Attributes["ErrorMessage"].Value );
                return 1;    
            }

            // Warnings still return 0; each is logged, but only the first goes to the error
            // infile.
            errors = oXmlDoc.GetElementsByTagName("Warning");
            if (errors.Count != 0)
            {
                for (int i = 0; i < errors.Count; i++)
                    webServices.g.WriteLog("Server returned warnings: " + errors[i].InnerText);
                webServices.g.writeInfile("error", "warnings returned -"+errors[0].InnerText);
            }
            else
            {
                webServices.g.WriteLog("Availability successfully updated");
                webServices.g.writeInfile("report", "availability data send successfully");
            }

            return 0;
        }

    }
}
