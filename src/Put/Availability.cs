/*
 * Turns a comma-separated key=value availability file into a collection of dates and counts per
 * room. It builds the OTA availability request from them and maps the channel's reply to log lines
 * and interface report files. Senders call read, then HotelAvailNotifRQ, send the result through
 * webService.request, and pass the answer to report. webService.Source must be set first, because
 * failed puts it in every error line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Put
{
    /// <summary>
    /// What the Siteminder, Levart and ResOnline senders share: reading the availability file
    /// into one dateCollection per room, the OTA_HotelAvailNotifRQ document, and reporting the
    /// channel's answer.
    /// </summary>
    internal static class Availability
    {
        /// <summary>
        /// Rooms in file order, each with its dates and counts; null when the file cannot be read.
        /// </summary>
        public static List<KeyValuePair<string, Program.dateCollection>> read(string availabilityfile)
        {
            StreamReader sr;
            try
            {
                sr = new StreamReader(availabilityfile);
            }
            catch
            {
                // An unreadable file is reported like a channel error, and the null return tells
                // the sender to stop.
                failed("Error opening file " + availabilityfile);
                return null;
            }
            List<KeyValuePair<string, Program.dateCollection>> rooms = new List<KeyValuePair<string, Program.dateCollection>>();
            // A Count must come after a RoomTypeID, since until then there is no collection to add
            // to.
            Program.dateCollection dates = null;
            // The range outlives each field and line, so a line carrying only Count reuses the
            // last dates read. For example, FromDate=d1,ToDate=d3,Count=2 passes d1, d3 and 2 to
            // AddRange, while Date=d1,Count=2 passes d1 as both ends.
            DateTime from = DateTime.Today, to = DateTime.Today;
            while (!sr.EndOfStream)
            {
                string[] fields = sr.ReadLine().Split(',');
                for (int i = 0; i < fields.Length; i++)
                {
                    // Only the value is trimmed of quotes and spaces, so a key with spaces around
                    // it matches no case and is ignored, as is a field without '='.
                    string[] keyval = fields[i].Split('=');
                    if (keyval.Length < 2) continue;
                    string value = keyval[1].Trim('"', ' ');
                    switch (keyval[0])
                    {
                        case "RoomTypeID":
                            // A repeated RoomTypeID starts a second entry for the same room rather
                            // than merging into the first.
                            dates = new Program.dateCollection();
                            rooms.Add(new KeyValuePair<string, Program.dateCollection>(value, dates));
                            break;
                        case "FromDate":
                        case "Date":
                            // Convert.ToDateTime parses in the current culture and throws on a bad
                            // date, which read does not catch.
                            from = Convert.ToDateTime(value);
                            to = from;
                            break;
                        case "ToDate":
                            to = Convert.ToDateTime(value);
                            break;
                        case "Count":
                            dates.AddRange(from, to, Convert.ToInt32(value));
                            break;
                    }
                }
            }
            sr.Close();
            return rooms;
        }

        public static string HotelAvailNotifRQ(List<KeyValuePair<string, Program.dateCollection>> rooms)
        {
            string xml = "<OTA_HotelAvailNotifRQ xmlns=\"http://www.opentravel.org/OTA/2003/05\" Version=\"1.0\" EchoToken=\"echo\" TimeStamp=\"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\">";
            xml += "<AvailStatusMessages HotelCode=\"" + webServices.g.getConfigValue("hotel") + "\">";
            foreach (KeyValuePair<string, Program.dateCollection> room in rooms)
            {
                // Each date becomes its own message whose Start and End are that same day.
                for (int i = 0; i < room.Value.Count(); i++)
                {
                    string day = room.Value.Item(i).dt.ToString("yyyy-MM-dd");
                    xml += "<AvailStatusMessage BookingLimit=\"" + room.Value.Item(i).iVal + "\">";
                    xml += "<StatusApplicationControl Start=\"" + day + "\" End=\"" + day + "\" InvTypeCode=\"" + room.Key + "\"/>";
                    xml += "</AvailStatusMessage>";
                }
            }
            return xml + "</AvailStatusMessages></OTA_HotelAvailNotifRQ>";
        }

        /// <summary>
        /// A Success element is success; otherwise each Error (or SOAP fault) is logged with a
        /// negative code and reported.
        /// </summary>
        public static void report(XmlDocument doc)
        {
            // A Success element anywhere in the reply counts as success.
            if (doc != null && doc.GetElementsByTagName("Success").Count != 0)
            {
                webServices.g.WriteLog("Availability successfully updated");
                webServices.g.writeInfile("report", "availability data send successfully");
                return;
            }
            List<string> errors = new List<string>();
            if (doc != null)
            {
                foreach (XmlNode e in doc.GetElementsByTagName("Error"))
                    errors.Add(e.Attributes["ShortText"] != null ? e.Attributes["ShortText"].Value : e.InnerText);
                foreach (XmlNode e in doc.GetElementsByTagName("faultstring"))
                    errors.Add(e.InnerText);
            }
            // A null reply, or one with neither Success nor an error, still fails as "no answer".
            if (errors.Count == 0) errors.Add("no answer");
            foreach (string e in errors)
                failed("Server returned error: " + e);
        }

        private static void failed(string message)
        {
            // The negative code makes g.WriteLog mark the whole run as failed.
            webServices.g.WriteLog("PUT::" + webServices.webService.Source + " " + message, -25, false);
            webServices.g.writeInfile("error", message);
        }
    }
}
