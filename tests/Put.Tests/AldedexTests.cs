using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Put.Tests
{
    public class AldedexTests
    {
        const string Record = "[aldedex]\ncm=ALDEDEX\nhotel=ALD7\ngetep=http://127.0.0.1:PORT/aldedex/\n";

        [Fact]
        public void SendSetsTheAllotments()
        {
            using (Site site = new Site(Record))
            {
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                Assert.Equal(new[] { "3", "3", "3", "2" }, new[] { "20", "21", "22", "23" }.Select(d => site.Held("ALDEDEX", "101", "2026-12-" + d)).ToArray());
                Assert.Equal("5", site.Held("ALDEDEX", "102", "2026-12-25"));
                // A successful send writes one report line to an in-cm-put interface file and must
                // leave the put-ALDEDEX queue empty.
                Assert.Contains("cm-put    report    ", site.Files("interface", "in-cm-put-*.txt").Single());
                Assert.Empty(site.Files("put-ALDEDEX"));
            }
        }

        [Fact]
        public void AnUnknownRoomLogsTheServersTextAndTheFileStaysQueued()
        {
            using (Site site = new Site(Record))
            {
                File.WriteAllText(site.dir + "cm-put-data.txt", "RoomTypeID=999\nDate=2026-12-20,Count=1\n");
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                Assert.Contains("-108 ALDEDEX remote server reports error: Unknown room 999", site.Log());
                Assert.Single(site.Files("put-ALDEDEX"));
            }
        }

        [Fact]
        public void RatesAndMinimumStaysAreSent()
        {
            using (Site site = new Site(Record))
            {
                // FromDate..ToDate covers the 20th and 21st with rate 120 and minimum stay 2, and
                // a Date line covers one day. The line for the 23rd has no MinStay, and the
                // asserts below expect 1 for it. A new RoomTypeID starts the next room, so 102's
                // line applies only to 102.
                File.WriteAllText(site.dir + "rates.txt", "RoomTypeID=101,RateCount=3\nFromDate=2026-12-20,ToDate=2026-12-21,Rate=120,MinStay=2\nDate=2026-12-22,Rate=120,MinStay=3\nDate=2026-12-23,Rate=130\nRoomTypeID=102\nDate=2026-12-20,Rate=150,MinStay=3\n");
                site.Run("cm-get.exe", "rates=" + site.dir + "rates.txt");
                string[] days = { "101 2026-12-20", "101 2026-12-21", "101 2026-12-22", "101 2026-12-23", "102 2026-12-20" };
                Assert.Equal(new[] { "120", "120", "120", "130", "150" }, days.Select(k => site.Held("ALDEDEX", k.Split(' ')[0], k.Split(' ')[1], "rate")).ToArray());
                Assert.Equal(new[] { "2", "2", "3", "1", "3" }, days.Select(k => site.Held("ALDEDEX", k.Split(' ')[0], k.Split(' ')[1], "minstay")).ToArray());

                File.WriteAllText(site.dir + "rates.txt", "RoomTypeID=999\nDate=2026-12-20,Rate=100\n");
                site.Run("cm-get.exe", "rates=" + site.dir + "rates.txt");
                Assert.DoesNotContain("successfully uploaded availability 999", site.Log("cm-get.txt"));
                Assert.Single(site.Files("interface", "in-cm-put-*.txt"), f => f.Contains("error sending availability"));
            }
        }

        [Fact]
        public void BookingsAreWrittenAcknowledgedAndNotServedAgain()
        {
            using (Site site = new Site(Record))
            {
                // Moves the 2026-12-13 date in this site's stub/aldedex.xml to yesterday; the
                // lastcheck assert below expects cm.ini to take that date.
                string yesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                File.WriteAllText(site.dir + "stub/aldedex.xml", site.Text("stub/aldedex.xml").Replace("2026-12-13", yesterday));
                site.Run("cm-get.exe", "bookings");
                string[] files = site.Files("output", "booking-*.txt");
                // Three bookings are expected, each in its own file: 5001 new, 5002 cancelled,
                // 5003 modified.
                Assert.Equal(3, files.Length);
                string booked = files.Single(f => f.Contains("id=5001\n"));
                Assert.Contains("action=new\n", booked);
                // Booking 5001 holds two rooms of type 102 over the same stay, so the room block
                // appears twice. The next two asserts tell the rooms apart by guests and nightly
                // rates, and the second room has a rate only for the 20th.
                Assert.Equal(2, Regex.Matches(booked, @"\[room type\]\narrive=2026-12-20\ndepart=2026-12-22\nroom type=102\n").Count);
                Assert.Contains("adults=2\nchildren=1\nrate amount 2026-12-20=100\nrate amount 2026-12-21=110\n", booked);
                Assert.Contains("adults=1\nchildren=0\nrate amount 2026-12-20=100\n", booked);
                Assert.Contains("action=cancel\n", files.Single(f => f.Contains("id=5002\n")));
                Assert.Contains("action=modify\n", files.Single(f => f.Contains("id=5003\n")));
                foreach (string f in files)
                {
                    // Each acknowledgement is expected as the channel, the three-part key given
                    // here for the booking, and the number after satin on the file's pms reference
                    // line. For example, if that line read pms reference=satin123, the ack for
                    // 5001 would be "ALDEDEX 5001|| 123".
                    string key = f.Contains("id=5001\n") ? "5001||" : f.Contains("id=5002\n") ? "5002||61" : "5003|42|";
                    string pms = Regex.Match(f, @"pms reference=satin(\d+)").Groups[1].Value;
                    Assert.Contains("ALDEDEX " + key + " " + pms, site.stub.acks);
                }
                // lastcheck must take the moved date at 11:00:00, and an in-cm-get interface file
                // must be written.
                Assert.Contains("lastcheck=" + yesterday + " 11:00:00", site.Text("cm.ini"));
                Assert.NotEmpty(site.Files("interface", "in-cm-get-*.txt"));

                // A second download must add no file: bookings acknowledged in the first run are
                // neither served nor written again.
                site.Run("cm-get.exe", "bookings");
                Assert.Equal(3, site.Files("output", "booking-*.txt").Length);
            }
        }

        [Fact]
        public void ChannelsAndRoomCodesAreWritten()
        {
            using (Site site = new Site(Record))
            {
                // channels takes no path and is expected to write channels.csv in the site folder;
                // rooms writes to the path it is given.
                site.Run("cm-get.exe", "channels");
                site.Run("cm-get.exe", "rooms=" + site.dir + "rooms.csv");
                // A channel line is the id followed by the name quoted twice; a room line is the
                // id and the name, unquoted.
                Assert.Equal(new[] { "1,\"Booking.com\",\"Booking.com\"", "2,\"Expedia\",\"Expedia\"" }, File.ReadAllLines(site.dir + "channels.csv"));
                Assert.Equal(new[] { "101,Queen room", "102,Family room" }, File.ReadAllLines(site.dir + "rooms.csv"));
            }
        }
    }
}
