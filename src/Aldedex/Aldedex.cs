using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Data.OleDb;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;
using System.Reflection;

namespace Aldedex
{
    public class Aldedex
    {
        public string xmlFile;
        public string lastDate;
        private bool useReservationList = false;
        public static ResvData resvData;
        private string XMLfilename;

        private class requestRate
        {
            public string username;
            public string password;
            public string HotelCode;
            public string HotelName;
            public roomTypes[] rooms;
            public int roomCount;
            public requestRate()
            {
                rooms = new roomTypes[730];
                roomCount = 0;
            }
            public roomTypes roomadd(string invcode)
            {
                rooms[roomCount] = new roomTypes();
                rooms[roomCount].InvCode = invcode;
                roomCount++;
                return rooms[roomCount - 1];
            }
            public bool toXML()
            {
                webServices.webService.Source = "ALDEDEX";
                string[] parameters = new string[7];

                XmlDocument xmlRes = null;
                string strXML;
                parameters[3] = webServices.g.getConfigValue("hotel");
                for (int j = 0; j < roomCount; j++)
                {
                    int k = 0;
                    if (rooms[j].Count > 1)
                    {
                        do
                        {
                            if (rooms[j].avail[k].Count == rooms[j].avail[k + 1].Count &&
                                rooms[j].avail[k].MinStay == rooms[j].avail[k + 1].MinStay &&
                                rooms[j].avail[k].FinishDate.AddDays(1) == rooms[j].avail[k + 1].StartDate)
                            {
                                rooms[j].avail[k].FinishDate = rooms[j].avail[k + 1].FinishDate;
                                for (int i = k + 1; i < rooms[j].Count - 1; i++)
                                {
                                    rooms[j].avail[i].Count = rooms[j].avail[i + 1].Count;
                                    rooms[j].avail[i].MinStay = rooms[j].avail[i + 1].MinStay;
                                    rooms[j].avail[i].StartDate = rooms[j].avail[i + 1].StartDate;
                                    rooms[j].avail[i].FinishDate = rooms[j].avail[i + 1].FinishDate;
                                }
                                rooms[j].Count--;
                            }
                            else
                                k++;
                        } while (k < rooms[j].Count - 1);
                    }

                }
                bool sent = true;
                for (int j = 0; j < roomCount; j++)
                {
                    strXML = "<setrate> " +

"\n   <usertoken> " +
"\n      <pmsid>PMS_ID</pmsid> " +
"\n      <pmspassword>PMS_PASSWORD</pmspassword> " +
"\n\t\t<hotelid>HHHHHH</hotelid>               " +
"\n   </usertoken>";

                    webServices.g.WriteLog("ALDEDEX: sending roomid [" + rooms[j].InvCode + "], records=" + rooms[j].Count);
                    for (int i = 0; i < rooms[j].Count; i++)
                    {
                        strXML += "<rate> " +
"\n<roomtypeid>" + rooms[j].InvCode + "</roomtypeid>                 " +
"\n";
                        strXML += "<ratedate>" + rooms[j].avail[i].StartDate.ToString("yyyy-MM-dd") + "</ratedate>    " +
"\n";
                        if (rooms[j].avail[i].StartDate.ToString("yyyy-MM-dd").CompareTo(rooms[j].avail[i].FinishDate.ToString("yyyy-MM-dd")) != 0)
                            strXML += "<rateenddate>" + rooms[j].avail[i].FinishDate.ToString("yyyy-MM-dd") + "</rateenddate>    " +
"\n";
                        strXML +=
"<roomrate>" + rooms[j].avail[i].Count.ToString() + "</roomrate>  " +
"\n<minimumnightstay>" + rooms[j].avail[i].MinStay.ToString() + "</minimumnightstay>        " +
"\n</rate> " +
"\n";

                    }
                    strXML += "</setrate>";

                    xmlRes = sendMessage(strXML, parameters, "set_rate.php");
                    if (xmlRes == null)
                    {
                        webServices.g.WriteLog("ALDEDEX Error setting rates " + rooms[j].InvCode, -17);
                        sent = false;
                        continue;
                    }
                    System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(response));
                    System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(new StringReader(xmlRes.OuterXml));
                    response msg = (response)xmlSer.Deserialize(xmlReader);
                    if (msg.status == "failed")
                    {
                        webServices.g.WriteLog("ALDEDEX remote server reports error: " + msg.description[0].error + " room " + rooms[j].InvCode, -19);
                        sent = false;
                        continue;
                    }

                    webServices.g.WriteLog("ALDEDEX successfully uploaded availability " + rooms[j].InvCode);
                }
                return sent;
            }
        }
        private class request
        {
            public string username;
            public string password;
            public string HotelCode;
            public string HotelName;
            public roomTypes[] rooms;
            public int roomCount;
            public request()
            {
                rooms = new roomTypes[730];
                roomCount = 0;
            }
            public roomTypes roomadd(string invcode)
            {
                rooms[roomCount] = new roomTypes();
                rooms[roomCount].InvCode = invcode;
                roomCount++;
                return rooms[roomCount - 1];
            }
            public bool toXML()
            {
                webServices.webService.Source = "ALDEDEX";

                string[] parameters = new string[7];

                XmlDocument xmlRes = null;
                string strXML;
                parameters[3] = webServices.g.getConfigValue("hotel");
                for (int j = 0; j < roomCount; j++)
                {
                    int k = 0;
                    if (rooms[j].Count > 5)
                    {
                        do
                        {
                            if (rooms[j].avail[k].Count == rooms[j].avail[k + 1].Count &&
                                rooms[j].avail[k].FinishDate.AddDays(1) == rooms[j].avail[k + 1].StartDate)
                            {
                                rooms[j].avail[k].FinishDate = rooms[j].avail[k + 1].FinishDate;
                                for (int i = k + 1; i < rooms[j].Count - 1; i++)
                                {
                                    rooms[j].avail[i].Count = rooms[j].avail[i + 1].Count;
                                    rooms[j].avail[i].StartDate = rooms[j].avail[i + 1].StartDate;
                                    rooms[j].avail[i].FinishDate = rooms[j].avail[i + 1].FinishDate;
                                }
                                rooms[j].Count--;
                            }
                            else
                                k++;
                        } while (k < rooms[j].Count - 1);
                    }

                }
                strXML = "<setallotment> " +

"\n   <usertoken> " +
"\n      <pmsid>PMS_ID</pmsid> " +
"\n      <pmspassword>PMS_PASSWORD</pmspassword> " +
"\n\t\t<hotelid>HHHHHH</hotelid>               " +
"\n   </usertoken>";

                for (int j = 0; j < roomCount; j++)
                {
                    webServices.g.WriteLog("ALDEDEX: sending roomid [" + rooms[j].InvCode + "], records=" + rooms[j].Count);
                    for (int i = 0; i < rooms[j].Count; i++)
                    {
                        strXML += "<allotment> " +
"\n<roomtypeid>" + rooms[j].InvCode + "</roomtypeid>                 " +
"\n";
                        strXML += "<allotmentdate>" + rooms[j].avail[i].StartDate.ToString("yyyy-MM-dd") + "</allotmentdate>    " +
"\n";
                        if (rooms[j].avail[i].StartDate.ToString("yyyy-MM-dd").CompareTo(rooms[j].avail[i].FinishDate.ToString("yyyy-MM-dd")) != 0)
                            strXML += "<allotmentenddate>" + rooms[j].avail[i].FinishDate.ToString("yyyy-MM-dd") + "</allotmentenddate>    " +
"\n";
                        strXML +=
"<availableallotment>" + rooms[j].avail[i].Count.ToString() + "</availableallotment>  " +
"\n<stopsell>false</stopsell>                   " +
"\n</allotment> " +
"\n";

                    }

                }
                strXML += "</setallotment>";

                xmlRes = sendMessage(strXML, parameters, "set_allotment.php");
                if (xmlRes == null)
                {
                    webServices.g.WriteLog("ALDEDEX Error retrieving allotments", -17);
                    return false;

                }
                System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(response));
                System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(new StringReader(xmlRes.OuterXml));
                response msg = (response)xmlSer.Deserialize(xmlReader);
                if (msg.status == "failed")
                {
                    webServices.g.WriteLog("ALDEDEX remote server reports error: " + msg.description[0].error, -108);
                    return false;
                }
                webServices.g.WriteLog("ALDEDEX successfully uploaded availability");
                return true;

            }
        }
        public class roomTypes
        {
            public availability[] avail;
            public int Count;
            public string InvCode;
            public roomTypes()
            {
                avail = new availability[730];
                Count = 0;
            }
            public int add()
            {
                avail[Count] = new availability();
                Count++;
                return Count - 1;
            }
        }
        public class availability
        {
            public DateTime StartDate;
            public DateTime FinishDate;
            public int Count;
            public int MinStay = 1;
            public availability()
            {
                Count = 0;
            }
        }
        private Dictionary<string, string> resv = new Dictionary<string, string>();
        public class dateItem
        {
            public System.DateTime dt;
            public int iVal;
            public dateItem()
            {
                dt = new DateTime();
                iVal = 0;
            }
        }
        public class roomDescription
        {
            public int ID;
            public string name;
            public int baseID;
            public roomDescription(int _id, string _name, int _baseID)
            {
                ID = _id;
                name = _name;
                baseID = _baseID;
            }
        }
        private Dictionary<int, roomDescription> d;
        public class dateCollection
        {
            public DateTime StartDate;
            public DateTime FinishDate;
            private System.Collections.ArrayList a;
            public dateCollection()
            {
                a = new System.Collections.ArrayList();
            }

            public void AddRange(DateTime sd, DateTime fd, int count)
            {
                for (DateTime dt = sd; dt.CompareTo(fd) <= 0; dt = dt.AddDays(1))
                    Add(dt, count);
            }
            public void Add(DateTime dt, int count)
            {

                dateItem di = new dateItem();
                di.dt = dt;
                di.iVal = count;
                if (a.Count == 0)
                {
                    a.Add(di);
                    StartDate = dt;
                    FinishDate = dt;
                }
                else
                {
                    if (dt.CompareTo(((dateItem)a[0]).dt) < 0)
                    {
                        a.Insert(0, di);
                        StartDate = dt;
                    }
                    else if (dt.CompareTo(((dateItem)a[a.Count - 1]).dt) > 0)
                    {
                        a.Insert(a.Count, di);
                        FinishDate = dt;

                    }
                    else
                    {
                        for (int j = 0; j < a.Count; j++)
                        {
                            if (dt.CompareTo(((dateItem)a[j]).dt) == 0)
                            {
                                ((dateItem)a[j]).dt = dt;
                                ((dateItem)a[j]).iVal = count;
                                break;
                            }
                            else if (dt.CompareTo(((dateItem)a[j]).dt) < 0)
                            {
                                a.Insert(j, di);
                                break;
                            }
                        }
                    }

                }

            }
            public dateItem Find(DateTime dt)
            {
                for (int i = 0; i < a.Count; i++)
                {
                    if (dt.CompareTo(((dateItem)a[i]).dt) == 0)
                        return (dateItem)a[i];
                }
                return (dateItem)a[0];
            }
            public int Count()
            {
                return a.Count;
            }
            public dateItem Item(int i)
            {
                return (dateItem)a[i];
            }
            public dateItem Last()
            {
                return (dateItem)a[a.Count - 1];
            }

        }
        public class Rooms
        {
            public System.DateTime startDate;
            public System.DateTime finishDate;
            public string roomCount;
            public string adults;
            public string children;
            public int roomid;

            List<List<string>> dayRates;

            public Rooms()
            {
                dayRates = new List<List<string>>();
            }

            public void addDayRate(System.DateTime day, double rate)
            {
                List<string> dayRate = new List<string>();
                dayRate.Add(day.ToString("yyyy-MM-dd"));
                dayRate.Add(rate.ToString());
                dayRates.Add(dayRate);
            }
            public string getDayRate(int i)
            {
                List<string> dayRate = dayRates[i];
                return "rate amount " + dayRate[0] + "=" + dayRate[1];
            }

            public int getDayRateLength()
            {
                return dayRates.Count;
            }
        }
        public void getStatic()
        {
            string[] param = new string[7];
            webServices.webService.Source = "ALDEDEX";
            param[3] = webServices.g.getConfigValue("hotel");

            XmlDocument xmlRes = sendMessage(getChannels, param, "get_sites.php");
            if (xmlRes == null)
            {
                webServices.g.WriteLog("ALDEDEX Error retrieving channels", -17);
                return;
            }
            System.Xml.Serialization.XmlSerializer xmlSer = null;
            System.Xml.XmlReader xmlReader = null;

            if (xmlRes.DocumentElement.Name == "response")
            {
                xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(response));
                xmlReader = System.Xml.XmlReader.Create(new StringReader(xmlRes.OuterXml));
                response errmsg = (response)xmlSer.Deserialize(xmlReader);
                webServices.g.WriteLog("ALDEDEX remote server reports error: " + errmsg.description[0].error,-18);
            }
            else
            {
                xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(sites));
                xmlReader = System.Xml.XmlReader.Create(new StringReader(xmlRes.OuterXml));

                sites siteList = (sites)xmlSer.Deserialize(xmlReader);
                System.IO.FileInfo oInfo = new System.IO.FileInfo(webServices.webService.folder + "\\cm-get-codes.csv");
                System.IO.TextWriter oWrite = oInfo.CreateText();
                           System.IO.StreamWriter s = new System.IO.StreamWriter(new FileStream(webServices.g.filepath + "channels.csv", FileMode.Create));
            
                foreach (sitesSite site in siteList.site)
                {
                    string id = site.siteid;
                    string channel = site.sitename;
                    string description = channel;
                    s.WriteLine(id + ",\"" + channel + "\",\"" + description + "\"");

                }
                s.Close();
                oWrite.Close();

            }
            return;
        }
        public void getRoomCodes(string output)
        {
            webServices.webService.Source = "ALDEDEX";
            string[] param = new string[7];
            param[3] = webServices.g.getConfigValue("hotel");

            XmlDocument xmlRes = sendMessage(getrooms, param, "get_roomtypes.php");
            if (xmlRes == null)
            {
                webServices.g.WriteLog("ALDEDEX Error retrieving rooms", -17);
                return;
            }
            System.Xml.Serialization.XmlSerializer xmlSer = null;
            System.Xml.XmlReader xmlReader = null;

            if (xmlRes.DocumentElement.Name == "response")
            {
                xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(response));
                xmlReader = System.Xml.XmlReader.Create(new StringReader(xmlRes.OuterXml));
                response errmsg = (response)xmlSer.Deserialize(xmlReader);
                webServices.g.WriteLog("ALDEDEX remote server reports error: " + errmsg.description[0].error,-18);
            }
            else
            {
                xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(roomtypes));
                xmlReader = System.Xml.XmlReader.Create(new StringReader(xmlRes.OuterXml));

                roomtypes rooms = (roomtypes)xmlSer.Deserialize(xmlReader);
                System.IO.FileInfo oInfo = new System.IO.FileInfo(output);
                System.IO.TextWriter oWrite = oInfo.CreateText();
                if (rooms.roomtype == null)
                {
                    webServices.g.WriteLog("Error no Rooms found", -19);
                    oWrite.Close();
                    return;
                }
                foreach (roomtypesRoomtype r in rooms.roomtype)
                {
                    oWrite.WriteLine(r.id+ "," + r.description);
                    webServices.g.WriteLog(r.id + "," + r.description);
                }
                oWrite.Close();

            }
            return;

        }
        public void downloadBookings(string filename,bool doReply)
        {
            webServices.webService.Source = "ALDEDEX";
            string[] param = new string[7];
            param[3] = webServices.g.getConfigValue("hotel");

            System.Xml.XmlDocument xmlDoc;
            lastDate = webServices.g.getConfigValue("lastcheck");
            if (lastDate.StartsWith("*"))
            {
                lastDate = DateTime.Now.AddDays(-4).ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (lastDate.CompareTo(DateTime.Now.AddDays(-4).ToString("yyyy-MM-dd HH:mm:ss")) < 0)
            {
                lastDate = DateTime.Now.AddDays(-4).ToString("yyyy-MM-dd HH:mm:ss");

            }
            param[4] = lastDate;
            param[5] = DateTime.Now.AddHours(12).ToString("yyyy-MM-dd HH:mm:ss");

            xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.XmlResolver = null;
            if (filename == null)
            {
                xmlDoc = sendMessage(getbookings, param, "get_bookings.php");
                if (xmlDoc == null)
                {
                    webServices.g.WriteLog("ALDEDEX Error retrieving reservation list", -17);
                    return;
                }
            }
            else
                xmlDoc.Load(filename);
            System.Xml.Serialization.XmlSerializer xmlSer = null;
            System.Xml.XmlReader msgReader = null;
            if (xmlDoc.DocumentElement.Name == "response")
            {
                xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(response));
                msgReader = System.Xml.XmlReader.Create(new StringReader(xmlDoc.OuterXml));
                response msg = (response)xmlSer.Deserialize(msgReader);
                webServices.g.WriteLog("ALDEDEX remote server reports error: " + msg.description[0].error,-20);
            }
            else
            {
                xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(bookings));
                msgReader = System.Xml.XmlReader.Create(new StringReader(xmlDoc.OuterXml));
                bookings list = (bookings)xmlSer.Deserialize(msgReader);
                XMLfilename = webServices.webService.xmlFile;

                bool processed = false;
                if (list.booking == null)
                {
                    webServices.g.WriteLog("ALDEDEX no new bookings");
                    return;
                }
                foreach (bookingsBooking resv in list.booking)
                {
                    resvData = outputReservation(resv, xmlDoc);

                    if (resvData.bookingID != "ERROR" && doReply)
                    {
                        processed = true;
                        XmlDocument xmlRes = sendMessage(acknowledgeBooking, param, "acknowledge_booking.php");
                        if (xmlRes != null)
                        {
                            if (xmlRes.DocumentElement.InnerText != "successful")
                                webServices.g.WriteLog("Aldedex error sending ack: " + xmlRes.DocumentElement.InnerText, -101);
                            else
                                webServices.g.WriteLog("Aldedex booking ackd: " + xmlRes.DocumentElement.InnerText);
                        }

                    }
                }
                if (processed)
                {
                    string ID = webServices.g.GetID(false);
                    System.IO.TextWriter w = new StreamWriter(webServices.g.filepath + "interface\\tmp-in-" +
                        "cm-get" + "-" + ID + ".txt");
                    w.Write(Convert.ToInt32(ID).ToString("000000000") + " " + DateTime.Now.ToString("dd/MM/yy  HH:mm:ss  ") + "" + "cm-get" + "    file rx   ");
                    for (int i = 0; i < 250; i++)
                        w.Write(" ");
                    w.WriteLine();
                    w.Close();
                    System.IO.File.Move(webServices.g.filepath + "interface\\tmp-in-" +
                        "cm-get" + "-" + ID + ".txt", webServices.g.filepath + "interface\\in-" +
                        "cm-get" + "-" + ID + ".txt");
                }

                webServices.g.setConfigValue("lastcheck", lastDate);
            }
            return;
        }
        public ResvData outputReservation(bookingsBooking x, System.Xml.XmlDocument xmlDoc)
        {
            string ID = webServices.g.GetNextID();
            System.IO.TextWriter w = null;
            string reference = "";
            try
            {
                reference = x.sitereference;
            }
            catch
            {
                webServices.g.WriteLog("Get ALDEDEX Error extracting ID", -31);
                return new ResvData("ERROR", "ERROR", "", "", "");
            }
            if (reference == "")
            {
                try
                {
                    reference = x.bookingid;
                }
                catch
                {
                    webServices.g.WriteLog("Get ALDEDEX Error extracting ID", -31);
                    return new ResvData("ERROR", "ERROR", "", "", "");
                }
            }
            string modType = "Confirmed";
            try
            {
                modType = x.bookingstatus;
            }
            catch
            {
            }
            string bookingID = "";
            try
            {
                bookingID = x.bookingid;
            }
            catch
            {
            }
            try
            {
                w = new StreamWriter(webServices.webService.folder + "\\booking-" +
                    ID + ".txt");
            }
            catch
            {

                webServices.g.WriteLog("cm-get::ALDEDEX Error opening booking file", -32);
                return new ResvData("ERROR", "ERROR", "", "", "");
            }
            w.WriteLine("channel manager=ALDEDEX");
            w.WriteLine("file create date=" + DateTime.Now.ToString("yyyy-MM-dd"));
            w.WriteLine("file create time=" + DateTime.Now.ToString("HH:mm:ss"));
            System.IO.StreamWriter resvLog = new StreamWriter(new FileStream(webServices.g.filepath + "log\\cm-resv.txt", FileMode.Append));
            resvLog.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + bookingID + " " + modType + " ");
            resvLog.Write(" " + x.bookingtime);
            if (x.bookingtime.CompareTo(lastDate) > 0)
                lastDate = x.bookingtime;
            w.WriteLine("id=" + bookingID);
            w.WriteLine("cm-get version=" + Assembly.GetExecutingAssembly().GetName().Version.ToString());
            w.WriteLine("tx file name=" + XMLfilename);
            w.WriteLine("reference=" + reference);
            string pmsReference = "satin" + ID;
            w.WriteLine("pms reference=" + pmsReference);

            if (modType == "Cancelled")
            {
                w.WriteLine("action=cancel");
                webServices.g.WriteLog("Cancelled booking " + ID + " ID = " + reference);
                w.Close();
                resvLog.Close();
                webServices.g.UploadFile(webServices.webService.folder + "\\booking-" +
                                    ID + ".txt");

                return new ResvData(reference, x.bookingid, ID, "", x.cancelledid);
            }
            else if (modType == "Modified" || modType == "Reinstated")
            {
                w.WriteLine("action=modify");
                webServices.g.WriteLog("Modified booking " + ID + " ID = " + reference);
            }
            else
            {
                w.WriteLine("action=new");
                webServices.g.WriteLog("New booking " + ID + " ID = " + reference);
            }
            try
            {
                w.WriteLine("booking source=" + x.siteid);
                w.WriteLine("channel code=" + x.siteid);
            }
            catch (System.Exception er)
            {
                webServices.g.WriteLog("cm-get::ALDEDEX Error extracting source", -35);
            }
            string tmp = null;
            resvLog.Write(" " + reference);
            try
            {

                w.WriteLine("first name=" + HttpUtility.HtmlDecode(x.guestfirstname));
                w.WriteLine("surname=" + HttpUtility.HtmlDecode(x.guestlastname));
                resvLog.Write(" " + x.guestlastname);
            }
            catch (System.Exception er)
            {
                webServices.g.WriteLog("cm-get::ALDEDEX Error getting booking name", -31);
            }
            double total = 0;
            try
            {
                w.WriteLine("total=" + x.totalcost);
                total = double.Parse(x.totalcost);
            }
            catch (System.Exception er)
            {
                webServices.g.WriteLog("cm-get::ALDEDEX Error extracting total", -33);
                w.Close();
                resvLog.Close();
                return new ResvData("ERROR", "ERROR", "", "", "");
            }
            tmp = x.arrivaltime;
            if (tmp != null)
                w.WriteLine("arrival time=" + tmp);
            tmp = x.guestphone;
            if (tmp != null)
                w.WriteLine("home phone #=" + tmp);
            tmp = x.guestemail;
            if (tmp != null)
                w.WriteLine("email=" + tmp);
            if (x.guestaddress != null && x.guestaddress.Length > 0)
            {
                bookingsBookingGuestaddress[] guestAddress = x.guestaddress;
                if (guestAddress[0].address.Length > 0)
                    w.WriteLine("address 1=" + HttpUtility.HtmlDecode(guestAddress[0].address));
                if (guestAddress[0].city.Length > 0)
                    w.WriteLine("suburb=" + guestAddress[0].city);
                if (guestAddress[0].state.Length > 0)
                    w.WriteLine("state=" + guestAddress[0].state);
                if (guestAddress[0].postcode.Length > 0)
                    w.WriteLine("postcode=" + guestAddress[0].postcode);

            }
            if (x.creditcard != null && x.creditcard.Length > 0)
            {
                bookingsBookingCreditcard card = x.creditcard[0];
                if (card.cardtype.Length > 0)
                    w.WriteLine("payment method=" + card.cardtype);
                if (card.cardnumber.Length > 0)
                    w.WriteLine("card #=" + card.cardnumber);
                if (card.expiredate.Length > 0)
                {
                    try
                    {
                        w.WriteLine("card expiry date=" + card.expiredate.Substring(3, 4) + "/" + card.expiredate.Substring(0, 2) + "/01");
                    }
                    catch { }
                }
                if (card.holdername.Length > 0)
                    w.WriteLine("cardholder name=" + HttpUtility.HtmlDecode(card.holdername));
                if (card.limitamount.Length > 0)
                    w.WriteLine("card limit=" + card.limitamount);


            }
            List<Rooms> rooms = new List<Rooms>();

            foreach (bookingsBookingRoom b in x.rooms)
            {
                int z = 0;
                while (z < b.roomstays.Length)
                {
                    Rooms room = new Rooms();
                    int.TryParse(b.roomid, out room.roomid);
                    DateTime.TryParse(b.roomstays[z].date, out room.startDate);

                    room.finishDate = room.startDate.AddDays(1);
                    room.adults = b.roomstays[z].adultcount;
                    room.children = b.roomstays[z].childcount;
                    room.roomCount = b.roomstays[z].roomquantity;

                    double tcost = 0;
                    double.TryParse(b.roomstays[z].totalcost, out tcost);
                    room.addDayRate(room.startDate, tcost / double.Parse(room.roomCount));

                    z++;
                    while (z < b.roomstays.Length)
                    {
                        if (room.adults != b.roomstays[z].adultcount ||
                            room.children != b.roomstays[z].childcount ||
                            room.roomCount != b.roomstays[z].roomquantity)
                        {
                            break;
                        }
                        DateTime.TryParse(b.roomstays[z].date, out room.finishDate);
                        double.TryParse(b.roomstays[z].totalcost, out tcost);
                        room.addDayRate(room.finishDate, tcost / double.Parse(room.roomCount));
                        room.finishDate = room.finishDate.AddDays(1);

                        z++;
                    }
                    rooms.Add(room);
                }
            }

            for (int i = 0; i < rooms.Count; i++)
            {
                for (int j = 0; j < int.Parse(rooms[i].roomCount); j++)
                {
                    int adults = int.Parse(rooms[i].adults) / int.Parse(rooms[i].roomCount);
                    int adultR = int.Parse(rooms[i].adults) % int.Parse(rooms[i].roomCount);
                    int children = int.Parse(rooms[i].children) / int.Parse(rooms[i].roomCount);
                    int childrenR = int.Parse(rooms[i].children) % int.Parse(rooms[i].roomCount);
                    if (j == 0)
                    {
                        adults += adultR;
                        children += childrenR;
                    }
                    w.WriteLine("[room type]");
                    w.WriteLine("arrive=" + rooms[i].startDate.ToString("yyyy-MM-dd"));
                    resvLog.Write(" " + rooms[i].startDate.ToString("yyyy-MM-dd"));
                    w.WriteLine("depart=" + rooms[i].finishDate.ToString("yyyy-MM-dd"));
                    w.WriteLine("room type=" + rooms[i].roomid.ToString());
                    w.WriteLine("room count=1");
                    w.WriteLine("adults=" + adults);
                    w.WriteLine("children=" + children);
                    for (int k = 0; k < rooms[i].getDayRateLength(); k++)
                        w.WriteLine(rooms[i].getDayRate(k));
                }
            }

            if (x.specialrequest != null)
            {
                webServices.webService.writeNotes(w, HttpUtility.HtmlDecode(x.specialrequest));
            }

            resvLog.WriteLine();
            resvLog.Close();

            w.WriteLine("[end]");
            w.WriteLine();
            w.WriteLine();
            w.WriteLine();
            w.WriteLine(xmlDoc.OuterXml);
            w.Close();
            webServices.g.UploadFile(webServices.webService.folder + "\\booking-" +
                                ID + ".txt");
            return new ResvData(reference, x.bookingid, ID, (modType == "Modified") ? x.modifiedid : "", "");
        }
        public static XmlDocument sendMessage(string strXML, string[] parameters, string returnName)
        {
            strXML = strXML.Replace("BBBBBB", resvData.bookingID);
            strXML = strXML.Replace("CCCCCC", resvData.cancelID);
            strXML = strXML.Replace("MMMMMM", resvData.modifyID);
            strXML = strXML.Replace("PPPPPP", resvData.PMSID);
            strXML = strXML.Replace("TTTTTT", System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
            strXML = strXML.Replace("HHHHHH", parameters[3]);
            strXML = strXML.Replace("SSSSSS", parameters[4]);
            strXML = strXML.Replace("FFFFFF", parameters[5]);

            XmlDocument rst = webServices.webService.request(strXML, parameters[1], parameters[2],webServices.g.getConfigValue("getep")  + returnName, returnName, 0);
            if (rst.DocumentElement.Name == "Errors")
                return null;
            else
                return rst;
        }

        public Aldedex()
        {
            resvData = new ResvData("ERROR", "ERROR", "", "", "");
        }

        public int sendRate(string availabilityfile)
        {
            System.IO.StreamReader s;
            try
            {
                s = new System.IO.StreamReader(availabilityfile);
            }
            catch
            {
                webServices.g.WriteLog("Error opening file " + availabilityfile, -102);
                webServices.g.writeInfile("error", "Error opening file " + availabilityfile);
                try
                {
                    System.IO.File.Delete(availabilityfile);
                }
                catch
                {
                    webServices.g.WriteLog("Could not delete availabilityfile", -104);
                    return 1;
                }
                return 1;

            }
            string[] credentials = webServices.g.getCredentials();

            requestRate req = new requestRate();
            req.username = credentials[0];
            req.password = credentials[1];
            int roomCount = 0;
            int dateCount = 0;
            string strLine;
            string[] cols, split;
            bool status;
            while (!s.EndOfStream)
            {
                strLine = s.ReadLine();
                cols = strLine.Split(',');
                for (int i = 0; i <= cols.GetUpperBound(0); i++)
                {
                    split = cols[i].Split('=');
                    if (split.GetUpperBound(0) > 0)
                        split[1] = split[1].Trim('"', ' ');
                    switch (split[0])
                    {
                        case "RoomTypeCount":
                            break;
                        case "RoomTypeID":
                            roomCount = req.roomCount;
                            req.roomadd(split[1]);
                            break;
                        case "AvailabilityCount":
                            break;
                        case "RateCount":
                            break;
                        case "MinStay":
                            req.rooms[roomCount].avail[dateCount].MinStay = Convert.ToInt32(split[1]);
                            break;
                        case "FromDate":
                            dateCount = req.rooms[roomCount].add();
                            if (!DateTime.TryParse(split[1], out req.rooms[roomCount].avail[dateCount].StartDate))
                            {
                                webServices.g.WriteLog("PUT::Bad input Date: " + split[1], -25);
                                webServices.g.writeInfile("error", "PUT::Bad input Date:: "
                                                + split[1]);
                                s.Close();
                                return 1;
                            }
                            break;
                        case "ToDate":
                            if (!DateTime.TryParse(split[1], out req.rooms[roomCount].avail[dateCount].FinishDate))
                            {
                                webServices.g.WriteLog("PUT::Bad input Date: " + split[1], -25);
                                webServices.g.writeInfile("error", "PUT::Bad input Date:: "
                                                + split[1]);
                                s.Close();
                                return 1;
                            }

                            break;
                        case "Date":
                            dateCount = req.rooms[roomCount].add();
                            if (!DateTime.TryParse(split[1], out req.rooms[roomCount].avail[dateCount].StartDate))
                            {
                                webServices.g.WriteLog("PUT::Bad input Date: " + split[1], -25);
                                webServices.g.writeInfile("error", "PUT::Bad input Date:: "
                                                + split[1]);
                                s.Close();
                                return 1;
                            }
                            req.rooms[roomCount].avail[dateCount].FinishDate = req.rooms[roomCount].avail[dateCount].StartDate;
                            break;
                        case "Rate":
                            req.rooms[roomCount].avail[dateCount].Count = System.Convert.ToInt32(split[1]);
                            break;
                    }
                }
            }
            s.Close();
            status = req.toXML();
            if (status)
                webServices.g.writeInfile("report", "rate data send successfully");
            else
            {
                webServices.g.programStatus = false;
                webServices.g.writeInfile("report", "error sending availability");
            }

            return 0;
        }

        public int send(string availabilityfile)
        {
            System.IO.StreamReader s;
            try
            {
                s = new System.IO.StreamReader(availabilityfile);
            }
            catch
            {
                webServices.g.WriteLog("Error opening file " + availabilityfile, -105);
                webServices.g.writeInfile("error", "Error opening file " + availabilityfile);
                try
                {
                    System.IO.File.Delete(availabilityfile);
                }
                catch
                {
                    webServices.g.WriteLog("Could not delete availabilityfile", -106);
                    return 1;
                }
                return 1;

            }
            string[] credentials = webServices.g.getCredentials();

            request req = new request();
            req.username = credentials[0];
            req.password = credentials[1];
            int roomCount = 0;
            int dateCount = 0;
            string strLine;
            string[] cols, split;
            bool status;
            while (!s.EndOfStream)
            {
                strLine = s.ReadLine();
                cols = strLine.Split(',');
                for (int i = 0; i <= cols.GetUpperBound(0); i++)
                {
                    split = cols[i].Split('=');
                    if (split.GetUpperBound(0) > 0)
                        split[1] = split[1].Trim('"', ' ');
                    switch (split[0])
                    {
                        case "RoomTypeCount":
                            break;
                        case "RoomTypeID":
                            roomCount = req.roomCount;
                            req.roomadd(split[1]);
                            break;
                        case "AvailabilityCount":
                            break;
                        case "RateCount":
                            break;
                        case "MinStayCount":
                            break;
                        case "FromDate":
                            dateCount = req.rooms[roomCount].add();
                            if (!DateTime.TryParse(split[1], out req.rooms[roomCount].avail[dateCount].StartDate))
                            {
                                webServices.g.WriteLog("PUT::Bad input Date: " + split[1], -25);
                                webServices.g.writeInfile("error", "PUT::Bad input Date:: "
                                                + split[1]);
                                s.Close();
                                return 1;
                            }
                            break;
                        case "ToDate":
                            if (!DateTime.TryParse(split[1], out req.rooms[roomCount].avail[dateCount].FinishDate))
                            {
                                webServices.g.WriteLog("PUT::Bad input Date: " + split[1], -25);
                                webServices.g.writeInfile("error", "PUT::Bad input Date:: "
                                                + split[1]);
                                s.Close();
                                return 1;
                            }

                            break;
                        case "Date":
                            dateCount = req.rooms[roomCount].add();
                            if (!DateTime.TryParse(split[1], out req.rooms[roomCount].avail[dateCount].StartDate))
                            {
                                webServices.g.WriteLog("PUT::Bad input Date: " + split[1], -25);
                                webServices.g.writeInfile("error", "PUT::Bad input Date:: "
                                                + split[1]);
                                s.Close();
                                return 1;
                            }
                            req.rooms[roomCount].avail[dateCount].FinishDate = req.rooms[roomCount].avail[dateCount].StartDate;
                            break;
                        case "Count":
                            req.rooms[roomCount].avail[dateCount].Count = System.Convert.ToInt32(split[1]);
                            break;
                    }
                }
            }
            s.Close();
            status = req.toXML();
            if (status)
                webServices.g.writeInfile("report", "availability data send successfully");
            else
            {
                webServices.g.programStatus = false;
                webServices.g.writeInfile("report", "error sending availability");
            }

            return 0;
        }
        string getrooms = "<getroomtypes>                             \n" +
            "\t<usertoken>                            \n" +
            "      <pmsid>PMS_ID</pmsid> \n" +
            "      <pmspassword>PMS_PASSWORD</pmspassword> \n" +
 "\t\t<hotelid>HHHHHH</hotelid>               " +
"\n\t</usertoken>                           \n" +
"</getroomtypes>                            \n";

        string getbookings = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n" +
"<getbookings> \n" +
"  <usertoken> \n" +
"      <pmsid>PMS_ID</pmsid> \n" +
"      <pmspassword>PMS_PASSWORD</pmspassword> \n" +
 "      <hotelid>HHHHHH</hotelid> \n" +
"  </usertoken> \n" +
"  <bookings> \n" +
"      <starttime>SSSSSS</starttime> \n" +
"      <endtime>FFFFFF</endtime> \n" +
"      <siteid>0</siteid> \n" +
"  </bookings> \n" +
"</getbookings>";

        string acknowledgeBooking = "<acknowledgebooking>                               \n" +
" <usertoken>                                        \n" +
" <pmsid>PMS_ID</pmsid>                               \n" +
" <pmspassword>PMS_PASSWORD</pmspassword>            \n" +
" <hotelid>HHHHHH</hotelid>                          \n" +
" </usertoken>                                       \n" +
" <booking>                                          \n" +
" <bookingid>BBBBBB</bookingid>                      \n" +
" <modifiedid>MMMMMM</modifiedid>                    \n" +
" <cancelledid>CCCCCC</cancelledid>                  \n" +
" </booking>                                         \n" +
" <acknowledge>                                      \n" +
" <acknowledgeid>PPPPPP</acknowledgeid>              \n" +
" <receivetime>TTTTTT</receivetime>                  \n" +
" </acknowledge>                                     \n" + 
" </acknowledgebooking>                              \n" +
" ";

        string getChannels ="<getsites>                                \n" +
	"\t<usertoken>                            \n" +
"<pmsid>PMS_ID</pmsid>                               \n" +
" <pmspassword>PMS_PASSWORD</pmspassword>            \n" +
" <hotelid>HHHHHH</hotelid>                          \n" +
" \t</usertoken>                           \n" +
"</getsites>                               \n";

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
        public partial class response
        {

            private string statusField;

            private responseDescription[] descriptionField;

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string status
            {
                get
                {
                    return this.statusField;
                }
                set
                {
                    this.statusField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute("description", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public responseDescription[] description
            {
                get
                {
                    return this.descriptionField;
                }
                set
                {
                    this.descriptionField = value;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public partial class responseDescription
        {

            private string errorField;

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string error
            {
                get
                {
                    return this.errorField;
                }
                set
                {
                    this.errorField = value;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
        public partial class bookings
        {

            private bookingsBooking[] bookingField;

            [System.Xml.Serialization.XmlElementAttribute("booking", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public bookingsBooking[] booking
            {
                get
                {
                    return this.bookingField;
                }
                set
                {
                    this.bookingField = value;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public partial class bookingsBooking
        {

            private string bookingtimeField;

            private string bookingidField;

            private string modifiedidField;

            private string cancelledidField;

            private string bookingstatusField;

            private string hotelnameField;

            private string hotelidField;

            private string siteidField;

            private string sitereferenceField;

            private string arrivaldateField;

            private string departuredateField;

            private string currencycodeField;

            private string totalcostField;

            private string arrivaltimeField;

            private string guestfirstnameField;

            private string guestlastnameField;

            private string guestphoneField;

            private string guestemailField;

            private string specialrequestField;

            private bookingsBookingCreditcard[] creditcardField;

            private bookingsBookingRoom[] roomsField;

            private bookingsBookingGuestaddress[] guestaddressField;

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string bookingtime
            {
                get
                {
                    return this.bookingtimeField;
                }
                set
                {
                    this.bookingtimeField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string bookingid
            {
                get
                {
                    return this.bookingidField;
                }
                set
                {
                    this.bookingidField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string modifiedid
            {
                get
                {
                    return this.modifiedidField;
                }
                set
                {
                    this.modifiedidField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string cancelledid
            {
                get
                {
                    return this.cancelledidField;
                }
                set
                {
                    this.cancelledidField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string bookingstatus
            {
                get
                {
                    return this.bookingstatusField;
                }
                set
                {
                    this.bookingstatusField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string hotelname
            {
                get
                {
                    return this.hotelnameField;
                }
                set
                {
                    this.hotelnameField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string hotelid
            {
                get
                {
                    return this.hotelidField;
                }
                set
                {
                    this.hotelidField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string siteid
            {
                get
                {
                    return this.siteidField;
                }
                set
                {
                    this.siteidField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string sitereference
            {
                get
                {
                    return this.sitereferenceField;
                }
                set
                {
                    this.sitereferenceField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string arrivaldate
            {
                get
                {
                    return this.arrivaldateField;
                }
                set
                {
                    this.arrivaldateField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string departuredate
            {
                get
                {
                    return this.departuredateField;
                }
                set
                {
                    this.departuredateField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string currencycode
            {
                get
                {
                    return this.currencycodeField;
                }
                set
                {
                    this.currencycodeField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string totalcost
            {
                get
                {
                    return this.totalcostField;
                }
                set
                {
                    this.totalcostField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string arrivaltime
            {
                get
                {
                    return this.arrivaltimeField;
                }
                set
                {
                    this.arrivaltimeField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string guestfirstname
            {
                get
                {
                    return this.guestfirstnameField;
                }
                set
                {
                    this.guestfirstnameField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string guestlastname
            {
                get
                {
                    return this.guestlastnameField;
                }
                set
                {
                    this.guestlastnameField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string guestphone
            {
                get
                {
                    return this.guestphoneField;
                }
                set
                {
                    this.guestphoneField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string guestemail
            {
                get
                {
                    return this.guestemailField;
                }
                set
                {
                    this.guestemailField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string specialrequest
            {
                get
                {
                    return this.specialrequestField;
                }
                set
                {
                    this.specialrequestField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute("creditcard", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public bookingsBookingCreditcard[] creditcard
            {
                get
                {
                    return this.creditcardField;
                }
                set
                {
                    this.creditcardField = value;
                }
            }

            [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            [System.Xml.Serialization.XmlArrayItemAttribute("room", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
            public bookingsBookingRoom[] rooms
            {
                get
                {
                    return this.roomsField;
                }
                set
                {
                    this.roomsField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute("guestaddress", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public bookingsBookingGuestaddress[] guestaddress
            {
                get
                {
                    return this.guestaddressField;
                }
                set
                {
                    this.guestaddressField = value;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public partial class bookingsBookingCreditcard
        {

            private string cardtypeField;

            private string cardnumberField;

            private string holdernameField;

            private string expiredateField;

            private string limitamountField;

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string cardtype
            {
                get
                {
                    return this.cardtypeField;
                }
                set
                {
                    this.cardtypeField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string cardnumber
            {
                get
                {
                    return this.cardnumberField;
                }
                set
                {
                    this.cardnumberField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string holdername
            {
                get
                {
                    return this.holdernameField;
                }
                set
                {
                    this.holdernameField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string expiredate
            {
                get
                {
                    return this.expiredateField;
                }
                set
                {
                    this.expiredateField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string limitamount
            {
                get
                {
                    return this.limitamountField;
                }
                set
                {
                    this.limitamountField = value;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public partial class bookingsBookingRoom
        {

            private string roomidField;

            private string totalcostField;

            private bookingsBookingRoomRoomstay[] roomstaysField;

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string roomid
            {
                get
                {
                    return this.roomidField;
                }
                set
                {
                    this.roomidField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string totalcost
            {
                get
                {
                    return this.totalcostField;
                }
                set
                {
                    this.totalcostField = value;
                }
            }

            [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            [System.Xml.Serialization.XmlArrayItemAttribute("roomstay", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
            public bookingsBookingRoomRoomstay[] roomstays
            {
                get
                {
                    return this.roomstaysField;
                }
                set
                {
                    this.roomstaysField = value;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public partial class bookingsBookingRoomRoomstay
        {

            private string dateField;

            private string roomquantityField;

            private string adultcountField;

            private string childcountField;

            private string totalcostField;

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string date
            {
                get
                {
                    return this.dateField;
                }
                set
                {
                    this.dateField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string roomquantity
            {
                get
                {
                    return this.roomquantityField;
                }
                set
                {
                    this.roomquantityField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string adultcount
            {
                get
                {
                    return this.adultcountField;
                }
                set
                {
                    this.adultcountField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string childcount
            {
                get
                {
                    return this.childcountField;
                }
                set
                {
                    this.childcountField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string totalcost
            {
                get
                {
                    return this.totalcostField;
                }
                set
                {
                    this.totalcostField = value;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
        public partial class roomtypes
        {

            private roomtypesRoomtype[] roomtypeField;

            [System.Xml.Serialization.XmlElementAttribute("roomtype", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public roomtypesRoomtype[] roomtype
            {
                get
                {
                    return this.roomtypeField;
                }
                set
                {
                    this.roomtypeField = value;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public partial class roomtypesRoomtype
        {
            private string idField;

            private string descriptionField;

            private string groupidField;

            private string groupnameField;

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string id
            {
                get
                {
                    return this.idField;
                }
                set
                {
                    this.idField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string description
            {
                get
                {
                    return this.descriptionField;
                }
                set
                {
                    this.descriptionField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string groupid
            {
                get
                {
                    return this.groupidField;
                }
                set
                {
                    this.groupidField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string groupname
            {
                get
                {
                    return this.groupnameField;
                }
                set
                {
                    this.groupnameField = value;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
        public partial class sites
        {

            private sitesSite[] siteField;

            [System.Xml.Serialization.XmlElementAttribute("site", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public sitesSite[] site
            {
                get
                {
                    return this.siteField;
                }
                set
                {
                    this.siteField = value;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public partial class sitesSite
        {

            private string siteidField;

            private string sitenameField;

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string siteid
            {
                get
                {
                    return this.siteidField;
                }
                set
                {
                    this.siteidField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string sitename
            {
                get
                {
                    return this.sitenameField;
                }
                set
                {
                    this.sitenameField = value;
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
        [System.SerializableAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.DesignerCategoryAttribute("code")]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public partial class bookingsBookingGuestaddress
        {

            private string addressField;

            private string cityField;

            private string stateField;

            private string countryField;

            private string postcodeField;

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string address
            {
                get
                {
                    return this.addressField;
                }
                set
                {
                    this.addressField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string city
            {
                get
                {
                    return this.cityField;
                }
                set
                {
                    this.cityField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string state
            {
                get
                {
                    return this.stateField;
                }
                set
                {
                    this.stateField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string country
            {
                get
                {
                    return this.countryField;
                }
                set
                {
                    this.countryField = value;
                }
            }

            [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
            public string postcode
            {
                get
                {
                    return this.postcodeField;
                }
                set
                {
                    this.postcodeField = value;
                }
            }
        }
    }
}
