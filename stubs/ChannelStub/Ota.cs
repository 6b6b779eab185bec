// SITEMINDER's and LEVART's OTA services, as the stand-in answers them (see Server.cs):
// SITEMINDER in a SOAP envelope with a WS-Security username token, LEVART as plain OTA XML with
// Basic authorization.
using System;
using System.Text;
using System.Xml;

namespace ChannelStub
{
    public partial class Server
    {
        private const string OTA = "http://www.opentravel.org/OTA/2003/05";

        private string ota(string channel, XmlDocument req, string authorization)
        {
            XmlElement d = data(channel.ToLower());
            bool soap = channel == "SITEMINDER";
            XmlNode call = soap ? all(req, "Body")[0].FirstChild : req.DocumentElement;
            string user, password;
            if (soap)
            {
                user = text(req, "Username");
                password = text(req, "Password");
            }
            else
            {
                string[] basic = Encoding.UTF8.GetString(Convert.FromBase64String((authorization ?? "Basic ").Substring(6))).Split(new char[] { ':' }, 2);
                user = basic[0];
                password = basic.Length > 1 ? basic[1] : "";
            }
            string answer;
            if (user != d.GetAttribute("username") || password != d.GetAttribute("password"))
            {
                if (soap)
                    return "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><SOAP-ENV:Fault><faultcode>SOAP-ENV:Client</faultcode><faultstring>Invalid username or password</faultstring></SOAP-ENV:Fault></SOAP-ENV:Body></SOAP-ENV:Envelope>";
                answer = otaError("OTA_ErrorRS", "Invalid username or password");
            }
            else if (call.LocalName == "OTA_HotelAvailNotifRQ")
            {
                string error = null;
                XmlElement messages = (XmlElement)all(call, "AvailStatusMessages")[0];
                if (messages.GetAttribute("HotelCode") != d.GetAttribute("hotel")) error = "Unknown hotel " + messages.GetAttribute("HotelCode");
                foreach (XmlElement c in all(call, "StatusApplicationControl"))
                    if (error == null && !hasRoom(d, c.GetAttribute("InvTypeCode"))) error = "Unknown room " + c.GetAttribute("InvTypeCode");
                if (error != null)
                    answer = otaError("OTA_HotelAvailNotifRS", error);
                else
                {
                    foreach (XmlElement m in all(call, "AvailStatusMessage"))
                    {
                        XmlElement c = (XmlElement)all(m, "StatusApplicationControl")[0];
                        set(channel, c.GetAttribute("InvTypeCode"), c.GetAttribute("Start"), c.GetAttribute("End"), "count", m.GetAttribute("BookingLimit"));
                    }
                    answer = "<OTA_HotelAvailNotifRS xmlns=\"" + OTA + "\"><Success/></OTA_HotelAvailNotifRS>";
                }
            }
            else if (call.LocalName == "OTA_ReadRQ")
            {
                string reservations = "";
                if (((XmlElement)all(call, "HotelReadRequest")[0]).GetAttribute("HotelCode") == d.GetAttribute("hotel"))
                    foreach (XmlElement r in all(d, "HotelReservation"))
                        if (!acknowledged(channel, r)) reservations += r.OuterXml;
                answer = "<OTA_ResRetrieveRS xmlns=\"" + OTA + "\"><Success/><ReservationsList>" + reservations + "</ReservationsList></OTA_ResRetrieveRS>";
            }
            else if (call.LocalName == "OTA_NotifReportRQ")
            {
                string id = ((XmlElement)all(call, "UniqueID")[0]).GetAttribute("ID");
                acks.Add(channel + " " + id);
                print(channel + " acknowledged " + id);
                answer = "<OTA_NotifReportRS xmlns=\"" + OTA + "\"><Success/></OTA_NotifReportRS>";
            }
            else
                answer = otaError("OTA_ErrorRS", "Unknown request " + call.LocalName);
            if (soap)
                return "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>" + answer + "</SOAP-ENV:Body></SOAP-ENV:Envelope>";
            return answer;
        }

        /// <summary>A reservation is acknowledged once one of its UniqueIDs has been.</summary>
        private bool acknowledged(string channel, XmlElement reservation)
        {
            foreach (XmlElement u in reservation.SelectNodes("*[local-name()='UniqueID']"))
                if (acks.Contains(channel + " " + u.GetAttribute("ID"))) return true;
            return false;
        }

        private static string otaError(string root, string error)
        {
            return "<" + root + " xmlns=\"" + OTA + "\"><Errors><Error Type=\"6\" ShortText=\"" + error + "\"/></Errors></" + root + ">";
        }
    }
}
