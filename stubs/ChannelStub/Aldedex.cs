// ALDEDEX's <name>.php services, as the stand-in answers them (see Server.cs).
using System;
using System.Xml;

namespace ChannelStub
{
    public partial class Server
    {
        private string aldedex(string name, XmlDocument req)
        {
            XmlElement d = data("aldedex");
            if (text(req, "hotelid") != d.GetAttribute("hotel"))
                return failed("Unknown hotel " + text(req, "hotelid"));
            if (name == "get_sites.php")
            {
                string sites = "<sites>";
                foreach (XmlElement s in d.SelectNodes("site"))
                    sites += "<site><siteid>" + s.GetAttribute("id") + "</siteid><sitename>" + s.GetAttribute("name") + "</sitename></site>";
                return sites + "</sites>";
            }
            if (name == "get_roomtypes.php")
            {
                string rooms = "<roomtypes>";
                foreach (XmlElement r in d.SelectNodes("room"))
                    rooms += "<roomtype><id>" + r.GetAttribute("id") + "</id><description>" + r.GetAttribute("name") + "</description></roomtype>";
                return rooms + "</roomtypes>";
            }
            if (name == "get_bookings.php")
            {
                string from = text(req, "starttime"), to = text(req, "endtime");
                string bookings = "<bookings>";
                foreach (XmlElement b in d.SelectNodes("booking"))
                {
                    string time = text(b, "bookingtime");
                    if (time.CompareTo(from) >= 0 && time.CompareTo(to) <= 0 && !acks.Exists(a => a.StartsWith("ALDEDEX " + aldedexKey(b) + " ")))
                        bookings += b.OuterXml;
                }
                return bookings + "</bookings>";
            }
            if (name == "acknowledge_booking.php")
            {
                string key = text(req, "bookingid") + "|" + text(req, "modifiedid") + "|" + text(req, "cancelledid");
                acks.Add("ALDEDEX " + key + " " + text(req, "acknowledgeid"));
                print("ALDEDEX acknowledged " + key + " pms " + text(req, "acknowledgeid"));
                return "<acknowledgebookingresponse>successful</acknowledgebookingresponse>";
            }
            if (name == "set_allotment.php" || name == "set_rate.php")
            {
                bool rate = name == "set_rate.php";
                XmlNodeList items = all(req, rate ? "rate" : "allotment");
                foreach (XmlNode i in items)
                    if (!hasRoom(d, text(i, "roomtypeid"))) return failed("Unknown room " + text(i, "roomtypeid"));
                foreach (XmlNode i in items)
                {
                    string room = text(i, "roomtypeid");
                    if (rate)
                    {
                        set("ALDEDEX", room, text(i, "ratedate"), text(i, "rateenddate"), "rate", text(i, "roomrate"));
                        set("ALDEDEX", room, text(i, "ratedate"), text(i, "rateenddate"), "minstay", text(i, "minimumnightstay"));
                    }
                    else
                        set("ALDEDEX", room, text(i, "allotmentdate"), text(i, "allotmentenddate"), "count", text(i, "availableallotment"));
                }
                return "<response><status>successful</status></response>";
            }
            return failed("Unknown service " + name);
        }

        /// <summary>A booking is one version: its id with the modified or cancelled id it carries.</summary>
        private static string aldedexKey(XmlElement b)
        {
            string status = text(b, "bookingstatus");
            return text(b, "bookingid") + "|" + (status == "Modified" ? text(b, "modifiedid") : "") + "|" + (status == "Cancelled" ? text(b, "cancelledid") : "");
        }

        private static string failed(string error)
        {
            return "<response><status>failed</status><description><error>" + error + "</error></description></response>";
        }
    }
}
