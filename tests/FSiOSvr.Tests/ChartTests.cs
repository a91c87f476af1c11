/*
 * xUnit tests that drive a running server through a client. They cover browsing the chart folder,
 * entering and leaving subfolders, downloading a file in chunks and refusing paths that leave the
 * chart folder. They also check that the chart folder is stored in setting.ini without disturbing
 * other sections, and that console output reaches log.txt when the settings ask for it. A listing
 * reply is a run of packets that starts with flag 2 and ends with flag 3. A single flag-1 packet
 * means refusal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace FSiOSvr.Tests
{
    public class ChartTests
    {
        /// <summary>
        /// Assumes data is not null.
        /// </summary>
        private static string Text(BridgePacket packet)
        {
            return Encoding.UTF8.GetString(packet.data);
        }

        private static byte[] Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        // A chart folder with a subfolder, a PDF at the top and one of several blocks below.
        private static string MakeChartFolder(out byte[] largePdf)
        {
            // The layout is a root with subfolder RKSI, a 300-byte a.pdf, a non-PDF note.txt and a
            // 5000-byte RKSI/arr.pdf.
            string charts = RunningServer.NewTempFolder();
            Directory.CreateDirectory(Path.Combine(charts, "RKSI"));
            File.WriteAllBytes(Path.Combine(charts, "a.pdf"), new byte[300]);
            // The listing at 790 has only RKSI and a.pdf as entries, so this file must be left
            // out.
            File.WriteAllText(Path.Combine(charts, "note.txt"), "not a chart");
            largePdf = new byte[5000];
            // The fixed seed gives the same bytes each run, and non-zero content makes misordered
            // chunks fail the comparison.
            new Random(7).NextBytes(largePdf);
            File.WriteAllBytes(Path.Combine(charts, "RKSI", "arr.pdf"), largePdf);
            return charts;
        }

        private static RunningServer ServerOnCharts(string charts)
        {
            RunningServer server = new RunningServer();
            // Runs on the form's thread through OnUi.
            RunningServer.OnUi(() => { server.form.modelCF.setBasePath(charts); return null; });
            return server;
        }

        [Fact]
        public void ClientBrowsesAndDownloadsCharts()
        {
            byte[] largePdf;
            string charts = MakeChartFolder(out largePdf);
            using (RunningServer server = ServerOnCharts(charts))
            using (Client client = server.Start())
            {
                List<BridgePacket> list = client.RequestList(3002, 0, null);
                // Entries sit at index 2 (the folder) and 3 (the file), between the flag-4 and
                // flag-6 packets.
                Assert.Equal(new byte[] { 2, 4, 6, 5, 3 }, list.ConvertAll(p => p.flag).ToArray());
                Assert.Equal("RKSI", Text(list[2]));
                Assert.Equal("a.pdf", Text(list[3]));

                Assert.Equal(0, client.Request(3005, 0, 0, Bytes("RKSI")).flag);
                // The flag-4 packet names the current folder relative to the root, "RKSI" after
                // entering it.
                List<BridgePacket> path = client.RequestList(3006, 0, null);
                Assert.Equal(new byte[] { 2, 4, 3 }, path.ConvertAll(p => p.flag).ToArray());
                Assert.Equal("RKSI", Text(path[1]));
                Assert.Equal("RKSI", Text(client.RequestList(3002, 0, null)[1]));

                List<BridgePacket> download = client.RequestList(3003, 0, Bytes("arr.pdf"));
                // Three flag-7 packets carry the file, and their data joined in order must equal
                // arr.pdf.
                Assert.Equal(new byte[] { 2, 7, 7, 7, 3 }, download.ConvertAll(p => p.flag).ToArray());
                // The first packet's data holds the chunk count, 3 here.
                Assert.Equal(3u, BitConverter.ToUInt32(download[0].data, 0));
                Assert.Equal(largePdf, download.Where(p => p.flag == 7).SelectMany(p => p.data).ToArray());

                // 3004 goes up one folder; back at the root the path reply has no flag-4 packet.
                Assert.Equal(0, client.Request(3004, 0, 0, null).flag);
                Assert.Equal(new byte[] { 2, 3 }, client.RequestList(3006, 0, null).ConvertAll(p => p.flag).ToArray());
            }
        }

        [Fact]
        public void RequestsOutsideTheChartFolderAreRefused()
        {
            byte[] largePdf;
            string charts = MakeChartFolder(out largePdf);
            // These siblings share the chart folder's path as a prefix, so a check on the path
            // string alone would let them through.
            File.WriteAllBytes(charts + "-outside.pdf", new byte[10]);
            Directory.CreateDirectory(charts + "-outside");
            using (RunningServer server = ServerOnCharts(charts))
            using (Client client = server.Start())
            {
                // At the root, going up is refused.
                Assert.Equal(1, client.Request(3004, 0, 0, null).flag);
                Assert.Equal(1, client.Request(3005, 0, 0, Bytes("nowhere")).flag);
                Assert.Equal(1, client.Request(3005, 0, 0, Bytes("..")).flag);
                // Climbs out and into the sibling by a relative path; it must be refused.
                Assert.Equal(1, client.Request(3005, 0, 0, Bytes("../" + Path.GetFileName(charts) + "-outside")).flag);
                // A missing file is refused with a single flag-1 packet.
                Assert.Equal(new byte[] { 1 }, client.RequestList(3003, 0, Bytes("none.pdf")).ConvertAll(p => p.flag).ToArray());
                Assert.Equal(new byte[] { 1 }, client.RequestList(3003, 0, Bytes("../" + Path.GetFileName(charts) + "-outside.pdf")).ConvertAll(p => p.flag).ToArray());
            }
        }

        [Fact]
        public void ChartFolderIsKeptInTheSettingsFile()
        {
            string dataFolder = RunningServer.NewTempFolder();
            // Seeds another section so 842 can check that saving the chart folder keeps it.
            File.WriteAllText(Path.Combine(dataFolder, "setting.ini"), "[log]\r\ntoFile=false\r\n");
            // With no stored chart folder, the default is the user's Personal folder.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), new ChartFileModel(dataFolder).getBasePath());

            byte[] largePdf;
            // Each step uses a new ChartFileModel, so only the file carries the value between
            // them. As GetIniValue returns the first match, a duplicated key line instead of an
            // overwrite would make 841 read the first path.
            new ChartFileModel(dataFolder).setBasePath(MakeChartFolder(out largePdf));
            string charts = MakeChartFolder(out largePdf);
            new ChartFileModel(dataFolder).setBasePath(charts);

            Assert.Equal(charts, new ChartFileModel(dataFolder).getBasePath());
            Assert.Equal("false", new INIUtil(dataFolder).GetIniValue("log", "toFile"));
        }

        [Fact]
        public void ConsoleOutputGoesToTheLogFileWhenSet()
        {
            // Kept so the finally block can restore the console after the log setting redirects
            // it.
            TextWriter stdout = Console.Out;
            TextWriter stderr = Console.Error;
            // The ini text given here is seeded into the server's data folder and turns logging to
            // file on.
            RunningServer server = new RunningServer("[log]\ntoFile=true\n");
            try
            {
                using (server.Start())
                    server.WaitForServerStatus("Connected client : 1");
            }
            finally
            {
                // Disposal and restoring the console happen before log.txt is read.
                server.Dispose();
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
            // Each status line appears in the log with the "SERVER-LOG :: " prefix.
            Assert.Contains("SERVER-LOG :: Connected client : 1", File.ReadAllText(Path.Combine(server.dataFolder, "log.txt")));
        }
    }
}
