// STAAH's inventory and room-type services, as the stand-in answers them (see Server.cs).
using System;
using System.Xml;

namespace ChannelStub
{
    public partial class Server
    {
        private string staah(XmlDocument req)
        {
            XmlElement d = data("staah");
            string error = null;
            if (text(req, "Username") != d.GetAttribute("username") || text(req, "Password") != d.GetAttribute("password"))
                error = "Invalid username or password";
            else if (req.DocumentElement.Name == "THS_FetchRoomTypeRQ")
            {
                if (text(req, "HotelCode") != d.GetAttribute("hotel")) error = "Unknown hotel";
                else
                {
                    string rooms = "";
                    foreach (XmlElement r in d.SelectNodes("room"))
                        rooms += "<Room><RoomType Id=\"" + r.GetAttribute("id") + "\" Name=\"" + r.GetAttribute("name") + "\"/><RatePlan Id=\"" + r.GetAttribute("rateplan") + "\" Name=\"" + r.GetAttribute("rateplanname") + "\"/></Room>";
                    return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><THS_FetchRoomTypeRS>" + rooms + "</THS_FetchRoomTypeRS>";
                }
            }
            else
            {
                XmlElement inv = (XmlElement)all(req, "Inventories")[0];
                if (inv.GetAttribute("HotelCode") != d.GetAttribute("hotel")) error = "Unknown hotel " + inv.GetAttribute("HotelCode");
                foreach (XmlElement c in all(req, "StatusApplicationControl"))
                    if (error == null && !hasRoom(d, c.GetAttribute("InvCode"))) error = "Unknown room " + c.GetAttribute("InvCode");
                if (error == null)
                {
                    foreach (XmlElement i in all(req, "Inventory"))
                    {
                        XmlElement c = (XmlElement)all(i, "StatusApplicationControl")[0];
                        set("STAAH", c.GetAttribute("InvCode"), c.GetAttribute("Start"), c.GetAttribute("End"), "count", ((XmlElement)all(i, "InvCount")[0]).GetAttribute("Count"));
                    }
                    return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><THS_InvCountNotifRS><OTA_HotelInvCountNotifRS><Success/></OTA_HotelInvCountNotifRS></THS_InvCountNotifRS>";
                }
            }
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><THS_InvCountNotifRS><OTA_ErrorRS TimeStamp=\"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\" ErrorCode=\"401\" ErrorMessage=\"" + error + "\"/></THS_InvCountNotifRS>";
        }
    }
}
