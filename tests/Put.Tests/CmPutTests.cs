/*
 * Checks how cm-put queues files and handles cm.ini. The tests cover the -provoke ping to the
 * central server, a missing cm.ini or cm key, how files are numbered into put-<cm> folders and
 * put_value written back, which section cm=N selects, the guard against a second concurrent run,
 * and setConfigValue's in-place edits. Most tests run cm-put.exe in a fresh Site and inspect the
 * folders, cm.ini and the log. The last test calls webServices.g directly on a temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Put.Tests
{
    public class CmPutTests
    {
        [Fact]
        public void ProvokePingsTheCentralServerAndExits()
        {
            using (Site site = new Site("[one]\ncm=BOGUS\n"))
            {
                site.Run("cm-put.exe", "-provoke");
                string ping = site.Files("stub/satin-out", "*-ping.txt").Single();
                Assert.Contains("sitename=Example Motel\n", ping);
                Assert.Contains("process=cm-put\n", ping);
                Assert.Contains("satinPost: ok ping", site.Log());
                // Provoking queues nothing, so no put-BOGUS folder may appear.
                Assert.False(Directory.Exists(site.dir + "put-BOGUS"));
            }
        }

        [Fact]
        public void WithoutCmIniNothingIsQueued()
        {
            // A null record gives a site without cm.ini, as the expected log line shows.
            using (Site site = new Site(null))
            {
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                Assert.Contains("cm.ini does not exist", site.Log());
                Assert.Empty(Directory.GetDirectories(site.dir, "put-*"));
            }
        }

        [Fact]
        public void ARecordWithoutCmMakesNoQueue()
        {
            // One section lacks the cm key and the other has it empty. cm=1 and cm=2 select each
            // section in turn, and each run must log -99 and create no put folder.
            using (Site site = new Site("[nokey]\nhotel=H1\n[empty]\ncm=\n"))
            {
                site.Run("cm-put.exe", "cm=1", "file=" + site.dir + "cm-put-data.txt");
                site.Run("cm-put.exe", "cm=2", "file=" + site.dir + "cm-put-data.txt");
                Assert.Equal(2, site.Log().Split('\n').Count(l => l.Contains("-99 cm file does not exist")));
                Assert.Empty(Directory.GetDirectories(site.dir, "put-*"));
            }
        }

        [Fact]
        public void FileIsQueuedNumberedAndKeptWhenTheChannelIsUnknown()
        {
            using (Site site = new Site("[first]\ncm=BOGUS\nput_value=000041\nhotel=H1\n[second]\ncm=OTHER\nput_value=000007\n"))
            {
                Directory.CreateDirectory(site.dir + "put-BOGUS");
                File.WriteAllText(site.dir + "put-BOGUS/stale.txt", "RoomTypeCount=0");
                // The stale file is dated two days back, and the assert below expects cm-put to
                // have removed it while queuing.
                File.SetLastWriteTime(site.dir + "put-BOGUS/stale.txt", DateTime.Now.AddDays(-2));
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                // put_value 000041 is raised to 000042, which names the queued copy, and that copy
                // must match the source file byte for byte.
                Assert.Equal(site.Text("cm-put-data.txt"), site.Text("put-BOGUS/cm-put-000042.txt"));
                Assert.False(File.Exists(site.dir + "put-BOGUS/stale.txt"));
                // Only the first section's put_value changes, and the second keeps 000007.
                // Dropping \r lets the comparison hold whatever line ending cm-put writes.
                Assert.Equal("[first]\ncm=BOGUS\nput_value=000042\nhotel=H1\n[second]\ncm=OTHER\nput_value=000007\n", site.Text("cm.ini").Replace("\r", ""));
                // BOGUS is not a known channel, so cm-put logs -1001 and the queued copy checked
                // above stays.
                Assert.Contains("-1001 cm-put: bad cm :BOGUS", site.Log());
            }
        }

        [Fact]
        public void CmTwoWorksOnTheSecondSection()
        {
            using (Site site = new Site("[first]\ncm=FIRST\n[second]\ncm=SECOND\n"))
            {
                // cm=2 picks the second section, counting from 1, so the file goes to put-SECOND
                // and nothing is made for FIRST.
                site.Run("cm-put.exe", "cm=2", "file=" + site.dir + "cm-put-data.txt");
                Assert.True(File.Exists(site.dir + "put-SECOND/cm-put-000001.txt"));
                Assert.False(Directory.Exists(site.dir + "put-FIRST"));
                // A section without put_value starts at 000001, and the new key is written
                // directly under the section header, ahead of cm=SECOND.
                Assert.Equal("[first]\ncm=FIRST\n[second]\nput_value=000001\ncm=SECOND\n", site.Text("cm.ini").Replace("\r", ""));
            }
        }

        [Fact]
        public void ASecondRunReturnsAtOnceWhileOneIsGoing()
        {
            // The first run sends to a server that accepts and never answers, so it keeps going.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system choose a free port, and the record's putep is pointed at it.
            silent.Start();
            int port = ((IPEndPoint)silent.LocalEndpoint).Port;
            using (Site site = new Site("[s]\ncm=STAAH\nputep=http://127.0.0.1:" + port + "/staah\n"))
            {
                ProcessStartInfo psi = new ProcessStartInfo("mono", site.dir + "cm-put.exe file=" + site.dir + "cm-put-data.txt");
                psi.UseShellExecute = false;
                psi.WorkingDirectory = site.dir;
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                // The first run is started with Process.Start so the test keeps control while it
                // runs. AcceptTcpClient waits until that run has connected, so it is mid-send when
                // the second run starts.
                Process first = Process.Start(psi);
                TcpClient held = silent.AcceptTcpClient();
                // This second run is expected to meet the running guard and log it in common.txt.
                site.Run("cm-put.exe", "file=" + site.dir + "cm-put-data.txt");
                first.Kill();
                held.Close();
                silent.Stop();
                Assert.Contains("valrovan-cm-put is already running", site.Log("common.txt"));
                // Only one "cm = STAAH" line may be logged and put-STAAH must hold one file, so
                // the second run queued nothing.
                Assert.Single(site.Log().Split('\n'), l => l.EndsWith(" cm = STAAH"));
                Assert.Single(Directory.GetFiles(site.dir + "put-STAAH"));
            }
        }

        [Fact]
        public void SetConfigValueChangesOnlyItsKeyInItsOwnSection()
        {
            // A unique temporary folder, ending in / like site.dir.
            string dir = Path.Combine(Path.GetTempPath(), "cmput-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "cm.ini", "[a]\ncm=STAAH\nlastcheck=old\n; note\n[b]\ncm=USEROSS\nlastcheck=keep\nhotel = H2\n");
            webServices.webService.new_init(dir);
            webServices.g.filepath = dir;
            // currentCM counts sections from 0, so 1 is [b]; the cm=N argument in the tests above
            // counts from 1.
            webServices.g.currentCM = 1;
            // lastcheck already exists in [b] and is replaced there only. URLastReservation is
            // new, so it goes directly under [b]'s header.
            webServices.g.setConfigValue("lastcheck", "new");
            webServices.g.setConfigValue("URLastReservation", "9001");
            webServices.g.currentCM = 0;
            // hotel is new in [a], so it is inserted under [a]'s header; [b]'s "hotel = H2",
            // written with spaces, stays as it was.
            webServices.g.setConfigValue("hotel", "H1");
            // The comment line and [a]'s lastcheck=old must survive unchanged.
            Assert.Equal(new[] { "[a]", "hotel=H1", "cm=STAAH", "lastcheck=old", "; note", "[b]", "URLastReservation=9001", "cm=USEROSS", "lastcheck=new", "hotel = H2" }, File.ReadAllLines(dir + "cm.ini"));
            // The in-memory cmIni must be updated as well as the file.
            Assert.Equal("new", webServices.g.cmIni[1]["lastcheck"]);
        }
    }
}
