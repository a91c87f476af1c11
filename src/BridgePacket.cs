/*
 * Holds one protocol message and turns it into the byte layout sent over TCP: an 11-byte header
 * (sequence, code, flag, offset, data size) followed by the data. Numbers are written with
 * BitConverter, so they use the machine's byte order.
 */
using System;
using System.Text;


namespace FSiOSvr {
    class BridgePacket {
        /// <summary>
        /// The connector a request arrived on. Replies are written back to it, and it is the only
        /// field the copy constructor carries over.
        /// </summary>
        public Connector receivedFromConnect = null;


        public ushort sequ;
        public ushort code;
        public byte   flag;
        public int    offs;
        public byte[] data;

        //+ 생성자
        public BridgePacket(BridgePacket aPacket) {
            // A null argument gives a packet with no connector. Every other field starts at 0 or
            // null, so callers set code, flag and offset themselves.
            if (aPacket != null) {
                receivedFromConnect = aPacket.receivedFromConnect;
                //.. 그외는 다 변경되므로,
            }
        }
        public void makePacket(int packetType, int aSizeOfData, byte[] aDataToSend) {
        }

        //+ 크기 TIP제공
        public int sizeOfData() {
            int sizeOfData = 0;
            if (data != null) {
                sizeOfData = data.Length;
            }
            return sizeOfData;
        }

        public int sizeOfTotalPacket() {
            // 2+2+1+4+2 is the 11-byte header, so a packet with 3 data bytes is 14 bytes in total.
            int sizeOfAll = 2 + 2 + 1 + 4 + 2 + sizeOfData(); //base + offset + header
            return sizeOfAll;
        }


        //+ 실 Byte Packet 객체 생성
        public byte[] byteTotalPacket() {
            int sizeOfAll = sizeOfTotalPacket();
            byte[] rawData = new byte[sizeOfAll];


            //Header
            byte[] tmpArray;
            int offsetEachHead = 0;
            int lengthOfEachHead = 2;

            tmpArray = BitConverter.GetBytes(sequ);                                 //Sequ
            Buffer.BlockCopy(tmpArray, 0, rawData, offsetEachHead, lengthOfEachHead);


            tmpArray = BitConverter.GetBytes(code);                                 // Code
            offsetEachHead += lengthOfEachHead;
            Buffer.BlockCopy(tmpArray, 0, rawData, offsetEachHead, lengthOfEachHead);


            offsetEachHead += lengthOfEachHead;                              // flag
            rawData[offsetEachHead] = flag;
            // The offset is the only 4-byte field, so lengthOfEachHead switches to 4 here and back
            // to 2 for the size.
            lengthOfEachHead = 4;
            offsetEachHead++;

            tmpArray = BitConverter.GetBytes(offs);                          // offset
            Buffer.BlockCopy(tmpArray, 0, rawData, offsetEachHead, lengthOfEachHead);


            offsetEachHead += lengthOfEachHead;                              // size
            lengthOfEachHead = 2;
            // The size field is 16 bits, so the data length is written as a ushort. With no data
            // the packet ends right after the size.
            ushort size = (ushort)sizeOfData();
            tmpArray = BitConverter.GetBytes(size);
            Buffer.BlockCopy(tmpArray, 0, rawData, offsetEachHead , lengthOfEachHead);


            if (size > 0)
            {
                offsetEachHead += lengthOfEachHead;                              // Data
                Buffer.BlockCopy(data, 0, rawData, offsetEachHead, size);
            }
            return rawData;
        }
    }
}
