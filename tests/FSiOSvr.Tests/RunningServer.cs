/*
 * Test helpers that run the real main window and talk to it as a client would. RunningServer
 * points the data folder at a fresh temporary folder through XDG_CONFIG_HOME, then builds and
 * shows the form on one shared UI thread. Every later touch of the form goes through OnUi, which
 * uses Control.Invoke to run work on that thread. Start sets the port field, clicks the start
 * button and returns a Client connected to that port. Client frames packets by hand: Send writes a
 * BridgePacket's bytes, and Receive reads an 11-byte header and then the data length that the
 * header names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FSiOSvr.Tests
{
    // The program's main window, made on a thread with a message loop as under Application.Run,
    // with its data folder in a temporary folder.
    class RunningServer : IDisposable
    {
        /// <summary>
        /// Created once per test process and reused by every RunningServer; its handle lets Invoke
        /// reach the UI thread.
        /// </summary>
        private static Control ui;

        public frmMain form;
        public string dataFolder;
        public int port;

        public RunningServer(string settings = null)
        {
            string configHome = NewTempFolder();
            dataFolder = Path.Combine(configHome, "FSiOSvr");
            Directory.CreateDirectory(dataFolder);
            // The settings file is written only when settings text is given; otherwise the data
            // folder starts empty.
            if (settings != null)
                File.WriteAllText(Path.Combine(dataFolder, "setting.ini"), settings);
            // Each RunningServer overwrites this variable for the whole process, pointing it at
            // its own new folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);

            form = (frmMain)OnUi(() => { frmMain f = new frmMain(); f.Show(); return f; });
        }

        public static string NewTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fsiosvr-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused loopback port; the listener is stopped at once
            // so the server can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int freePort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return freePort;
        }

        public static object OnUi(Func<object> work)
        {
            // The lock ensures only one UI thread is started, even if two callers arrive together.
            lock (typeof(RunningServer))
            {
                if (ui == null)
                {
                    ManualResetEvent ready = new ManualResetEvent(false);
                    Thread thread = new Thread(() =>
                    {
                        ui = new Control();
                        // Reading Handle forces the window handle to exist, which Invoke needs
                        // before other threads can hand it work.
                        IntPtr handle = ui.Handle;
                        // The waiting caller is woken only once the handle exists, so the first
                        // Invoke below cannot run too early.
                        ready.Set();
                        // Application.Run with no form keeps the message loop going for the rest
                        // of the process.
                        Application.Run();
                    });
                    // Windows Forms controls need a single-threaded apartment; the background flag
                    // lets the test process exit without ending this loop.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.IsBackground = true;
                    thread.Start();
                    ready.WaitOne();
                }
            }
            // Invoke blocks until work has run on the UI thread and returns its result; an
            // exception thrown inside work is rethrown on the calling thread.
            return ui.Invoke(work);
        }

        public Client Start()
        {
            return Start(FreePort());
        }

        public Client Start(int newPort)
        {
            port = newPort;
            // Both steps run in one UI call, so the port field already holds the new value when
            // the start button is clicked.
            OnUi(() => { form.numPort.Value = port; form.btnStart.PerformClick(); return null; });
            return new Client(port);
        }

        public void Stop()
        {
            OnUi(() => { form.btnStop.PerformClick(); return null; });
        }

        public string ServerStatus()
        {
            return (string)OnUi(() => form.lblServerLog.Text);
        }

        public void WaitForServerStatus(string expected)
        {
            // The status is polled at most 100 times, 50 ms apart, for about five seconds, before
            // the assertion below reports the last status seen.
            for (int i = 0; i < 100 && ServerStatus() != expected; i++)
                Thread.Sleep(50);
            Assert.Equal(expected, ServerStatus());
        }

        // Stop while a client is still being let go races with it, so that comes first.
        public void Dispose()
        {
            if ((bool)OnUi(() => form.btnStop.Enabled))
                WaitForServerStatus("Waiting connection...");
            OnUi(() => { form.Close(); return null; });
        }
    }

    // A client as the app is one: packets over TCP on 127.0.0.1.
    class Client : IDisposable
    {
        private TcpClient tcp;
        private NetworkStream stream;
        /// <summary>
        /// Each sent packet takes the next number; as a ushort, the counter wraps to 0 after 65535.
        /// </summary>
        private ushort nextSequ = 1;

        public Client(int port)
        {
            tcp = new TcpClient();
            tcp.Connect(IPAddress.Loopback, port);
            stream = tcp.GetStream();
            // Reads give up after 5000 ms with an IOException, so a test fails instead of hanging
            // when no answer comes.
            stream.ReadTimeout = 5000;
        }

        public void Send(ushort code, byte flag, int offset, byte[] data)
        {
            BridgePacket packet = new BridgePacket(null);
            packet.sequ = nextSequ++;
            packet.code = code;
            packet.flag = flag;
            packet.offs = offset;
            packet.data = data;
            stream.Write(packet.byteTotalPacket(), 0, packet.sizeOfTotalPacket());
        }

        public BridgePacket Receive()
        {
            // The header is read in the machine's byte order: sequ at bytes 0-1, code at 2-3, flag
            // at 4, offs at 5-8 and the data length at 9-10, 11 bytes in all.
            byte[] head = ReadExactly(11);
            BridgePacket packet = new BridgePacket(null);
            packet.sequ = BitConverter.ToUInt16(head, 0);
            packet.code = BitConverter.ToUInt16(head, 2);
            packet.flag = head[4];
            packet.offs = BitConverter.ToInt32(head, 5);
            // A length of 0 gives an empty data array.
            packet.data = ReadExactly(BitConverter.ToUInt16(head, 9));
            return packet;
        }

        public BridgePacket Request(ushort code, byte flag, int offset, byte[] data)
        {
            Send(code, flag, offset, data);
            return Receive();
        }

        // Packets up to the one with flag 3 (end) or 1 (refused).
        public List<BridgePacket> RequestList(ushort code, int offset, byte[] data)
        {
            // The request always goes out with flag 0.
            Send(code, 0, offset, data);
            List<BridgePacket> packets = new List<BridgePacket>();
            do
            {
                packets.Add(Receive());
            } while (packets[packets.Count - 1].flag != 3 && packets[packets.Count - 1].flag != 1);
            return packets;
        }

        private byte[] ReadExactly(int size)
        {
            byte[] buffer = new byte[size];
            // A single Read may return fewer bytes than asked for, so the loop runs until the
            // buffer is full.
            for (int read = 0; read < size; )
            {
                int len = stream.Read(buffer, read, size - read);
                // A read of zero bytes means the server closed the connection before the full
                // amount arrived.
                if (len == 0)
                    throw new EndOfStreamException();
                read += len;
            }
            return buffer;
        }

        public void Dispose()
        {
            tcp.Close();
        }
    }
}
