/*
 * Samples the aircraft position from two 8-byte FSUIPC offsets through FsuipcModel and converts it
 * to degrees. It keeps the latest value, and while tracking is on it appends each sample to
 * record.csv as a "lat,lon" line. The file is emptied each time tracking is switched on. A
 * separate reader replays the file: startReadingRecords, then readRecordLine until null, then
 * stopReadingRecords.
 */
using System;
using System.Globalization;
using System.IO;

namespace FSiOSvr
{
    /// <summary>
    /// 비행 경로 기록. 위치는 FSUIPC 0x0560(위도), 0x0568(경도)에서 읽고, record.csv 에 한 줄씩 남김.
    /// </summary>
    class PathTrackingModel
    {
        private FsuipcModel modelFS;
        private string recordPath;
        private Boolean trackingNow = false;
        private StreamReader recordReader;

        /// <summary>
        /// Stays 0,0 until the first successful read.
        /// </summary>
        private double lastLatitude = 0.0;
        private double lastLongitude = 0.0;

        public PathTrackingModel(FsuipcModel aModelFS, string pathAppData)
        {
            modelFS = aModelFS;
            recordPath = Path.Combine(pathAppData, "record.csv");
        }

        public Boolean pathTrackingNow()
        {
            return trackingNow;
        }

        // 켤 때마다 새 record.csv 로 시작
        public void setPathTrackingNow(byte newState)
        {
            trackingNow = (newState != 0);
            if (trackingNow)
            {
                File.WriteAllText(recordPath, "");
            }
        }

        public void refreshLastLatitudeAndLongitude()
        {
            byte[] latitude = readFromFS(0x0560);
            byte[] longitude = readFromFS(0x0568);
            // If either read fails, the previous position is kept and no line is appended.
            if (latitude == null || longitude == null)
                return;

            // FSUIPC 단위를 도(degree)로
            lastLatitude = BitConverter.ToInt64(latitude, 0) * 90.0 / (10001750.0 * 65536.0 * 65536.0);
            // Latitude uses 10001750·2^32 raw per 90 degrees, longitude 2^64 per 360; a raw
            // longitude of 2^62 gives 90.0.
            lastLongitude = BitConverter.ToInt64(longitude, 0) * 360.0 / (65536.0 * 65536.0 * 65536.0 * 65536.0);

            if (trackingNow)
            {
                File.AppendAllText(recordPath, stringLastLatitudeAndLongitude() + Environment.NewLine);
            }
        }

        public String stringLastLatitudeAndLongitude()
        {
            // The invariant culture keeps '.' as the decimal point, so the comma only ever
            // separates the two fields.
            return lastLatitude.ToString(CultureInfo.InvariantCulture) + "," + lastLongitude.ToString(CultureInfo.InvariantCulture);
        }

        public void startReadingRecords()
        {
            // Closes an earlier reader so at most one handle on the file stays open.
            stopReadingRecords();
            if (File.Exists(recordPath))
            {
                // When the file is missing the reader stays null and readRecordLine returns null
                // at once.
                recordReader = new StreamReader(recordPath);
            }
        }

        // 끝이면 null
        public String readRecordLine()
        {
            if (recordReader == null)
                return null;
            return recordReader.ReadLine();
        }

        public void stopReadingRecords()
        {
            if (recordReader != null)
            {
                recordReader.Close();
                recordReader = null;
            }
        }

        private byte[] readFromFS(int offset)
        {
            BridgePacket aPacket = new BridgePacket(null);
            aPacket.flag = 1;
            aPacket.offs = offset;
            // The data carries the byte count to read (8) as a 4-byte int; on success the same
            // packet's data holds the read bytes, and any nonzero result gives null.
            aPacket.data = BitConverter.GetBytes(8);
            if (modelFS.readFromFS(aPacket) != 0)
                return null;
            return aPacket.data;
        }
    }
}
