/*
 * Runs cm-put against a ResOnline record in a fresh Site, then checks the counts the stub server
 * holds, the cm-put.txt log and the put-RESONLINE queue folder. A good login must deliver the
 * counts and empty the queue. A refused login must log the server's error and leave one file
 * queued.
 */
using System.Linq;
using Xunit;

namespace Put.Tests
{
    public class ResOnlineTests
    {
        /// <summary>
        /// Site swaps PORT for the stub's loopback port, and each test swaps PASSWORD for 'secret',
        /// which the server accepts, or 'wrong', which it refuses.
        /// </summary>
        const string Record = "[resonline]\ncm=RESONLINE\nhotel=RO3\nusername=motel\npassword=PASSWORD\nputep=http://127.0.0.1:PORT/resonline\n";

        [Fact]
        public void SendDeliversTheCounts()
        {
            using (Site site = new Site(Record.Replace("PASSWORD", "secret")))
            {
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                Assert.Equal(new[] { "3", "3", "3", "2" }, new[] { "20", "21", "22", "23" }.Select(d => site.Held("RESONLINE", "101", "2026-12-" + d)).ToArray());
                Assert.Equal("5", site.Held("RESONLINE", "102", "2026-12-25"));
                Assert.Contains("Availability successfully updated", site.Log());
                Assert.Empty(site.Files("put-RESONLINE"));
            }
        }

        [Fact]
        public void ABadLoginIsLoggedAndTheFileStaysQueued()
        {
            using (Site site = new Site(Record.Replace("PASSWORD", "wrong")))
            {
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                Assert.Contains("-25 PUT::RESONLINE Server returned error: Invalid username or password", site.Log());
                Assert.Single(site.Files("put-RESONLINE"));
            }
        }
    }
}
