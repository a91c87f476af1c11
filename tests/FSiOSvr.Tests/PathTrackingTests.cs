/*
 * Tests drive position tracking through a running server. The first test speaks the client
 * protocol over TCP: it turns tracking on, writes latitude and longitude offsets, asks for the
 * position text and reads back the recorded path. The second test calls the form's models directly
 * on the test thread to check how the position text is formatted under a German culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using Xunit;

namespace FSiOSvr.Tests
{
    public class PathTrackingTests
    {
        // 22.5 and 11.25 degrees in FSUIPC's units.
        private static readonly byte[] latitude = BitConverter.GetBytes(10001750L << 30);
        private static readonly byte[] longitude = BitConverter.GetBytes(1L << 59);

        [Fact]
        public void TrackingRecordsEachPositionAsked()
        {
            using (RunningServer server = new RunningServer())
            using (Client client = server.Start())
            {
                // Code 3007 with offset 2 carries the on/off byte and is expected to echo it back;
                // offset 1 reads the state.
                Assert.Equal(new byte[] { 1 }, client.Request(3007, 0, 2, new byte[] { 1 }).data);
                Assert.Equal(new byte[] { 1 }, client.Request(3007, 0, 1, null).data);

                client.Request(2002, 1, 0x0560, latitude);
                client.Request(2002, 1, 0x0568, longitude);
                // Offset 4 is expected to answer with the current position as "latitude,longitude"
                // text and, while tracking is on, to add that position to the path.
                Assert.Equal("22.5,11.25", Encoding.UTF8.GetString(client.Request(3007, 0, 4, null).data));
                client.Request(2002, 1, 0x0560, BitConverter.GetBytes(-(10001750L << 30)));
                client.Request(2002, 1, 0x0568, BitConverter.GetBytes(-(1L << 59)));
                Assert.Equal("-22.5,-11.25", Encoding.UTF8.GetString(client.Request(3007, 0, 4, null).data));

                // The path comes back as a list: a flag 2 packet first, one flag 0 packet per
                // recorded position, and a flag 3 packet to end it.
                List<BridgePacket> path = client.RequestList(3007, 3, null);
                Assert.Equal(new byte[] { 2, 0, 0, 3 }, path.ConvertAll(p => p.flag).ToArray());
                Assert.Equal("22.5,11.25", Encoding.UTF8.GetString(path[1].data));
                Assert.Equal("-22.5,-11.25", Encoding.UTF8.GetString(path[2].data));

                // Off keeps the record; on again starts a new one.
                Assert.Equal(new byte[] { 0 }, client.Request(3007, 0, 2, new byte[] { 0 }).data);
                client.Request(3007, 0, 4, null);
                // The count stays at 4 because the position asked while tracking was off was not
                // added.
                Assert.Equal(4, client.RequestList(3007, 3, null).Count);
                client.Request(3007, 0, 2, new byte[] { 1 });
                // Turning tracking on again leaves only the opening and closing packets, 2 in all.
                Assert.Equal(2, client.RequestList(3007, 3, null).Count);
            }
        }

        [Fact]
        public void PositionTextUsesADotWhateverTheCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            using (RunningServer server = new RunningServer())
            {
                // German culture writes 22.5 as "22,5", so the expected text only matches if the
                // formatting ignores the thread culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    // No client is connected here, so the writes go straight to modelFS from the
                    // test thread, the same thread whose culture was changed.
                    server.form.modelFS.start();
                    BridgePacket write = new BridgePacket(null);
                    write.flag = 1;
                    write.offs = 0x0560;
                    write.data = latitude;
                    server.form.modelFS.writeToFS(write);
                    write.offs = 0x0568;
                    write.data = longitude;
                    server.form.modelFS.writeToFS(write);

                    // The position text is built from the last written offsets only after this
                    // refresh call.
                    server.form.modelPT.refreshLastLatitudeAndLongitude();
                    Assert.Equal("22.5,11.25", server.form.modelPT.stringLastLatitudeAndLongitude());
                }
                finally
                {
                    // The culture belongs to the test thread, so it is restored even when an
                    // assertion fails, keeping it out of later tests on that thread.
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            }
        }
    }
}
