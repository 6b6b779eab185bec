using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Put.Tests
{
    /// <summary>
    /// A user's site: a lowercase temp folder holding the built programs, cm.ini and
    /// cm-config.xml, with the channel stand-in on a free loopback port.
    /// </summary>
    public sealed class Site : IDisposable
    {
        public readonly string dir;
        public readonly int port;
        public readonly ChannelStub.Server stub;

        /// <summary>ini is cm.ini, with PORT standing for the stand-in's port; null writes none.</summary>
        public Site(string ini)
        {
            string bin = Path.GetDirectoryName(typeof(Site).Assembly.Location);
            dir = Path.Combine(Path.GetTempPath(), "cmput-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir + "stub");
            foreach (string f in new[] { "cm-put.exe", "cm-put.exe.config", "cm-get.exe", "Newtonsoft.Json.dll", "libw3btrv7.so" })
                File.Copy(Path.Combine(bin, f), dir + f);
            foreach (string f in Directory.GetFiles(Path.Combine(bin, "stubdata")))
                File.Copy(f, dir + "stub/" + Path.GetFileName(f));
            File.Copy(dir + "stub/cm-put-data.txt", dir + "cm-put-data.txt");
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            stub = new ChannelStub.Server(port, dir + "stub");
            File.WriteAllText(dir + "cm-config.xml", "<config><setting name=\"site name\">Example Motel</setting><setting name=\"satin url\">http://127.0.0.1:" + port + "/satin</setting></config>");
            if (ini != null) File.WriteAllText(dir + "cm.ini", ini.Replace("PORT", port.ToString()));
        }

        /// <summary>Runs cm-put.exe or cm-get.exe in the site as a user does; returns what it printed.</summary>
        public string Run(string exe, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", dir + exe + " " + string.Join(" ", args));
            psi.WorkingDirectory = dir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process p = Process.Start(psi);
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        public string Log(string name = "cm-put.txt")
        {
            string path = dir + "log/" + name;
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public string Text(string path)
        {
            return File.ReadAllText(dir + path);
        }

        public string[] Files(string folder, string pattern = "*")
        {
            return Directory.Exists(dir + folder) ? Directory.GetFiles(dir + folder, pattern).Select(f => File.ReadAllText(f)).ToArray() : new string[0];
        }

        /// <summary>What the stand-in holds for a room and date, or null.</summary>
        public string Held(string channel, string room, string date, string kind = "count")
        {
            string v;
            return stub.values.TryGetValue(channel + " " + room + " " + date + " " + kind, out v) ? v : null;
        }

        public void Dispose()
        {
            stub.Stop();
        }
    }
}
