using System.Collections.Generic;

namespace Put
{
    /// <summary>
    /// Sends availability to LEVART: the bare OTA_HotelAvailNotifRQ posted to the record's putep
    /// (webService.request adds the Basic authorization).
    /// </summary>
    public class Levart
    {
        public Levart()
        {
        }

        public void send(string availabilityfile)
        {
            webServices.webService.Source = "LEVART";
            List<KeyValuePair<string, Program.dateCollection>> rooms = Availability.read(availabilityfile);
            if (rooms == null) return;
            string[] cred = webServices.g.getCredentials();
            Availability.report(webServices.webService.request(Availability.HotelAvailNotifRQ(rooms), cred[0], cred[1], webServices.g.getConfigValue("putep"), "put", 0));
        }
    }
}
