/*
 * Drives cm-put and cm-get against a UseRoss record that has no hotel or putep key, yet the send
 * test still expects the stub server to hold the counts. The tests cover sending allotments, an
 * unknown room staying queued, downloading bookings from the front-office data file, and writing
 * the channel and room lists.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Put.Tests
{
    public class UseRossTests
    {
        const string Record = "[useross]\ncm=USEROSS\nusername=motel\npassword=secret\ngetep=http://127.0.0.1:PORT/useross\n";

        [Fact]
        public void SendSetsTheAllotmentsAndReports()
        {
            using (Site site = new Site(Record))
            {
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                Assert.Equal(new[] { "3", "3", "3", "2" }, new[] { "20", "21", "22", "23" }.Select(d => site.Held("USEROSS", "101", "2026-12-" + d)).ToArray());
                Assert.Equal("5", site.Held("USEROSS", "102", "2026-12-25"));
                Assert.Contains("Availability successfully updated", site.Log());
                Assert.DoesNotContain("proxy used", site.Log());
                Assert.Contains("cm-put    report    ", site.Files("interface", "in-cm-put-*.txt").Single());
                Assert.Empty(site.Files("put-USEROSS"));
            }
        }

        [Fact]
        public void AnUnknownRoomIsLoggedAndTheFileStaysQueued()
        {
            using (Site site = new Site(Record))
            {
                // Overwriting the data file leaves room 999 as the only entry sent, one the server
                // does not know, so the run must log the server's message and keep the file in
                // put-USEROSS.
                File.WriteAllText(site.dir + "cm-put-data.txt", "RoomTypeID=999\nDate=2026-12-20,Count=1\n");
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                Assert.Contains("-1800 USEROSS:: USEROSS : USEROSS returned: Unknown room id 999", site.Log());
                Assert.Single(site.Files("put-USEROSS"));
            }
        }

        [Fact]
        public void BookingsAreDownloadedOnceSkippingThoseTheFrontOfficeHolds()
        {
            using (Site site = new Site(Record))
            {
                Directory.CreateDirectory(site.dir + "data");
                // The front-office file has to sit in data/ before cm-get runs; only bookings 9001
                // and 9003 are expected back as files.
                File.Copy(site.dir + "stub/FOFIL080.dat", site.dir + "data/FOFIL080.dat");
                // A record longer than the 1024-byte data buffer is cut to it, not written past it.
                File.AppendAllText(site.dir + "data/FOFIL080.dat", new string('L', 30) + "7777".PadRight(30) + new string('x', 3900) + "\n");
                site.Run("cm-get.exe", "bookings");
                string[] files = site.Files("output", "booking-*.txt");
                Assert.Equal(2, files.Length);
                // Booking 9001 must come out as new with a total that matches its nightly rates:
                // six 'rate amount 2026-12-2x' lines of 50 sum to 300. It must also hold two guest
                // blocks, 2 adults with 1 child and 1 adult alone.
                string booked = files.Single(f => f.Contains("id=9001\n"));
                Assert.Contains("action=new\n", booked);
                Assert.Contains("reference=BK-9001\n", booked);
                Assert.Contains("total=300\n", booked);
                Assert.Contains("room type=103\nbase type=101\n", booked);
                Assert.Equal(6, booked.Split('\n').Count(l => l.StartsWith("rate amount 2026-12-2") && l.EndsWith("=50")));
                Assert.Contains("adults=2\nchildren=1\n", booked);
                Assert.Contains("adults=1\nchildren=0\n", booked);
                Assert.Contains("action=cancel\n", files.Single(f => f.Contains("id=9003\n")));
                Assert.Contains("URLastReservation=9001", site.Text("cm.ini"));
                Assert.Contains("<id>9003</id>", site.Text("cancellations.xml"));
                Assert.NotEmpty(site.Files("interface", "in-cm-get-*.txt"));

                // A second run must leave exactly two booking files, so bookings already
                // downloaded are not written again.
                site.Run("cm-get.exe", "bookings");
                Assert.Equal(2, site.Files("output", "booking-*.txt").Length);
            }
        }

        [Fact]
        public void ChannelsAndRoomCodesAreWritten()
        {
            using (Site site = new Site(Record))
            {
                site.Run("cm-get.exe", "channels");
                site.Run("cm-get.exe", "rooms=" + site.dir + "rooms.csv");
                Assert.Equal(new[] { "11,\"Booking.com\",\"Booking.com\"", "12,\"Expedia\",\"Expedia\"" }, File.ReadAllLines(site.dir + "channels.csv"));
                // The room list starts with a '#-hotel-id' line carrying the hotel id, then one
                // unquoted id,name row per room, unlike the quoted fields in channels.csv.
                Assert.Equal(new[] { "#-hotel-id,4711", "101,Queen room", "102,Twin room" }, File.ReadAllLines(site.dir + "rooms.csv"));
            }
        }
    }
}
