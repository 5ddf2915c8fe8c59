using System;

namespace Constants
{
    public class Constant
    {
        /// <summary>
        /// How the searching user of a domain is written, as the tool's Model.DnType stores it.
        /// </summary>
        public enum DN_TYPE
        {
            DN = 0,
            UPN = 1,
            UPN_PRE2000 = 2
        }

        /// <summary>
        /// tcp_keepalive for IOControl(KeepAliveValues): onoff = 1, keepalivetime = 60000 ms,
        /// keepaliveinterval = 1000 ms, each a little-endian 32-bit value.
        /// </summary>
        public static readonly byte[] KEEPALIVE_VALUES_FB = new byte[] {
            0x01, 0x00, 0x00, 0x00,
            0x60, 0xEA, 0x00, 0x00,
            0xE8, 0x03, 0x00, 0x00 };
    }
}
