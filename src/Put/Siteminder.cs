using System.Collections.Generic;

namespace Put
{
    /// <summary>
    /// Sends availability to SITEMINDER: the OTA_HotelAvailNotifRQ in a SOAP envelope with a
    /// WS-Security username token, posted to the Siteminder URL of the settings.
    /// </summary>
    public class Siteminder
    {
        public Siteminder()
        {
        }

        public void send(string availabilityfile)
        {
            webServices.webService.Source = "SITEMINDER";
            List<KeyValuePair<string, Program.dateCollection>> rooms = Availability.read(availabilityfile);
            if (rooms == null) return;
            string[] cred = webServices.g.getCredentials();
            // The SOAP envelope and wsse header of webService's Siteminder template, around the
            // availability document.
            string soap = webServices.webService.SiteminderOTA_ReadRQ.Replace("UUUU", cred[0]).Replace("PPPP", cred[1]);
            string xml = soap.Substring(0, soap.IndexOf("<OTA_ReadRQ")) + Availability.HotelAvailNotifRQ(rooms) + soap.Substring(soap.IndexOf("</soap:Body>"));
            Availability.report(webServices.webService.request(xml, cred[0], cred[1], Properties.Settings.Default.Put_soap_SiteminderServiceFactory, "put", 0));
        }
    }
}
