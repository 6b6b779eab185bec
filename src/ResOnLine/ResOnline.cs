/*
 * Reads the availability file through Put.Availability and writes each room as a RatePackage with
 * one Availability element per date. It then hands the reply to the same report the OTA senders
 * use.
 */
using System.Collections.Generic;

namespace ResOnLine
{
    /// <summary>
    /// Sends availability to RESONLINE: one SOAP UpdateRatePackages request with the count of
    /// each date of each room, posted to the record's putep.
    /// </summary>
    public class ResOnline
    {
        public ResOnline()
        {
        }

        public void send(string availabilityfile)
        {
            // Set first, so that failure lines from read and report name this channel.
            webServices.webService.Source = "RESONLINE";
            List<KeyValuePair<string, Put.Program.dateCollection>> rooms = Put.Availability.read(availabilityfile);
            // read has already logged and reported the unreadable file.
            if (rooms == null) return;
            string[] cred = webServices.g.getCredentials();
            // The credentials go inside the SOAP body and are also passed to request.
            string xml = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<UpdateRatePackages xmlns=\"http://cm.schema.com/direct/2.0/\">" +
                "<Username>" + cred[0] + "</Username><Password>" + cred[1] + "</Password>" +
                "<HotelId>" + webServices.g.getConfigValue("hotel") + "</HotelId><RatePackages>";
            foreach (KeyValuePair<string, Put.Program.dateCollection> room in rooms)
            {
                xml += "<RatePackage RoomId=\"" + room.Key + "\">";
                for (int i = 0; i < room.Value.Count(); i++)
                    xml += "<Availability Date=\"" + room.Value.Item(i).dt.ToString("yyyy-MM-dd") + "\" Count=\"" + room.Value.Item(i).iVal + "\"/>";
                xml += "</RatePackage>";
            }
            xml += "</RatePackages></UpdateRatePackages></soap:Body></soap:Envelope>";
            // report only recognises Success, Error and faultstring elements, so a reply with none
            // of these is recorded as "no answer".
            Put.Availability.report(webServices.webService.request(xml, cred[0], cred[1], webServices.g.getConfigValue("putep"), "put", 0));
        }
    }
}
