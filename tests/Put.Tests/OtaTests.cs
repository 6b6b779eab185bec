using System.IO;
using System.Linq;
using Xunit;

namespace Put.Tests
{
    /// <summary>SITEMINDER and LEVART: the OTA senders and their reservation download.</summary>
    public class OtaTests
    {
        /// <summary>
        /// Builds a site whose one section names the channel, its hotel code and the given
        /// password. The tests expect "secret" to be accepted and "wrong" to be refused.
        /// </summary>
        static Site Make(string channel, string password)
        {
            string path = channel == "SITEMINDER" ? "siteminder" : "levart";
            string hotel = channel == "SITEMINDER" ? "SM55" : "LV9";
            Site site = new Site("[" + path + "]\ncm=" + channel + "\nhotel=" + hotel + "\nusername=motel\npassword=" + password +
                "\nputep=http://127.0.0.1:PORT/levart\ngetep=http://127.0.0.1:PORT/" + path + "\n");
            File.WriteAllText(site.dir + "cm-put.exe.config", site.Text("cm-put.exe.config").Replace("http://siteminder.com.au/ws/siteminder/SiteminderService/SOAP/V1.0", "http://127.0.0.1:" + site.port + "/siteminder"));
            return site;
        }

        [Theory]
        [InlineData("SITEMINDER")]
        [InlineData("LEVART")]
        public void SendDeliversTheCounts(string channel)
        {
            using (Site site = Make(channel, "secret"))
            {
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                // The same counts as the ALDEDEX send: 3 for room 101 on 20 to 22 December, 2 on
                // the 23rd, and 5 for room 102 on the 25th.
                Assert.Equal(new[] { "3", "3", "3", "2" }, new[] { "20", "21", "22", "23" }.Select(d => site.Held(channel, "101", "2026-12-" + d)).ToArray());
                Assert.Equal("5", site.Held(channel, "102", "2026-12-25"));
                Assert.Empty(site.Files("put-" + channel));
                // Besides those counts, the log must carry the success text and the queue must be
                // empty.
                Assert.Contains("Availability successfully updated", site.Log());
                Assert.Contains("cm-put    report    ", site.Files("interface", "in-cm-put-*.txt").Single());
            }
        }

        [Theory]
        [InlineData("SITEMINDER")]
        [InlineData("LEVART")]
        public void ABadLoginIsLoggedAndTheFileStaysQueued(string channel)
        {
            using (Site site = Make(channel, "wrong"))
            {
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                Assert.Contains("-25 PUT::" + channel + " Server returned error: Invalid username or password", site.Log());
                Assert.Contains("cm-put    error     ", site.Files("interface", "in-cm-put-*.txt").Single());
                Assert.Single(site.Files("put-" + channel));
            }
        }

        [Fact]
        public void SiteminderBookingsAreWrittenAcknowledgedAndNotServedAgain()
        {
            using (Site site = Make("SITEMINDER", "secret"))
            {
                site.Run("cm-get.exe", "bookings");
                string[] files = site.Files("output", "booking-*.txt");
                // Three bookings are expected: SM-1001 new, SM-1002 modified and SM-0990
                // cancelled.
                Assert.Equal(3, files.Length);
                string booked = files.Single(f => f.Contains("reference=SM-1001\n"));
                Assert.Contains("action=new\n", booked);
                Assert.Contains("booking source=BDC\n", booked);
                Assert.Contains("total=240.00\n", booked);
                // For SITEMINDER the rate code is written per dated night (only the 20th here),
                // with an amount line for each night; 2 nights at 120.00 make the 240.00 total.
                Assert.Contains("room type=101\nroom count=1\nrate code 2026-12-20=BAR\nrate amount 2026-12-20=120.00\nrate amount 2026-12-21=120.00\nadults=2\n", booked);
                string modified = files.Single(f => f.Contains("reference=SM-1002\n"));
                Assert.Contains("action=modify\n", modified);
                Assert.Contains("total=220.00\n", modified);
                // A modification is written out in full with its new figures, here two rooms, 4
                // adults and 1 child.
                Assert.Contains("room count=2\nrate amount 2026-12-24=110.00\nadults=4\nchildren=1\n", modified);
                Assert.Contains("action=cancel\n", files.Single(f => f.Contains("reference=SM-0990\n")));
                // Acknowledgements go by message id, in the order the three messages were served.
                Assert.Equal(new[] { "SITEMINDER MSG-1", "SITEMINDER MSG-2", "SITEMINDER MSG-3" }, site.stub.acks.ToArray());
                Assert.Single(site.Files("interface", "in-cm-get-*.txt"));
                // cm-get-hashes.dat must hold three distinct lines, one for each booking written.
                Assert.Equal(3, File.ReadAllLines(site.dir + "cm-get-hashes.dat").Distinct().Count());

                // A second download must add no booking file.
                site.Run("cm-get.exe", "bookings");
                Assert.Equal(3, site.Files("output", "booking-*.txt").Length);
            }
        }

        [Fact]
        public void LevartBookingIsWrittenAcknowledgedAndNotServedAgain()
        {
            using (Site site = Make("LEVART", "secret"))
            {
                site.Run("cm-get.exe", "bookings");
                string booked = site.Files("output", "booking-*.txt").Single();
                Assert.Contains("action=new\n", booked);
                Assert.Contains("reference=LV-3001\n", booked);
                Assert.Contains("booking source=WEB\n", booked);
                // LEVART writes a single undated rate code line after the room type, unlike
                // SITEMINDER's dated one; 2 nights at 95.00 make the 190.00 total.
                Assert.Contains("depart=2026-12-22\ntotal=190.00\nroom type=101\nrate code=STD\nroom count=1\nrate amount 2026-12-20=95.00\nrate amount 2026-12-21=95.00\nadults=2\n", booked);
                // LEVART is acknowledged by the reservation reference rather than by a message id.
                Assert.Equal(new[] { "LEVART LV-3001" }, site.stub.acks.ToArray());

                // Once acknowledged, the booking is not written again, so the output still holds
                // one file.
                site.Run("cm-get.exe", "bookings");
                Assert.Single(site.Files("output", "booking-*.txt"));
            }
        }
    }
}
