/*
 * Wraps one accepted TcpClient: it reads framed packets asynchronously and hands each complete one
 * to the parent BridgeModel, and it writes reply packets either with BeginWrite or with a blocking
 * Write. Reading is a chain of callbacks: procReadingHead fills the 11-byte header, then
 * procReadingBody fills the body when the size field is nonzero. Each finished packet is
 * dispatched before the next header read starts, so one client's packets are handled one at a time
 * and in order. A zero-length read or an IOException closes the socket and removes the connector
 * from the parent's list.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;


/* 통신 Code 종류, Flag 종류.
 * 
 * Byte 포맷 -->  Seq(2byte) + Code(2byte) + Flag(1byte) + Offset(4byte) + Data SizeOfByte (2byte) + Data (만약 존재한다면~)
 * 
 * Code 종류
 *  - 2000 -> FS Interfacing 관련 커멘드  ( 쓰기 정보가 있다. )
 *  - 3000 -> 차트 Interfacing 관련 커멘드 ( 읽기 정보만 있다. )
 * 
 *    - 2001 -> READ_BULK                  // Data를 시작 Offset부터 정해진 크기 만큼 읽어들인다. (단, Flag가 1이면 Analog.)
 *    - 2002 -> WRITE_BULK                 // Data를 시작 Offset부터 정해진 크기 만큼 쓴다.
 *    - 2003 -> COMMIT                       // 해당 캐쉬된 리스트를 실제 FS쪽에 반영한다.
 * 
 *    - 3001 -> FlightPlan
 *    - 3002 -> Chart List Dir & File
 * 
 * Flag 종류
 *  
 *  - 0001 -> read fs fsFailed
 *  - 0003 -> commit fs fsFailed
 *  
 *  - 0000 -> 값 미지정
 */
namespace FSiOSvr
{
    class Connector
    {
        /// <summary>
        /// Result of the most recently completed asynchronous write: 0 ok, 1 IOException, 2 other
        /// error. BeginSend returns this value.
        /// </summary>
        public int resultForNetwork = 0;

        public int connectorIndex = 0;
        public BridgeModel parentBridgeModel;

        BridgePacket packetBridge;


        // Connector는 TCP Client에 대한 정보이며, Network Stream임.
        TcpClient clientTcp;
        NetworkStream streamNetwork;

        // recv용 변수

        int bufferSizeOfHead = 11;
        /// <summary>
        /// bufferSizeOfHead and bufferSizeOfData count the bytes still missing, and the offsets
        /// mark where the next read lands. All of them are reset for every packet.
        /// </summary>
        byte[] rcvBufHead;
        int offsetOfHead = 0;

        int bufferSizeOfData;
        byte[] rcvBufData;
        int offsetOfData = 0;

        public Connector(TcpClient aClientTcp, BridgeModel aParentBridgeModel)
        {
            clientTcp = aClientTcp;
            streamNetwork = aClientTcp.GetStream();

            rcvBufHead = new byte[bufferSizeOfHead];

            // 수신을 시작하기 전에 parent 에 등록 (첫 패킷, 끊김 처리가 parent 를 씀)
            aParentBridgeModel.addNewClient(this);
            BeginReceive(rcvBufHead, offsetOfHead,  bufferSizeOfHead, new AsyncCallback(procReadingHead));
        }

        public void Close()
        {
            // Closes the stream and socket without notifying the parent; BridgeModel clears its
            // own list after calling this.
            clientTcp.GetStream().Close();
            clientTcp.Close();
        }

        #region Reading Receive

        int BeginReceive(byte[] buffer, int offset, int size, AsyncCallback callback)
        {
			try
            {
				// The stream is passed as the async state so the callback can call EndRead on it.
				// An exception here is reported as type 2.
				streamNetwork.BeginRead(buffer, offset, size, callback, streamNetwork);
            }
            catch (Exception e)
            {
                procCatchInConnection(e, 2);
            }

            return 0;
        }

        void procReadingHead(IAsyncResult ar)
        {
            NetworkStream stream = (NetworkStream)ar.AsyncState;

            int len = 0;
    
            // 헤더 값 읽기
            try
            {		
                len = stream.EndRead(ar);

                // EndRead returning 0 means the peer closed the connection.
                if (len == 0)
                {
                    Console.WriteLine("하나도 못읽네.. 끊긴듯?(HEAD)");
                    this.procClosingConnection();
                    return;
                }

                // A read may return fewer bytes than asked. With 11 wanted and 4 received, 7
                // remain and the next read starts at offset 4.
                bufferSizeOfHead -= len;
                if (bufferSizeOfHead > 0)
                {
                    offsetOfHead += len;
                    this.BeginReceive(rcvBufHead, offsetOfHead, bufferSizeOfHead, new AsyncCallback(procReadingHead));
                    return;
                }

            }
            catch (Exception e)
            {
                this.procCatchInConnection(e, 4);
                return;
            }
            
            
            // 헤더 읽기 완료
            packetBridge = new BridgePacket(null);
            
            // Header layout: sequence at byte 0, code at 2, flag at 4, offset at 5 (4 bytes), data
            // size at 9.
            packetBridge.sequ = BitConverter.ToUInt16(rcvBufHead, 0);
            packetBridge.code = BitConverter.ToUInt16(rcvBufHead, 2);
            packetBridge.flag = rcvBufHead[4];
            packetBridge.offs = BitConverter.ToInt32(rcvBufHead, 5);

            int dataSizeOfBody = BitConverter.ToUInt16(rcvBufHead, 9);

            // The header counters and buffer are reset before dispatch, so the next header read
            // starts from byte 0.
            offsetOfHead = 0;
            bufferSizeOfHead = 11;
            rcvBufHead = new byte[bufferSizeOfHead];

            
            // 데이터가 없으면. 
            if (dataSizeOfBody == 0)
            {
                packetBridge.receivedFromConnect = this;
                // Dispatch runs on this callback thread and the next read starts only after it
                // returns, so a slow handler delays reading from this client. Code 3003 avoids
                // this by running on its own thread.
                this.parentBridgeModel.procDividePacketReceived( packetBridge );                

                this.BeginReceive(rcvBufHead, offsetOfHead, bufferSizeOfHead, new AsyncCallback(procReadingHead));
                
                return;
            }
            // 데이터가 있으면.            
            else if ( dataSizeOfBody > 0 )
            {
                // The body buffer is sized exactly to the size field, at most 65535 bytes since
                // the field is 16 bits.
                bufferSizeOfData = dataSizeOfBody;
                rcvBufData = new byte[ bufferSizeOfData ];
                offsetOfData = 0;

                this.BeginReceive(rcvBufData, offsetOfData, bufferSizeOfData, new AsyncCallback(procReadingBody));
                
                return;
            }


            Console.WriteLine("(HEAD)데이터 파트가 0보다 작을수 없다. 문제 발생.[존재불가.]");
        }

        void procReadingBody(IAsyncResult ar)
        {
            NetworkStream stream = (NetworkStream)ar.AsyncState;

            int len = 0;

            try
            {
                len = stream.EndRead(ar);
                
                if(len == 0)
                {
                    Console.WriteLine("하나도 못읽네.. 끊긴듯? (body)");

                    this.procClosingConnection();
                    return;
                }

                bufferSizeOfData -= len;
                if (bufferSizeOfData > 0)
                {
                    offsetOfData += len;
                    BeginReceive(rcvBufData, offsetOfData, bufferSizeOfData, new AsyncCallback(procReadingBody));
                    return;
                }
                
            }
            catch (Exception e)
            {
                this.procCatchInConnection(e, 5);
                return;
            }
            

            // Header를 읽는데, 공간을 너무 많이 할당 시켜서.. 동적 할당은 , 라이브러리 사용시.. 힙 오버 플로우가 발생할 수 있기 때문에.. 할당하도록 함.
            packetBridge.data = new byte[rcvBufData.Length];
            // packetBridge is the object created when its header completed; its data becomes a
            // copy of the body buffer.
            Buffer.BlockCopy(rcvBufData, 0, packetBridge.data, 0, rcvBufData.Length);

            packetBridge.receivedFromConnect = this;
            this.parentBridgeModel.procDividePacketReceived( packetBridge );
            
            // The header counters were reset when the header was parsed, so this starts the next
            // packet from the beginning.
            this.BeginReceive(rcvBufHead, offsetOfHead, bufferSizeOfHead, new AsyncCallback(procReadingHead));

        }

        #endregion Receive 하기

        
        #region Sending

        public int send(BridgePacket packet)
        {
            return BeginSend(packet);
        }

 
        public int SendSyncMode(BridgePacket packet)
        {
            int result = 0;
            try
            {
                // Blocking write used for PDF chunks. It returns 0 when sent, 1 when the stream
                // cannot be written and 2 when Write throws. Errors here do not close the
                // connection.
                if (streamNetwork.CanWrite)
                {
                    streamNetwork.Write(packet.byteTotalPacket(), 0, packet.sizeOfTotalPacket());
                } 
                else 
                {
                    result = 1;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("hmm.. 에러 났는데, 커버 불가부분?? :" + e.ToString());
                result = 2;
            }
            return result;
        }

        private int BeginSend(BridgePacket packet)
        {
            try
            {
                // byteTotalPacket runs at this call, so the bytes are fixed here and the packet
                // object may change afterwards. The return value is resultForNetwork as left by
                // the last completed write, not the outcome of this one.
                streamNetwork.BeginWrite(packet.byteTotalPacket(), 0, packet.sizeOfTotalPacket(), new AsyncCallback(procWriting), streamNetwork);
            }
            catch (Exception e)
            {
                procCatchInConnection(e, 1);
                Console.WriteLine("BeginSend 패킷 전송 실패. 혹시 끊어졌나? :" + e.ToString());
            }
            return resultForNetwork;
        }


        void procWriting( IAsyncResult ar )
        {
            int result = 0;

            NetworkStream aStreamWriting = (NetworkStream)ar.AsyncState;
            try
            {
                // EndWrite rethrows any error of the write, and the outcome is stored in
                // resultForNetwork for later sends.
                aStreamWriting.EndWrite(ar);
            }
            catch (Exception e )
            {
                result = procCatchInConnection(e, 3);
                Console.WriteLine("procWriting 패킷 전송 실패. 혹시 끊어졌나?" + result + " " + e.ToString());
            }

            resultForNetwork = result;
        }
        #endregion
        
        protected int bcd2int(int bcd)
        {
            // Reads hex digits as decimal, so 0x42 becomes 42.
            return int.Parse(bcd.ToString("X"));
        }
        
        //.. TCP 예외 시점
        private int procCatchInConnection(Exception e, int typeCode)
        {
            string debugMsg = "에러(" + connectorIndex.ToString() + "):";
            int result = 0;
            // typeCode only chooses the message label: 1 send, 2 receive start, 3 send completion,
            // 4 header read, 5 body read.
            switch (typeCode)
            {
                case 1: // SEND
                    debugMsg += "전송:";
                    break;
                case 2: // RECV
                    debugMsg += "수신:";
                    break;
                case 3: // SEND
                    debugMsg += "전송 후:";
                    break;
                case 4: // RECV
                    debugMsg += "수신 후(HEAD):";
                    break;
                case 5: // RECV
                    debugMsg += "수신 후(BODY):";
                    break;
            }


            // Only an exception of exactly type IOException closes the connection and yields 1. A
            // subclass or any other exception is only logged and yields 2.
            if (e.GetType() == typeof(System.IO.IOException))
            {
                System.IO.IOException ie = (System.IO.IOException)e ;
                if ( ie.InnerException is System.Net.Sockets.SocketException ) {
                    System.Net.Sockets.SocketException se = (System.Net.Sockets.SocketException)ie.InnerException;


                    if (se.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionAborted)
                    {
                        debugMsg += "연결이 끊어짐. 클라이언트가 끊었음(!) " + e.Message;
                    }
                }
                // 끊김뿐 아니라 리셋 등 어떤 I/O 오류든 수신이 멈추므로 연결을 닫음
                this.procClosingConnection();
                result = 1;
            }
            else
            {
                debugMsg += "그 외의 예외 발생 :" + e.Message;
                result = 2;
            }

            Console.WriteLine(debugMsg);

            return result;
        }

        public int procClosingConnection()
        {
            try
            {
                // Closing the stream may throw when the socket is already gone, so it is guarded.
                // The socket is closed and the parent notified either way.
                clientTcp.GetStream().Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("GetStream.close 시도했는데, 이미 끊어진 상태 " + e.ToString());
            }

            clientTcp.Close();
            this.parentBridgeModel.procDisconnectFromClient(this);

            return 0;
        }
    }
}
