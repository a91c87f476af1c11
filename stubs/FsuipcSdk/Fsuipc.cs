// Stand-in for the FSUIPC SDK's Fsuipc class, which talks to a running flight simulator on Windows.
// It is not the SDK: it holds a simulated offset area of 64 KiB in memory, so the program runs
// without a simulator. Only the members FsuipcModel calls are here.
using System;
using System.Collections.Generic;

namespace FsuipcSdk
{
    public class Fsuipc
    {
        private const int SizeOfArea = 0x10000;

        private class Request
        {
            public int token;
            public int offset;
            public int size;
            public byte[] dataToWrite;
        }

        private byte[] area = new byte[SizeOfArea];
        private List<Request> queue = new List<Request>();
        private Dictionary<int, byte[]> readResults = new Dictionary<int, byte[]>();
        private Dictionary<int, int> lastTokenAtOffset = new Dictionary<int, int>();
        private int nextToken = 1;
        private bool connected = false;

        public void FSUIPC_Initialization()
        {
            lock (area)
            {
                connected = false;
                queue.Clear();
                readResults.Clear();
                lastTokenAtOffset.Clear();
            }
        }

        /// <summary>
        /// Always connects and reports result 0, ignoring dwFSReq, whereas the SDK's FSUIPC_Open
        /// fails with an error result when no simulator is running.
        /// </summary>
        public bool FSUIPC_Open(int dwFSReq, ref int dwResult)
        {
            lock (area)
            {
                connected = true;
                dwResult = 0;
                return true;
            }
        }

        public void FSUIPC_Close()
        {
            lock (area)
            {
                connected = false;
                queue.Clear();
            }
        }

        public bool FSUIPC_Read(int dwOffset, int dwSize, ref int token, ref int dwResult)
        {
            return enqueue(dwOffset, dwSize, null, ref token, ref dwResult);
        }

        public bool FSUIPC_Write(int dwOffset, int dwSize, ref byte[] param, ref int token, ref int dwResult)
        {
            byte[] copy = new byte[dwSize];
            Buffer.BlockCopy(param, 0, copy, 0, dwSize);
            return enqueue(dwOffset, dwSize, copy, ref token, ref dwResult);
        }

        // Carries out the queued requests in order. The bytes read stay readable by their token
        // until a later Process reads the same offset again.
        public bool FSUIPC_Process(ref int dwResult)
        {
            lock (area)
            {
                if (!connected)
                {
                    dwResult = 1;
                    return false;
                }

                foreach (Request r in queue)
                {
                    if (r.dataToWrite != null)
                    {
                        Buffer.BlockCopy(r.dataToWrite, 0, area, r.offset, r.size);
                    }
                    else
                    {
                        byte[] read = new byte[r.size];
                        Buffer.BlockCopy(area, r.offset, read, 0, r.size);
                        int oldToken;
                        if (lastTokenAtOffset.TryGetValue(r.offset, out oldToken))
                            readResults.Remove(oldToken);
                        lastTokenAtOffset[r.offset] = r.token;
                        readResults[r.token] = read;
                    }
                }
                queue.Clear();
                dwResult = 0;
                return true;
            }
        }

        public bool FSUIPC_Get(ref int token, int dwSize, ref byte[] param)
        {
            lock (area)
            {
                byte[] read;
                if (!connected || !readResults.TryGetValue(token, out read))
                    return false;

                Buffer.BlockCopy(read, 0, param, 0, Math.Min(dwSize, read.Length));
                return true;
            }
        }

        private bool enqueue(int dwOffset, int dwSize, byte[] dataToWrite, ref int token, ref int dwResult)
        {
            lock (area)
            {
                if (!connected || dwOffset < 0 || dwSize < 0 || dwOffset + dwSize > SizeOfArea)
                {
                    dwResult = 1;
                    return false;
                }

                Request r = new Request();
                r.token = nextToken++;
                r.offset = dwOffset;
                r.size = dwSize;
                r.dataToWrite = dataToWrite;
                queue.Add(r);

                token = r.token;
                dwResult = 0;
                return true;
            }
        }
    }
}
