/*
 * Tests of the server's connection handling and of two simple requests, each run against its own
 * RunningServer. They follow the number of connected clients through the status label and check
 * which port accepts connections after Stop and after a port change. They also check the answer to
 * the version request and to the flight plan request, whose lines are read from the window's text
 * box.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Xunit;

namespace FSiOSvr.Tests
{
    public class ServerTests
    {
        [Fact]
        public void StartCountsClientsAndStopRefusesThem()
        {
            using (RunningServer server = new RunningServer())
            {
                // The first client is not in a using block, so it stays connected while the second
                // client and the reset client come and go; it is disposed by hand later.
                Client first = server.Start();
                server.WaitForServerStatus("Connected client : 1");
                using (Client second = new Client(server.port))
                    server.WaitForServerStatus("Connected clients : 2");
                server.WaitForServerStatus("Connected client : 1");
                // A client that resets the connection is let go as well.
                TcpClient reset = new TcpClient();
                reset.Connect(IPAddress.Loopback, server.port);
                server.WaitForServerStatus("Connected clients : 2");
                // Linger on with a zero timeout makes Close send a reset instead of a normal
                // shutdown.
                reset.Client.LingerState = new LingerOption(true, 0);
                reset.Client.Close();
                server.WaitForServerStatus("Connected client : 1");
                first.Dispose();
                server.WaitForServerStatus("Waiting connection...");

                server.Stop();
                // With the listener stopped, the connection attempt is refused.
                Assert.Throws<SocketException>(() => new Client(server.port));
            }
        }

        [Fact]
        public void StartAfterPortChangeListensOnTheNewPort()
        {
            using (RunningServer server = new RunningServer())
            {
                // Connecting once shows the first port is served; the test then waits for that
                // client to be let go before stopping, as Dispose does.
                server.Start().Dispose();
                int oldPort = server.port;
                server.WaitForServerStatus("Waiting connection...");
                server.Stop();

                int newPort = RunningServer.FreePort();
                // FreePort can return the port just released, so it is asked again until the two
                // ports differ.
                while (newPort == oldPort)
                    newPort = RunningServer.FreePort();
                using (Client client = server.Start(newPort))
                    Assert.Equal(1001, client.Request(1001, 0, 0, null).code);
                Assert.Throws<SocketException>(() => new Client(oldPort));
            }
        }

        [Fact]
        public void VersionAnswersTheProgramVersion()
        {
            using (RunningServer server = new RunningServer())
            using (Client client = server.Start())
            {
                BridgePacket answer = client.Request(1001, 0, 0, null);

                Assert.Equal(1001, answer.code);
                // The answer data is the assembly version string, encoded as UTF-8.
                Assert.Equal(typeof(frmMain).Assembly.GetName().Version.ToString(), Encoding.UTF8.GetString(answer.data));
            }
        }

        [Fact]
        public void FlightPlanSendsEachLineOfTheWindow()
        {
            using (RunningServer server = new RunningServer())
            using (Client client = server.Start())
            {
                // The text has four lines, one of them empty, plus a trailing line break; the
                // lambda returns the assigned string, which satisfies OnUi's Func<object>.
                RunningServer.OnUi(() => server.form.txtFlightPlan.Text = "RKSI\r\nBOPTA\r\n\r\nRJTT\r\n");

                client.Send(3001, 0, 0, null);
                // Exactly three packets are read, since the empty line and the text after the
                // trailing break are expected to be skipped.
                BridgePacket[] lines = { client.Receive(), client.Receive(), client.Receive() };

                // Flag 2 marks the first line, 0 a middle line and 3 the last line.
                Assert.Equal(new byte[] { 2, 0, 3 }, new[] { lines[0].flag, lines[1].flag, lines[2].flag });
                Assert.Equal("RKSI", Encoding.UTF8.GetString(lines[0].data));
                Assert.Equal("BOPTA", Encoding.UTF8.GetString(lines[1].data));
                Assert.Equal("RJTT", Encoding.UTF8.GetString(lines[2].data));
            }
        }
    }
}
