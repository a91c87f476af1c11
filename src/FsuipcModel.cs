/*
 * Wraps an FSUIPC connection. `start` opens it, and any failure starts a one-second timer that
 * counts down and calls `start` again. `writeToFS` and `readFromFS` share one lock. They queue a
 * write or a read, remember the returned token per offset, and when the packet's flag is 1 they
 * run `commitToFS`; reads then copy the bytes out with `FSUIPC_Get`. A cache keeps two-byte values
 * for NAV2STD and NAV2ACT, which is used when a NAV2STD read returns zero. `readFromFSValue` later
 * fetches a read whose token was stored earlier.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using FSiOSvr;


namespace FSiOSvr
{
    class FsuipcModel
        : IDisposable
    {
        /// <summary>
        /// Held by `writeToFS` and `readFromFS` so that queueing, processing and token bookkeeping
        /// from different callers do not interleave.
        /// </summary>
        private object objForSync;

        public BridgeModel modelBridge;

        /// <summary>
        /// Holds the last known two-byte value for the NAV2STD and NAV2ACT offsets.
        /// </summary>
        private FsuipcBridgeCache cacheBridge;

        /// <summary>
        /// Maps an offset to a small table with "token" and "length" from the latest successful
        /// queued read; `readFromFSValue` depends on it.
        /// </summary>
        Hashtable dicReadingToken;
        /// <summary>
        /// Maps an offset to the token of its latest successful write; a newer write to the same
        /// offset replaces the entry.
        /// </summary>
        Hashtable dicWritingToken;

        private FsuipcSdk.Fsuipc fsuIPC;
        private frmMain mainForm;

        /// <summary>
        /// Drives the reconnect countdown. The constructor does not start it; only `procReconnect`
        /// does.
        /// </summary>
        System.Timers.Timer timerForFsuipcUpdate;

        /// <summary>
        /// Ticks left before a retry; reset to 5 after each retry and on `stop`.
        /// </summary>
        int waitCount;

        /// Destructor.
        ~FsuipcModel()
        {
            // The finalizer passes false, so the timer, which may already be finalized, is left
            // alone.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool disposing)
        {
            // Managed objects are released only on an explicit `Dispose()` call.
            if (disposing)
            {
                timerForFsuipcUpdate.Dispose();
            }
        }

        public void showLog(string stringMessage)
        {
            Console.WriteLine("FSUIPC-LOG :: " + stringMessage);
            // `Elapsed` of a System.Timers.Timer runs on a thread-pool thread, so this form call
            // also happens off the UI thread during the countdown.
            this.mainForm.setFsuipcLog(stringMessage);
        }


        public FsuipcModel(frmMain aForm)
        {
            this.mainForm = aForm;

            fsuIPC = new FsuipcSdk.Fsuipc();
            objForSync = new object();

            cacheBridge = new FsuipcBridgeCache();                    

            dicReadingToken = new Hashtable();
            dicWritingToken = new Hashtable();

            // 주파수가 없을 때 실행되지 않도록 보완
            byte[] preferTemp = new byte[2] { 0x00 | 0x80, 22 };   // |0x80 하면 양수로 적용됨.

            // Field initializers run before this body, so the offset is already 0x3120 here.
            // Seeding the cache gives a NAV2STD read that returns zero a fallback before any real
            // value is seen.
            cacheBridge.setValue(offsetForNAV2STD, 2, ref preferTemp);


            waitCount = 5;
            this.timerForFsuipcUpdate = new System.Timers.Timer();
            this.timerForFsuipcUpdate.Interval = 1000;
            // Nothing connects until the owner calls `start`.
            this.timerForFsuipcUpdate.Elapsed += new System.Timers.ElapsedEventHandler(this.timerForFsuipcUpdate_Elapsed);
        }


        public void timerForFsuipcUpdate_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Trace from 5: the ticks log 5, 4, 3, 2, 1 and 0. On the sixth tick `waitCount` drops
            // to -1, so the retry comes about six seconds after `procReconnect`.
            showLog("Waiting FS in " + waitCount.ToString() + " seconds.");

            waitCount--;

            if(waitCount < 0)
            {
                // The timer is stopped and the count reset before `start`. A failed attempt's
                // `procReconnect` then begins a fresh full countdown.
                timerForFsuipcUpdate.Stop();
                waitCount = 5;
                this.start();
            }
        }


        private void procReconnect()
        {
            // Repeated failures all land here. The countdown continues from the current
            // `waitCount` rather than restarting.
            timerForFsuipcUpdate.Start();
        }

        public void stop()
        {
            // The timer is stopped together with closing, so no pending retry reopens the
            // connection after a stop.
            fsuIPC.FSUIPC_Close();
            timerForFsuipcUpdate.Stop();

            showLog("-");

            waitCount = 5;
        }


        int dwFSReq = 0;
        int dwResult= -1;

        bool result = false;
        public void start()
        {                                
            // Reinitializes before every open attempt, including timer-driven retries.
            fsuIPC.FSUIPC_Initialization();

            showLog("Try to connect FS...");
            try
            {
                // An exception counts as a failed open, just like a false result.
                result = fsuIPC.FSUIPC_Open(dwFSReq, ref dwResult);
            }
            catch(Exception e)
            {
                result = false;
                Console.WriteLine("Failed to open FSUIPC_Open : " + e.ToString());
            }

            if (!result)
            {
                showLog("Can't connect to FS.");

                // Failure schedules a retry instead of throwing; callers learn of it only through
                // the log.
                procReconnect();

                return;
            }

            showLog("Connected");
        }

        int offsetForNAV2STD = 0x3120;
        int offsetForNAV2ACT = 0x352;
        int offsetForRADIOTG = 0x3123;

        // Return 
        // 0 : None Error
        // 1 : WriteProcess failed
        // 2 : Commit failed
        public byte writeToFS(BridgePacket aPacket)
        {
            // The same lock as `readFromFS`, so a write and its optional process cannot slip
            // between another caller's read and get.
            lock (objForSync)
            {
                int token = 0;
                int dwerror = 0;

                bool result = false;
                try
                {
                    // `FSUIPC_Write` only queues the bytes; they reach the simulator when
                    // `FSUIPC_Process` runs.
                    result = fsuIPC.FSUIPC_Write(aPacket.offs, aPacket.data.Length, ref aPacket.data, ref token, ref dwerror);
                }
                catch (Exception e)
                {
                    Console.WriteLine("FSUIPC_Write Failed : " + e.ToString());
                    result = false;
                }

                if (result)
                {
                    // `Hashtable.Add` throws on a duplicate key, so any older token is removed
                    // first.
                    if (dicWritingToken.ContainsKey(aPacket.offs))
                    {
                        dicWritingToken.Remove(aPacket.offs);
                    }
                    dicWritingToken.Add(aPacket.offs, token);
                }
                else
                {
                    // Any failed write starts the reconnect countdown and returns 1.
                    this.procAfterFailedWorkingWithFSUIPC();
                    Console.WriteLine("WriteToFS-WRITE failed");
                    return 1;
                }

                // If this write/read requires processing to trigger it, 
                // write the FSUIPC_Process call after the write.
                if (aPacket.flag == 1)
                {
                    // Only flag 1 processes now; other flags leave the write queued for a later
                    // `commitToFS` and still return 0.
                    byte commitResult = commitToFS();

                    if (commitResult != 0)
                    {
                        this.procAfterFailedWorkingWithFSUIPC();
                        return 2;
                    }
                    else
                    {   // 캐시에 잡음.
                        

                        // The cache changes only after processing succeeded, so it follows values
                        // actually sent.
                        if (aPacket.offs == offsetForRADIOTG)
                        {
                            if (aPacket.data[0] == 1)
                            {
                                // A radio-toggle write whose first byte is 1 makes the cached
                                // two-byte entries of NAV2STD and NAV2ACT trade places.
                                this.cacheBridge.swapTwoOffsetValue(offsetForNAV2STD, offsetForNAV2ACT, 2);
                            }
                        }else
                            if (aPacket.offs == offsetForNAV2STD)
                            {
                                this.cacheBridge.setValue(offsetForNAV2STD, 2, ref aPacket.data);
                            }
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns 0 on success and 1 on failure. It already calls
        /// `procAfterFailedWorkingWithFSUIPC` itself, so callers here that do the same issue the
        /// timer start twice.
        /// </summary>
        public byte commitToFS()
        {
            int dwCause = 0;
            
            bool result = false;
            try
            {
                result = fsuIPC.FSUIPC_Process(ref dwCause);
            }
            catch (Exception e)
            {
                result = false;
                Console.WriteLine("FSUIPC_Process Failed : " + e.ToString());
            }

            if (!result)
            {
                this.procAfterFailedWorkingWithFSUIPC();

                Console.WriteLine("WriteToFS-PROCESS failed");
                return 1;
            }

            return 0;
        }

        // Return 
        // 0 : None Error
        // 1 : ReadProcess failed
        // 2 : Commit failed
        public byte readFromFS(BridgePacket aPacket)
        {
            lock(objForSync)
            {
                int token = 0;

                // The first four bytes of the incoming data carry the requested length as an Int32
                // in machine byte order. For example, {8,0,0,0} on a little-endian machine asks
                // for 8 bytes.
                if (aPacket.data == null || aPacket.data.Length < sizeof(int))
                {
                    Console.WriteLine("readFromFS failed : invalid length field");
                    return 1;
                }

                int length = BitConverter.ToInt32(aPacket.data, 0);

                if (length < 0)
                {
                    Console.WriteLine("readFromFS failed : invalid length " + length.ToString());
                    return 1;
                }

                int dwerror = 0;

                // Cleared so that every early return leaves the packet with null data rather than
                // the length field.
                aPacket.data = null;

                bool result = false;
                try
                {
                    // `FSUIPC_Read` only registers the request; `token` identifies it for a later
                    // `FSUIPC_Get`.
                    result = fsuIPC.FSUIPC_Read(aPacket.offs, length, ref token, ref dwerror);
                }
                catch (Exception e)
                {
                    Console.WriteLine("FSUIPC_Read Failed : " + e.ToString());
                    result = false;
                }

                if (result)
                {
                    if (dicReadingToken.ContainsKey(aPacket.offs))
                    {
                        dicReadingToken.Remove(aPacket.offs);
                    }
                    // Both token and length are stored, so `readFromFSValue` can size its buffer
                    // without the original packet.
                    Hashtable table = new Hashtable();
                    table.Add("token", token);
                    table.Add("length", length);

                    dicReadingToken.Add(aPacket.offs, table);
                }
                else
                {
                    this.procAfterFailedWorkingWithFSUIPC();
                    Console.WriteLine("readFromFS failed");
                    return 1;
                }

                // If this write/read requires processing to trigger it, 
                // write the FSUIPC_Process call after the write.
                if (aPacket.flag == 1)
                {
                    byte commitResult = 0;

                    try
                    {
                        commitResult = commitToFS();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ReadFS Error occured in during commit :" + e.ToString());
                        commitResult = 1;
                    }

                    if (commitResult != 0)
                    {
                        this.procAfterFailedWorkingWithFSUIPC();
                        return 2;
                    }

                    // The buffer gets exactly the requested length before `FSUIPC_Get` fills it.
                    aPacket.data = new byte[length];

                    try
                    {
                        result = fsuIPC.FSUIPC_Get(ref token, length, ref aPacket.data);
                    }
                    catch (Exception e)
                    {
                        result = false;
                        Console.WriteLine("FSUIPC_Get Failed : " + e.ToString());
                    }

                    if (result)
                    {
                        // Each successful NAV2ACT read refreshes its cache entry.
                        if (aPacket.offs == offsetForNAV2ACT)
                        {
                            this.cacheBridge.setValue(offsetForNAV2ACT, 2, ref aPacket.data);
                        }
                        else
                            if (aPacket.offs == offsetForNAV2STD)
                            {
                                // The first two bytes are read as an Int16, so a NAV2STD read
                                // needs a length of at least 2. A value of 0 is replaced by the
                                // cached bytes; any nonzero value, such as 0x0440 (1088), becomes
                                // the new cache entry.
                                int tempFreq = BitConverter.ToInt16(aPacket.data, 0);   // 0000 0440 (1088 ) 
                                if (tempFreq == 0)
                                {
                                    // get data from cache
                                    this.cacheBridge.getValue(offsetForNAV2STD, ref aPacket.data);
                                }
                                else
                                {
                                    this.cacheBridge.setValue(offsetForNAV2STD, 2, ref aPacket.data);
                                }
                            }
                    }
                    else
                    {
                        this.procAfterFailedWorkingWithFSUIPC();
                        Console.WriteLine("Failed to receive value from FS.");
                        return 1;
                    }
                    
                }
                // Also 0 when the flag is not 1; the data then stays null until `readFromFSValue`
                // collects it.
                return 0;
            }
        }

        /// <summary>
        /// Returns 1 if the offset has no stored read. It is only meaningful after a `commitToFS`
        /// has run since that read was queued, and the stored token stays, so the same read can be
        /// fetched again.
        /// </summary>
        public byte readFromFSValue(BridgePacket aPacket)
        {                             
            int token = 0;
            int length = 0;
            if (!this.dicReadingToken.ContainsKey(aPacket.offs))
            {
                return 1;
            }

            Hashtable table = (Hashtable)this.dicReadingToken[aPacket.offs];
            token = (int)table["token"];
            length = (int)table["length"];


            aPacket.data = new byte[length];

            bool result = false;
            try
            {
                result = fsuIPC.FSUIPC_Get(ref token, length, ref aPacket.data);
            }
            catch (Exception e)
            {
                result = false;
                Console.WriteLine("FSUIPC_Get Failed : " + e.ToString());
            }

            if (!result)
            {
                this.procAfterFailedWorkingWithFSUIPC();
                Console.WriteLine("Failed to receive value from FS.");
                return 1;
            }

            return 0;
        }

        
        /// <summary>
        /// Every failed FSUIPC call funnels here. It only starts the retry countdown and does not
        /// close the connection.
        /// </summary>
        private void procAfterFailedWorkingWithFSUIPC()
        {
            procReconnect();
        }
    }
}
