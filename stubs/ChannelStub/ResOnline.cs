// RESONLINE's inventory service (UpdateRatePackages), as the stand-in answers it (see Server.cs).
using System.Xml;

namespace ChannelStub
{
    public partial class Server
    {
        private string resonline(XmlDocument req, string soapAction)
        {
            XmlElement d = data("resonline");
            XmlNode call = all(req, "Body")[0].FirstChild;
            string error = null;
            if (soapAction != "http://cm.schema.com/direct/2.0/InventoryService/" + call.LocalName) error = "SOAPAction " + soapAction + " does not match " + call.LocalName;
            else if (call.LocalName != "UpdateRatePackages") error = "Unknown operation " + call.LocalName;
            else if (text(call, "Username") != d.GetAttribute("username") || text(call, "Password") != d.GetAttribute("password")) error = "Invalid username or password";
            else if (text(call, "HotelId") != d.GetAttribute("hotel")) error = "Unknown hotel " + text(call, "HotelId");
            foreach (XmlElement p in all(call, "RatePackage"))
                if (error == null && !hasRoom(d, p.GetAttribute("RoomId"))) error = "Unknown room " + p.GetAttribute("RoomId");
            string result = "<Errors><Error ShortText=\"" + error + "\"/></Errors>";
            if (error == null)
            {
                foreach (XmlElement p in all(call, "RatePackage"))
                    foreach (XmlElement a in all(p, "Availability"))
                        set("RESONLINE", p.GetAttribute("RoomId"), a.GetAttribute("Date"), "", "count", a.GetAttribute("Count"));
                result = "<Success/>";
            }
            return "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><UpdateRatePackagesResponse xmlns=\"http://cm.schema.com/direct/2.0/\">" + result + "</UpdateRatePackagesResponse></soap:Body></soap:Envelope>";
        }
    }
}
