/*
 * Sits between the TCP listener, each connected client and the simulator, chart-folder and
 * path-tracking models. Connector objects register here through addNewClient, decode incoming
 * packets and hand each one to procDividePacketReceived, which switches on the packet code and
 * calls the matching model. Replies are new BridgePacket objects that copy only the originating
 * connector, and they go back to that connector alone: asynchronously for most codes,
 * synchronously for the PDF transfer, which runs on a separate thread. Multi-part replies are a
 * start packet (flag 2), then item packets, then an end packet (flag 3). The client list drives
 * the connection status shown on the main form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net.Sockets; //TCP


namespace FSiOSvr
{
    class BridgeModel
    {
        private frmMain mainForm;
        Listener listener;
        /// <summary>
        /// modelFS, modelCF and modelPT are never assigned in this class, and the dispatcher uses
        /// them without null checks. Each must be set before a client sends codes in the 2000
        /// range, 3002 to 3006, or 3007.
        /// </summary>
        public FsuipcModel modelFS;
        public ChartFileModel modelCF;
        public PathTrackingModel modelPT;
        /// <summary>
        /// Holds Connector objects in connection order. An entry is removed when its connection
        /// closes, and the count drives the status text.
        /// </summary>
        ArrayList arrayClients;


        /// <summary>
        /// Size in bytes of each PDF block sent for code 3003. It is also the divisor for the block
        /// count announced in the start packet.
        /// </summary>
        private int lengthOfFileBlock = 2048;

        /// <summary>
        /// Lets procChartSendToClient be started with BeginInvoke, so a file transfer runs
        /// asynchronously and the receive callback can return and read the next header.
        /// </summary>
        private delegate void SendPDFToClient(BridgePacket aPacket);

        public BridgeModel(frmMain aFrmMain)
        {
            // Creates the listener with a back reference to this model, then fills the form's IP,
            // port and address list before start is ever called.
            mainForm = aFrmMain;
            listener = new Listener(this);
            arrayClients = new ArrayList();
 
            collectServerInfo();
        }

        public void start() 
        {
            startListen();
        }

        public void stop() 
        {
            // Stops accepting first, so no client can be added while the existing ones are closed
            // and the list is cleared.
            stopListen();
            disconnectAllClients();
        }

        private void stopListen()
        {
            listener.stop();
        }

        private void startListen() 
        {
            // The port is read from the form on every start, so a changed setting takes effect on
            // the next start. The displayed server info is refreshed to match before listening
            // begins.
            listener.setServerPort( mainForm.userSettedPortNo() );
            collectServerInfo();
            listener.start();
        }


        private void collectServerInfo()
        {
            // Refreshes the listener's local address data before the form reads it, so the view
            // shows current values.
            listener.refreshLocalStatus();

            mainForm.setIPinView( listener.serverIP() );
            mainForm.setPORTinView( listener.serverPort() );
            mainForm.setListIPinView(listener.arrayIPAddress);
        }

        public void showLog(string stringMessage)
        {
            Console.WriteLine("SERVER-LOG :: " + stringMessage);
            mainForm.setServerLog(stringMessage);
        }

        // 새로 생긴 Client 제어
        public int addNewClient(Connector aConn)
        {
            /* 신규 Client 추가.*/
            aConn.parentBridgeModel = this;
            // connectorIndex is the list count before the add, so the first client gets 0; it
            // labels that connector's error messages. The method returns the count after the add.
            aConn.connectorIndex = arrayClients.Count;
            arrayClients.Add( aConn );

            showMessageAboutConnection(); //UI단에 보여줌.


            return arrayClients.Count;
        }
        // 끊긴 Client 제어
        private int disconnectAllClients() 
        {
            /* Client를 종료 */
            for (int i = 0; i < arrayClients.Count; i++)
            {
                Connector conn = (Connector)arrayClients[i];
                // Close shuts the stream and socket directly. The list is then cleared in one step
                // rather than entry by entry.
                conn.Close();
            }

            arrayClients.Clear();
            return 0;
        }


        // 발생되는 패킷 송출
        // 속도최적화.
        public int sendBroadCastSyncMode(BridgePacket aPacket)
        {
            int result = 0;

            // @@주의. .. Sync Mode에서는 자신한테 보내는 부분 filter되었음.
            Connector senderConn = aPacket.receivedFromConnect;
            // Writes the packet synchronously to the connector it came from only, and passes on
            // its result: 0 sent, 1 stream not writable, 2 write threw.
            result = senderConn.SendSyncMode(aPacket);

            return result;
        }
        public int sendBroadCast(BridgePacket aPacket)
        {
            int result = 0;

            Connector senderConn = aPacket.receivedFromConnect;
            // Replies only to the connector recorded in the packet. The write is asynchronous, so
            // the return value is the result stored by that connector's last completed write, not
            // this one.
            result = senderConn.send(aPacket);
            
            return result;
        }


        public void procDividePacketReceived(BridgePacket aPacket)
        {
            // The two log lines differ only in how the data part is shown, because a packet
            // without a body has data null.
            if (aPacket.data != null)
            {
                Console.WriteLine("From CLIENT :: SEQ: " + aPacket.sequ.ToString() + " CODE : " + aPacket.code.ToString() + " FLAG : " + aPacket.flag.ToString() + " OFFSET : " + aPacket.offs.ToString() + " SIZE : " + aPacket.data.Length + " DATA : " + aPacket.data.ToString());
            }
            else
            {
                Console.WriteLine("From CLIENT :: SEQ: " + aPacket.sequ.ToString() + " CODE : " + aPacket.code.ToString() + " FLAG : " + aPacket.flag.ToString() + " OFFSET : " + aPacket.offs.ToString() + " SIZE : 0 DATA NOT EXIST" );
            }

            byte result = 0;

            switch (aPacket.code)
            {
                case 1001:
                    procVersion(aPacket);
                    break;
                case 2001:
                    // Each model call returns a status byte that replaces the flag. The same
                    // packet object is then echoed back, so the client sees its own sequence, code
                    // and offset together with the outcome.
                    result = modelFS.readFromFS(aPacket);
                    aPacket.flag = result;
                    sendBroadCast(aPacket);
                    break;
                case 2002:
                    result = modelFS.writeToFS(aPacket);
                    aPacket.flag = result;
                    sendBroadCast(aPacket);
                    break;
                case 2003:
                    result = modelFS.commitToFS();
                    aPacket.flag = result;
                    sendBroadCast(aPacket);
                    break;
                case 2004:
                    result = modelFS.readFromFSValue(aPacket);
                    aPacket.flag = result;
                    sendBroadCast(aPacket);
                    break;
                case 3001:
                    procFlightPlanInfo(aPacket);
                    break;
                case 3002:
                    procChartDirListInfo(aPacket);
                    break;
                case 3004:
                    procChartDirJumpUp(aPacket);
                    break;
                case 3005:
                    procChartDirJumpInto(aPacket);
                    break;
                case 3003:
                    // The PDF transfer is started on the thread pool so this receive callback
                    // returns at once. The chunks themselves are written synchronously so they
                    // stay in order.
                    SendPDFToClient sendPDFToClient = new SendPDFToClient(procChartSendToClient);
                    sendPDFToClient.BeginInvoke(aPacket, null, null);
                    break;
                case 3006:
                    procChartDirFullPath(aPacket);
                    break;
                case 3007:
                    // path tracking
                    procPathTracking(aPacket);
                    break;
                // Codes not listed here are dropped without any reply.
                default:
                    break;
            }
        }

        protected void procVersion(BridgePacket aPacket)
        {
            // Replies with the application version as UTF-8 text in the data of the request packet
            // itself.
            aPacket.data = Encoding.UTF8.GetBytes(VersionManager.appVersion());
            sendBroadCast(aPacket);
        }

        protected void procPathTracking(BridgePacket aPacket)
        {
            // The offset field selects the path-tracking sub-command, 1 to 4. Other values get no
            // reply.
            switch (aPacket.offs)
            {
                case 1:
                    procIsPathTracking(aPacket);
                    break;
                case 2:
                    procSetPathTracking(aPacket);
                    break;
                case 3:
                    procRecordedPath(aPacket);
                    break;
                case 4:
                    procNewLatitudeAndLongitude(aPacket);
                    break;
                default:
                    break;
            }
        }

        // Send all record in record.csv to client
        protected void procRecordedPath(BridgePacket aPacket)
        {
            // Start
            BridgePacket packetToSend = new BridgePacket(aPacket);
            // Every part keeps the request's code and offset so the client can match it: a start
            // packet (flag 2), one flag 0 packet per recorded line, then an end packet (flag 3).
            packetToSend.code = aPacket.code;
            packetToSend.offs = aPacket.offs;
            packetToSend.flag = 2;  // Start of plan info
            sendBroadCast(packetToSend);

            // Point
            // With out start poit
            modelPT.startReadingRecords();
            // readRecordLine returning null marks the end, and the reading is bracketed by
            // startReadingRecords and stopReadingRecords. With no records the client still gets
            // the start and end packets.
            while (true)
            {
                String aRecordString = modelPT.readRecordLine();
                if (aRecordString == null) break;
                packetToSend = new BridgePacket(aPacket);
                packetToSend.code = aPacket.code;
                packetToSend.offs = aPacket.offs;
                packetToSend.flag = 0;  // line point
                packetToSend.data = Encoding.UTF8.GetBytes(aRecordString);
                sendBroadCast(packetToSend);
            }
            modelPT.stopReadingRecords();

            // End
            packetToSend = new BridgePacket(aPacket);
            packetToSend.code = aPacket.code;
            packetToSend.offs = aPacket.offs;
            packetToSend.flag = 3;  // End of plan info
            sendBroadCast(packetToSend);
        }

        // Refresh last latitude and longitude then send
        protected void procNewLatitudeAndLongitude(BridgePacket aPacket)
        {
            // The stored position is refreshed first, so the reply carries the latest point as
            // UTF-8 text with flag 0.
            modelPT.refreshLastLatitudeAndLongitude();
            String aPointString = modelPT.stringLastLatitudeAndLongitude();
            aPacket.flag = 0;
            aPacket.data = Encoding.UTF8.GetBytes(aPointString);
            sendBroadCast(aPacket);
        }

        // Enable or disable path tracking and send result
        protected void procSetPathTracking(BridgePacket aPacket)
        {
            // The first data byte is the new state, so the request must carry at least one data
            // byte. The reply comes from procIsPathTracking, so it reports the state read back
            // after setting it.
            byte newPathTrackingState = aPacket.data[0];
            modelPT.setPathTrackingNow(newPathTrackingState);
            procIsPathTracking(aPacket);
        }

        // Path tracking state encapsulation and send
        protected void procIsPathTracking(BridgePacket aPacket)
        {
            Boolean state = modelPT.pathTrackingNow();
            // The state is sent as a single byte: 1 when tracking is on, 0 when off.
            aPacket.data = new byte[1] { 0x00 };
            if (state) aPacket.data[0] = 0x01;
            sendBroadCast(aPacket);
        }

        protected void procChartDirFullPath(BridgePacket aPacket)
        {
            // Start
            BridgePacket packetToSend = new BridgePacket(aPacket);
            // Sends the folder stack from the base outward: a start packet (flag 2), one flag 4
            // packet per stacked name, then an end packet (flag 3). At the base folder only start
            // and end go out. The offset is not copied, so these packets carry offset 0.
            packetToSend.code = 3006;
            packetToSend.flag = 2;  // Start of plan info
            sendBroadCast(packetToSend);

            // Point
            foreach (String aDirName in modelCF.stackedPath)
            {
                packetToSend = new BridgePacket(aPacket);
                packetToSend.code = 3006;
                packetToSend.flag = 4;  // Next dir
                packetToSend.data = Encoding.UTF8.GetBytes(aDirName);
                sendBroadCast(packetToSend);
            }
            // End
            packetToSend = new BridgePacket(aPacket);
            packetToSend.code = 3006;
            packetToSend.flag = 3;  // End of plan info
            sendBroadCast(packetToSend);
        }

        //Asyn를 해야 함. --> 찾았네- 펑션콜1하나 더 만드는구나. .with try catch조차 이미 정의 되어 있어서. 
        protected void procChartSendToClient(BridgePacket aPacket)
        {
            
            // The request data is a file name, looked up in the current chart folder. A name that
            // leaves the base path or does not exist gives a null stream and a flag 1 reply.
            string PDFName = Encoding.UTF8.GetString(aPacket.data);

            // Is there PDF file?
            FileStream fileStreamOfPdf = modelCF.readFileInFolder(PDFName);

            if (fileStreamOfPdf == null)
            {
                BridgePacket packetToSend = new BridgePacket(aPacket);
                packetToSend.code = 3003;
                packetToSend.flag = 1; // no such file.
                sendBroadCastSyncMode(packetToSend);
                return;
            }


            // Send start
            BridgePacket start = new BridgePacket(aPacket);
            start.code = 3003;
            start.flag = 2;  // Start of PDF data
            // The block count is rounded up. A 5000-byte file gives 5000/2048 = 2.44, so 3 blocks
            // of 2048, 2048 and 904 bytes. The count goes out as a 4-byte uint in the start
            // packet.
            double sizeOfDoc = (double)fileStreamOfPdf.Length / lengthOfFileBlock;
            uint allBlockCount = (uint)(Math.Ceiling( sizeOfDoc )); // all block count
            start.data = BitConverter.GetBytes(allBlockCount);
            int resultSend = sendBroadCastSyncMode(start);
            

            // Send data
            byte[] arrayPacketBody = new byte[lengthOfFileBlock];
            int lengthLast = 0;
            while ((lengthLast = fileStreamOfPdf.Read(arrayPacketBody, 0, lengthOfFileBlock)) > 0)
            {
                // Send
                BridgePacket tmpPacket = new BridgePacket(aPacket);
                tmpPacket.code = 3003;
                tmpPacket.flag = 7;
                // Each flag 7 packet carries only the bytes actually read, so the last block is
                // not padded to 2048.
                tmpPacket.data = new byte[lengthLast];
                for (int i = 0; i < lengthLast; i++) 
                {
                    tmpPacket.data[i] = arrayPacketBody[i];
                }

                int nResultRemoteSend = sendBroadCastSyncMode(tmpPacket);

                // Any nonzero send result (1 not writable, 2 exception) ends the transfer without
                // an end packet and closes the file.
                if (nResultRemoteSend > 0)
                {
                    Console.WriteLine("procChartSendToClient::네트워크 문제로 종료.");
                    fileStreamOfPdf.Close();
                    return;
                }
            }
            
            // Send end
            BridgePacket end = new BridgePacket(aPacket);
            // The end packet (flag 3) tells the client that all blocks were sent. Its send result
            // is not checked.
            end.code = 3003;
            end.flag = 3;  // End of PDF data
            resultSend = sendBroadCastSyncMode(end);

            // Close file
            fileStreamOfPdf.Close();
            
        }

        protected void procChartDirJumpInto(BridgePacket aPacket)
        {
            string dirName = Encoding.UTF8.GetString(aPacket.data);
            // The name is taken as one step below the current folder. Flag 0 means the folder was
            // entered and the lists refreshed; flag 1 means the folder is outside the base or
            // missing.
            Boolean isValid = modelCF.jumpToInDir(dirName);
            if (isValid)
            {
                aPacket.flag = 0x00;
            }
            else
            {
                aPacket.flag = 0x01;
            }

            sendBroadCast(aPacket);
        }

        protected void procChartDirJumpUp(BridgePacket aPacket)
        {
            // Gives false, and so flag 1, when already at the base folder, where there is nothing
            // to pop.
            Boolean isValid = modelCF.jumpToUpDir();
            if (isValid)
            {
                aPacket.flag = 0x00;
            }
            else
            {
                aPacket.flag = 0x01;
            }
            sendBroadCast(aPacket);
        }

        protected int procChartDirListInfo(BridgePacket aPacket)
        {

            // Start packet making
            BridgePacket cursorToSend = new BridgePacket(aPacket);
            // Sends, in order: a start packet (flag 2), the current folder name (flag 4, a
            // backslash at the base), one flag 6 packet per subfolder, one flag 5 packet per PDF,
            // then an end packet (flag 3). The lists are the ones built by the last folder change
            // and are not re-read here.
            cursorToSend.code = 3002;
            cursorToSend.flag = 2;
            sendBroadCast(cursorToSend);

            // Current dir name making
            String currentDirName = modelCF.currentDirName();
            cursorToSend = new BridgePacket(aPacket);
            cursorToSend.code = 3002;
            cursorToSend.flag = 4;
            cursorToSend.data = Encoding.UTF8.GetBytes(currentDirName);
            sendBroadCast(cursorToSend);


            // Directory Point
            foreach (String s in modelCF.dirsInPath)
            {
                cursorToSend = new BridgePacket(aPacket);
                cursorToSend.code = 3002;
                cursorToSend.flag = 6;
                cursorToSend.data = Encoding.UTF8.GetBytes(s);
                sendBroadCast(cursorToSend);
            }
            // File Point 
            foreach (String s in modelCF.filesInPath)
            {
                cursorToSend = new BridgePacket(aPacket);
                cursorToSend.code = 3002;
                cursorToSend.flag = 5;
                cursorToSend.data = Encoding.UTF8.GetBytes(s);
                sendBroadCast(cursorToSend);
            }


            // End packet making
            cursorToSend = new BridgePacket(aPacket);
            cursorToSend.code = 3002;
            cursorToSend.flag = 3;
            sendBroadCast(cursorToSend);


            return 0;
        }

        protected int procFlightPlanInfo(BridgePacket aPacket)
        {
            Console.WriteLine(mainForm.flightPlan());

            // split
            string[] planLines = mainForm.flightPlan().Split(new char[] { '\x0d', '\x0a' }, StringSplitOptions.RemoveEmptyEntries);
            int i;
            // The first line gets flag 2, the last flag 3 and the rest 0. A one-line plan is sent
            // once with flag 2 only, and an empty plan sends nothing. Reusing one packet object
            // works because the bytes are built inside the send call.
            for (i = 0; i < planLines.Count(); i++)
            {
                aPacket.flag = 0x00;
                if (i == 0)
                {
                    aPacket.flag = 0x02;
                }
                else if (i == planLines.Count() - 1)
                {
                    aPacket.flag = 0x03;
                }

                // StringPacket
                aPacket.data = Encoding.UTF8.GetBytes(planLines[i]);
                sendBroadCast(aPacket);
            }

            return 0;
        }

        // packet과 관련된 공통 유틸.
        protected int bcd2int(int bcd)
        {
            // Reads the hex digits of the value as a decimal number: 0x1234 becomes "1234" and
            // then 1234. A value with hex digits A to F makes int.Parse throw.
            return int.Parse(bcd.ToString("X"));
        }

        protected short ToShort(short byte1, short byte2)
        {
            int tmp;
            // Combines two bytes, low byte first: byte1 0x34 and byte2 0x12 give 0x1234, which is
            // 4660. The cast to short turns 0x8000 and above into negative numbers.
            tmp = (byte2 << 8) + byte1;
            short n = (short)tmp;

            return n;
        }


        // 끊긴 Client 제어
        public int procDisconnectFromClient(Connector client)
        {
            /* 기존 Client 삭제 */
            arrayClients.Remove(client);


            // Called from the connector's close path. Remove on an entry that is already gone does
            // nothing, so a second call only refreshes the status text.
            showMessageAboutConnection(); //UI단에 보여줌.
            return 0;
        }


        public void showMessageAboutConnection()
        {
            // The status text uses the singular for exactly one client and the plural for two or
            // more.
            int count = arrayClients.Count;

            string messageForServerLog = "";
            switch (count)
            {
                case 0:
                    messageForServerLog = "Waiting connection...";
                    break;
                case 1:
                    messageForServerLog = "Connected client : " + count.ToString();
                    break;
                default:
                    messageForServerLog = "Connected clients : " + count.ToString();
                    break;
            }

            showLog(messageForServerLog);
        }
    }
}
