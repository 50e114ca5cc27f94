using System;
using System.Collections.Generic;
using Google.Protobuf;

namespace VRMeeting.AI.Utils
{
    public static class ByteStringSplitter
    {
        /// <summary>
        /// The bytes in pieces of inChunkSize, the last one holding the rest.
        /// </summary>
        public static List<ByteString> SplitByteString(ByteString inByteString, int inChunkSize)
        {
            List<ByteString> chunks = new List<ByteString>();
            byte[] bytes = inByteString.ToByteArray();
            for (int offset = 0; offset < bytes.Length; offset += inChunkSize)
            {
                chunks.Add(ByteString.CopyFrom(bytes, offset, Math.Min(inChunkSize, bytes.Length - offset)));
            }
            return chunks;
        }
    }
}
