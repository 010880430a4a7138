/*
 * Holds one unpacked zip entry: its name, byte size, timestamp, raw bytes and UTF-8 text.
 */
using System;

namespace Quavarel
{
    public class KoZippedFile
    {
        public string name;
        public long size;
        public DateTime creationTime;
        public byte[] data;
        public string source;
    }
}
