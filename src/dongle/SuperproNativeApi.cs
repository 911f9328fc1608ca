/*
 * Declares the P/Invoke entry points of the native key library as static extern methods on a class
 * that cannot be instantiated. Almost every call takes a caller-owned packet byte array that
 * carries the session state between calls, so the same array has to be passed to each call in
 * turn. The sequence Dongle uses through its wrapper is format packet, initialize, set contact
 * server, find first unit, then read cells. Most calls return a 16-bit status code, and Dongle
 * treats 0 as success.
 */
using System.Runtime.InteropServices;

namespace License {
    public sealed class SuperproNativeApi {
        /// <summary>
        /// The library is loaded on the first call to any of these methods; if it cannot be found
        /// that call throws DllNotFoundException, and a missing export throws
        /// EntryPointNotFoundException. No calling convention is given, so the platform default
        /// applies.
        /// </summary>
        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproFormatPacket(byte[] packet,
                                                         uint packetSize);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproInitialize(byte[] packet);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproFindFirstUnit(byte[] packet,
                                                          ushort developerID);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproFindNextUnit(byte[] packet);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproRead(byte[] packet, ushort address, ref ushort data);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproExtendedRead(byte[] packet,
                                                         ushort address,
                                                         ref ushort data,
                                                         ref byte accessCode);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproWrite(byte[] packet,
                                                  ushort writePassword,
                                                  ushort address,
                                                  ushort data,
                                                  byte accessCode);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproOverwrite(byte[] packet,
                                                      ushort writePassword,
                                                      ushort overwritePassword1,
                                                      ushort overwritePassword2,
                                                      ushort address,
                                                      ushort data,
                                                      byte accessCode);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproDecrement(byte[] packet,
                                                      ushort writePassword,
                                                      ushort address);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproActivate(byte[] packet,
                                                     ushort writePassword,
                                                     ushort activatePassword1,
                                                     ushort activatePassword2,
                                                     ushort address);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproQuery(byte[] packet,
                                                  ushort address,
                                                  byte[] queryData,
                                                  byte[] response,
                                                  ref uint response32,
                                                  ushort length);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproGetFullStatus(byte[] packet);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproGetVersion(byte[] packet,
                                                       ref byte majVerion,
                                                       ref byte minVersion,
                                                       ref byte revision,
                                                       ref byte osDrvrType);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproGetKeyType(byte[] packet,
                                                       ref int keyFamily,
                                                       ref int formFactor,
                                                       ref int memUsed);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern void RNBOsproCleanup();

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproGetHardLimit(byte[] packet, out ushort hardLimit);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproGetSubLicense(byte[] packet, ushort address);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproReleaseLicense(byte[] packet, ushort address, ref ushort numSubLic);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproSetContactServer(byte[] packet,
                                                             [MarshalAs(UnmanagedType.LPStr)] string serverName);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproGetContactServer(byte[] packet,
                                                             byte[] serverNameBuffer,
                                                             uint serverNameBufferSize);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproEnumServer(int enumFlag,
                                                       ushort developerID,
                                                       byte[] nsproServerInfo,
                                                       ref ushort numServerInfo);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproGetKeyInfo(byte[] packet,
                                                       ushort developerID,
                                                       ushort keyIndex,
                                                       byte[] nsproMonitorInfo);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproGetKeyInfoEx(byte[] packet,
                                                         uint developerID,
                                                         uint keyIndex,
                                                         uint subLicAddress,
                                                         byte[] nsproMonitorInfoEx,
                                                         uint size);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproSetProtocol(byte[] packet, int protocol);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproSetHeartBeat(byte[] packet, int heartBeatValue);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproSetSharedLicense(byte[] packet, ushort shareMainLic, ushort shareSubLic);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproCheckTerminalService(byte[] packet, int termserv);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproSetDeveloperCode(byte[] packet, byte[] devCode, uint size);

        [DllImport("sx32w.dll", CharSet = CharSet.Ansi)]
        public static extern ushort RNBOsproSetConfigFile(byte[] packet,
                                                          [MarshalAs(UnmanagedType.LPStr)] string cfgFileName);

        /// <summary>
        /// The private constructor and the sealed modifier leave the static methods as the only way
        /// to use this class.
        /// </summary>
        private SuperproNativeApi() {
        }
    }
}
