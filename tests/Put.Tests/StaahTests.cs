/*
 * Runs cm-put and cm-get against a Staah record in a fresh Site, reading back what the stub server
 * held or printed, the log, the interface report and the put-STAAH queue. Good sends must cover
 * every date of each range and clear the queue. A refused login must log the error, write an error
 * report, hold nothing and keep one file queued.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Put.Tests
{
    public class StaahTests
    {
        /// <summary>
        /// Put and get go to separate paths on the same port: Site fills PORT, and each test fills
        /// PASSWORD with 'secret' to be accepted or 'wrong' to be refused.
        /// </summary>
        const string Record = "[staah]\ncm=STAAH\nhotel=STH1\nusername=motel\npassword=PASSWORD\nputep=http://127.0.0.1:PORT/staah/inventory\ngetep=http://127.0.0.1:PORT/staah/roominfo\n";

        [Fact]
        public void SendDeliversEveryDateOfEveryRange()
        {
            using (Site site = new Site(Record.Replace("PASSWORD", "secret")))
            {
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                foreach (string day in new[] { "20", "21", "22" })
                    Assert.Equal("3", site.Held("STAAH", "101", "2026-12-" + day));
                Assert.Equal("2", site.Held("STAAH", "101", "2026-12-23"));
                foreach (string day in new[] { "20", "21", "22", "23", "24", "25" })
                    Assert.Equal("5", site.Held("STAAH", "102", "2026-12-" + day));
                Assert.Empty(site.Files("put-STAAH"));
                Assert.Contains("Availability successfully updated", site.Log());
            }
        }

        [Fact]
        public void RangesAreMergedOnlyForRoomsWithMoreThanFiveEntries()
        {
            using (Site site = new Site(Record.Replace("PASSWORD", "secret")))
            {
                // Room 101 gets six dates and room 102 five, so only 101 should be sent as runs of
                // equal counts on consecutive dates: 20 to 22 at 3, 23 to 24 at 2, and 25 alone at
                // 4. Room 102's five dates stay one printed line each.
                File.WriteAllText(site.dir + "six.txt", "RoomTypeID=101\nDate=2026-12-20,Count=3\nDate=2026-12-21,Count=3\nDate=2026-12-22,Count=3\n" +
                    "Date=2026-12-23,Count=2\nDate=2026-12-24,Count=2\nDate=2026-12-25,Count=4\n" +
                    "RoomTypeID=102\nDate=2026-12-20,Count=1\nDate=2026-12-21,Count=1\nDate=2026-12-22,Count=1\nDate=2026-12-23,Count=1\nDate=2026-12-24,Count=1\n");
                site.Run("cm-put.exe", "file=" + site.dir + "six.txt");
                Assert.Equal(new[] { "STAAH room 101 2026-12-20..2026-12-22 count=3", "STAAH room 101 2026-12-23..2026-12-24 count=2", "STAAH room 101 2026-12-25..2026-12-25 count=4" },
                    site.stub.printed.Where(l => l.StartsWith("STAAH room 101")).ToArray());
                Assert.Equal(5, site.stub.printed.Count(l => l.StartsWith("STAAH room 102")));
            }
        }

        [Fact]
        public void AnErrorAnswerIsLoggedAndReported()
        {
            using (Site site = new Site(Record.Replace("PASSWORD", "wrong")))
            {
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                Assert.Contains("Error (401) Invalid username or password", site.Log());
                // Single fails unless exactly one in-cm-put report exists; it must carry a padded
                // 'error' column and the server's message.
                string report = site.Files("interface", "in-cm-put-*.txt").Single();
                Assert.Contains("cm-put    error     ", report);
                Assert.Contains("error sending Invalid username or password", report);
                Assert.Null(site.Held("STAAH", "101", "2026-12-20"));
                Assert.Single(site.Files("put-STAAH"));
            }
        }

        [Fact]
        public void ExampleRoomsWritesARowPerRoom()
        {
            using (Site site = new Site(Record.Replace("PASSWORD", "secret")))
            {
                site.Run("cm-get.exe", "rooms=" + site.dir + "rooms.csv");
                // One row per room, in order: the id and quoted name first, then two further
                // fields per room.
                Assert.Equal(new[] { "101,\"Queen room\",501,\"Room only\"", "102,\"Family room\",502,\"Bed and breakfast\"" }, File.ReadAllLines(site.dir + "rooms.csv"));
            }
        }
    }
}
