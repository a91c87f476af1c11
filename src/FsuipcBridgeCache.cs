/*
 * Keeps copies of byte values keyed by an integer, each stamped with the time it was stored, so
 * callers can reuse a value while it is under five seconds old. CacheDataObject holds one copied
 * value, and FsuipcBridgeCache stores these in a Hashtable and copies the bytes out on read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;

namespace FSiOSvr
{
    class CacheDataObject
    {
        public byte[] value;
        public int sizeOfValue;
        /// <summary>
        /// Milliseconds, as produced by nowTimeStamp.
        /// </summary>
        public double timeStamp;	//0.001초 단위

        public CacheDataObject(int aSizeOfValue, ref byte[] value, double aTimeStamp)
        {
            sizeOfValue = aSizeOfValue;
            // The bytes are copied, so later changes to the caller's array do not affect the
            // cache.
            this.value = new byte[aSizeOfValue];
            Buffer.BlockCopy(value, 0, this.value, 0, aSizeOfValue);

            timeStamp = aTimeStamp;
        }
    }

    class FsuipcBridgeCache
    {
        Hashtable dicReadingBuffer;

        public FsuipcBridgeCache()
        {
            dicReadingBuffer = new Hashtable();
        }

        public int setValue(int key, int sizeOfValue, ref byte [] value)
        {
            CacheDataObject o = new CacheDataObject(sizeOfValue, ref value , nowTimeStamp() );
            // Removing first lets Add replace an existing key instead of throwing for a duplicate
            // key.
            dicReadingBuffer.Remove(key);
            dicReadingBuffer.Add(key, o);

            return 0;
        }
        public int getValue(int key, ref byte[] aValue)
        {

            CacheDataObject o = (CacheDataObject)dicReadingBuffer[key];
            if (o == null)
            {
                return 0;
            }

            // The caller's array must hold at least the stored size. A missing key returns 0 and
            // leaves the array untouched.
            Buffer.BlockCopy(o.value, 0, aValue, 0, o.sizeOfValue);

            return o.sizeOfValue;
        }

        public double nowTimeStamp()
        {
            return (DateTime.Now.Subtract(new System.DateTime(1970, 1, 1))).TotalMilliseconds;
        }

        public Boolean isValueFresh(int key)
        {
            CacheDataObject o = (CacheDataObject)dicReadingBuffer[key];
            if (o == null)
            {
                return false;
            }
            double nowStamp = nowTimeStamp();
            double timeDuration = (nowStamp - o.timeStamp);

            // A value older than 5000 ms, or one never stored, counts as stale.
            if (timeDuration > 5000.0)
            {
                return false;
            }
            return true;
        }


        public void swapTwoOffsetValue(int aOffset, int bOffset, int dataSize)
        {
            byte[] tmpA = new byte[dataSize];
            byte[] tmpB = new byte[dataSize];

            // A key that was never stored leaves its temporary array all zero, so the other key
            // receives dataSize zero bytes.
            getValue(aOffset, ref tmpA);
            getValue(bOffset, ref tmpB);
            setValue(aOffset, dataSize, ref tmpB);
            setValue(bOffset, dataSize, ref tmpA);
        }
    }
}
