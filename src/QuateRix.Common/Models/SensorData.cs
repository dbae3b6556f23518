/*
 * Timestamp, one-byte packet ID and raw bytes of one sensor packet, all settable.
 */
using System;

namespace QuateRix.Common.Models
{
    public class SensorData
    {
        public DateTimeOffset Timestamp { get; set; }

        public byte PacketId { get; set; }

        public byte[] Data { get; set; }
    }
}
