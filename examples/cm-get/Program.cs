/*
 * Reads key=value arguments and sets up the shared webServices state for the chosen cm.ini record.
 * It then runs one command through the class that serves that record's channel. The order matters:
 * process is set before new_init, currentCM is fixed before init, and cm is looked up only after
 * init. A pairing of command and channel with no handler is logged as an error and ends the
 * process with exit code 1.
 */
using System;
using System.Xml;

namespace CmGet
{
    /// <summary>
    /// The library calls that cm-put never makes: cm-get [path=...] [cm=N] bookings | channels |
    /// rooms=file | rates=file, run against the channel named by the record's cm.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string sPath = webServices.g.getExecutablePath();
            string sCM = "1";
            string command = "", file = "";
            for (int i = 0; i < args.Length; i++)
            {
                // Each argument is lowercased before splitting, so paths and file names arrive in
                // lower case. A value holding a second '=' keeps only the part before it, so
                // rates=a=b gives file a. Any key other than path or cm becomes the command, and
                // the last such argument wins.
                string[] parms = args[i].ToLower().Split('=');
                if (parms[0] == "path") sPath = parms[1];
                else if (parms[0] == "cm") sCM = parms[1];
                else
                {
                    command = parms[0];
                    if (parms.Length > 1) file = parms[1];
                }
            }
            // Later file names are joined straight onto the path, so it must end in a backslash.
            if (!sPath.EndsWith("\\")) sPath += "\\";
            webServices.webService.process = "cm-get";
            webServices.webService.new_init(sPath);
            // cm counts records from 1 on the command line, while currentCM is a 0-based index:
            // cm=2 selects record 1, and a cm that is not a number falls back to the first record.
            if (!int.TryParse(sCM, out webServices.g.currentCM)) webServices.g.currentCM = 1;
            webServices.g.currentCM--;
            webServices.webService.init("cm-get.txt", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), "cm-config.xml");
            webServices.g.filepath = sPath;

            // getConfigValue gives *** when the record has no cm key, which matches no branch
            // below and ends in the error exit.
            string cm = webServices.g.getConfigValue("cm").ToUpper();
            webServices.g.WriteLog("cm-get " + command + " cm = " + cm);
            if (command == "bookings" && (cm == "SITEMINDER" || cm == "LEVART"))
            {
                webServices.webService.Source = cm;
                string[] cred = webServices.g.getCredentials();
                XmlDocument doc = webServices.webService.OTA_ReadRQ(webServices.g.getConfigValue("hotel"), cred[0], cred[1], webServices.g.getConfigValue("getep"));
                webServices.webService.OTA_ResRetrieveRS(doc, true);
            }
            else if (command == "bookings" && cm == "USEROSS") new UseROSS.UseROSS().downloadBookings();
            else if (command == "bookings" && cm == "ALDEDEX") new Aldedex.Aldedex().downloadBookings(null, true);
            else if (command == "channels" && cm == "USEROSS") new UseROSS.UseROSS().getStatic();
            else if (command == "channels" && cm == "ALDEDEX") new Aldedex.Aldedex().getStatic();
            else if (command == "rooms" && cm == "USEROSS") new UseROSS.UseROSS().getRoomCodes(file);
            else if (command == "rooms" && cm == "ALDEDEX") new Aldedex.Aldedex().getRoomCodes(file);
            else if (command == "rooms" && cm == "STAAH") new STAAH.STAAHInterface().getStatic(file);
            else if (command == "rates" && cm == "ALDEDEX") new Aldedex.Aldedex().sendRate(file);
            else
            {
                // The negative code marks the run as failed, and the true flag also echoes the
                // line to the console.
                webServices.g.WriteLog("cm-get: nothing to do for " + command + " with cm " + cm, -1, true);
                Environment.Exit(1);
            }
        }
    }
}
