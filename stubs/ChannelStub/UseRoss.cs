// USEROSS's SOAP service, as the stand-in answers it (see Server.cs). Each answer carries the
// result document HTML-encoded in an unprefixed <methodReturn> element.
using System;
using System.Web;
using System.Xml;

namespace ChannelStub
{
    public partial class Server
    {
        private string useross(XmlDocument req)
        {
            XmlElement d = data("useross");
            XmlNode call = all(req, "Body")[0].FirstChild;
            string method = call.LocalName;
            string result;
            if (text(call, "login") != d.GetAttribute("username") || (method != "getChannels" && text(call, "password") != d.GetAttribute("password")))
                result = rossError(1, "Invalid login");
            else if (method == "getMotelId")
                result = "<result><data>" + d.GetAttribute("motel") + "</data></result>";
            else if (method == "getRooms")
            {
                result = "<result><data>";
                foreach (XmlElement r in d.SelectNodes("room"))
                {
                    result += "<item><room_id>" + r.GetAttribute("id") + "</room_id><name>" + r.GetAttribute("name") + "</name>";
                    if (r.GetAttribute("base") == "")
                        result += "<is_derived>0</is_derived><derived_rooms/></item>";
                    else
                        result += "<is_derived>1</is_derived><derived_rooms><item><room_id>" + r.GetAttribute("base") + "</room_id></item></derived_rooms></item>";
                }
                result += "</data></result>";
            }
            else if (method == "getChannels")
            {
                result = "<result><data>";
                foreach (XmlElement c in d.SelectNodes("channel"))
                    result += "<item><channel_id>" + c.GetAttribute("id") + "</channel_id><name>" + c.GetAttribute("name") + "</name></item>";
                result += "</data></result>";
            }
            else if (method == "getBookings" || method == "getCancellations")
            {
                result = "<result><data>";
                foreach (XmlElement b in d.SelectNodes("booking"))
                    if ((text(b, "status") == "cancelled") == (method == "getCancellations"))
                        result += "<item>" + text(b, "id") + "</item>";
                result += "</data></result>";
            }
            else if (method == "getBookingDetails")
            {
                XmlNode b = d.SelectSingleNode("booking[id='" + text(call, "booking_id") + "']");
                result = b == null ? rossError(3, "Unknown booking " + text(call, "booking_id")) : "<result><data>" + b.InnerXml + "</data></result>";
            }
            else if (method == "setAllotments")
            {
                string room = text(call, "room_id");
                if (!hasRoom(d, room))
                    result = rossError(2, "Unknown room id " + room);
                else
                {
                    // One value a day from start_date to end_date; the last value holds for the
                    // days past the end of the list.
                    XmlNodeList v = all(call, "item");
                    DateTime day = DateTime.Parse(text(call, "start_date"));
                    for (int i = 0; day <= DateTime.Parse(text(call, "end_date")); i++, day = day.AddDays(1))
                        set("USEROSS", room, day.ToString("yyyy-MM-dd"), "", "count", v[Math.Min(i, v.Count - 1)].InnerText);
                    result = "<result><error><code>0</code><description>OK</description></error></result>";
                }
            }
            else
                result = rossError(4, "Unknown method " + method);
            return "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><ns1:" + method + "Response xmlns:ns1=\"urn:useross\"><" + method + "Return>" +
                HttpUtility.HtmlEncode(result) + "</" + method + "Return></ns1:" + method + "Response></SOAP-ENV:Body></SOAP-ENV:Envelope>";
        }

        private static string rossError(int code, string description)
        {
            return "<result><error><code>" + code + "</code><description>" + description + "</description></error></result>";
        }
    }
}
