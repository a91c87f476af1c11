/*
 * xUnit tests of the FSUIPC commands through a running server backed by the in-memory stub. They
 * check the status label after start, a direct write read back at once, and offsets registered for
 * fetching on commit. Registered values are then asked for by offset. The standby frequency at
 * 0x3120 is answered from a cache and swapped with the active one at 0x0352 by a write to 0x3123.
 */
using System;
using System.Threading;
using Xunit;

namespace FSiOSvr.Tests
{
    public class FsuipcTests
    {
        private static byte[] Length(int length)
        {
            return BitConverter.GetBytes(length);
        }

        [Fact]
        public void StartConnectsToTheSimulator()
        {
            using (RunningServer server = new RunningServer())
            using (server.Start())
            {
                // Polls up to 100 times at 50 ms, about 5 seconds, since the status label changes
                // on the form's thread after start returns.
                for (int i = 0; i < 100 && (string)RunningServer.OnUi(() => server.form.lblFsuipcLog.Text) != "Connected"; i++)
                    Thread.Sleep(50);
                Assert.Equal("Connected", (string)RunningServer.OnUi(() => server.form.lblFsuipcLog.Text));
            }
        }

        [Fact]
        public void WrittenBytesAreReadBack()
        {
            using (RunningServer server = new RunningServer())
            using (Client client = server.Start())
            {
                // Flag 0 means success.
                Assert.Equal(0, client.Request(2002, 1, 0x0BC8, new byte[] { 1, 2, 3 }).flag);

                // A read's data is the byte count as a 4-byte int, and the reply holds exactly
                // that many bytes.
                BridgePacket read = client.Request(2001, 1, 0x0BC8, Length(3));
                Assert.Equal(0, read.flag);
                Assert.Equal(new byte[] { 1, 2, 3 }, read.data);

                // A count given in only two bytes is refused with flag 1.
                Assert.Equal(1, client.Request(2001, 1, 0x0BC8, new byte[] { 3, 0 }).flag);
            }
        }

        [Fact]
        public void RegisteredOffsetsAreFetchedAfterCommit()
        {
            using (RunningServer server = new RunningServer())
            using (Client client = server.Start())
            {
                client.Request(2002, 1, 0x0BC8, new byte[] { 1, 2, 3 });
                // With 0 as second argument the read is only registered; nothing is returned until
                // the commit at 917.
                Assert.Equal(0, client.Request(2001, 0, 0x0BC8, Length(2)).flag);
                // Overlaps the previous offset by one byte, so after the commit it holds {2, 3}
                // while 0x0BC8 holds {1, 2}.
                Assert.Equal(0, client.Request(2001, 0, 0x0BC9, Length(2)).flag);
                Assert.Equal(0, client.Request(2003, 0, 0, null).flag);

                // 2004 returns the bytes fetched for that offset at the last commit.
                Assert.Equal(new byte[] { 1, 2 }, client.Request(2004, 0, 0x0BC8, null).data);
                Assert.Equal(new byte[] { 2, 3 }, client.Request(2004, 0, 0x0BC9, null).data);
                // An offset never registered is refused.
                Assert.Equal(1, client.Request(2004, 0, 0x1234, null).flag);
            }
        }

        [Fact]
        public void Nav2StandbyComesFromTheCacheAndSwapsWithActive()
        {
            using (RunningServer server = new RunningServer())
            using (Client client = server.Start())
            {
                // The simulator holds 0 at 0x3120: the cached standby frequency answers.
                Assert.Equal(new byte[] { 0x80, 22 }, client.Request(2001, 1, 0x3120, Length(2)).data);
                // A toggle before the active frequency was ever read.
                Assert.Equal(0, client.Request(2002, 1, 0x3123, new byte[] { 1 }).flag);

                // Sets the active frequency, which the next line reads back unchanged.
                client.Request(2002, 1, 0x0352, new byte[] { 0x10, 0x11 });
                Assert.Equal(new byte[] { 0x10, 0x11 }, client.Request(2001, 1, 0x0352, Length(2)).data);

                // After the swap, the standby read gives the bytes written as active.
                Assert.Equal(0, client.Request(2002, 1, 0x3123, new byte[] { 1 }).flag);
                Assert.Equal(new byte[] { 0x10, 0x11 }, client.Request(2001, 1, 0x3120, Length(2)).data);
            }
        }
    }
}
