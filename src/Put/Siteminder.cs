namespace Put
{
    /// <summary>
    /// Sends availability to SITEMINDER: the OTA_HotelAvailNotifRQ in a SOAP envelope with a
    /// WS-Security username token, posted to the Siteminder URL of the settings.
    /// </summary>
    public class Siteminder
    {
        private static string envelope = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"> " +
"<soap:Header> " +
"<wsse:Security soap:mustUnderstand=\"1\" xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\"> " +
"<wsse:UsernameToken> " +
"<wsse:Username>UUUU</wsse:Username> " +
" <wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText\">PPPP</wsse:Password> " +
"</wsse:UsernameToken> " +
"</wsse:Security> " +
"</soap:Header> " +
"<soap:Body> BBBB</soap:Body> " +
"</soap:Envelope> ";

        public Siteminder()
        {
        }

        public void send(string availabilityfile)
        {
            webServices.webService.Source = "SITEMINDER";
            var rooms = Availability.read(availabilityfile);
            if (rooms == null) return;
            string[] cred = webServices.g.getCredentials();
            string xml = envelope.Replace("UUUU", cred[0]).Replace("PPPP", cred[1]).Replace("BBBB", Availability.HotelAvailNotifRQ(rooms));
            Availability.report(webServices.webService.request(xml, cred[0], cred[1], Properties.Settings.Default.Put_soap_SiteminderServiceFactory, "put", 0));
        }
    }
}
