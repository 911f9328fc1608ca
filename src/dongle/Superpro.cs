using System;

namespace License {
    /// <summary>
    /// Wrapper of SuperproNativeApi: holds the API packet that every native call takes.
    /// </summary>
    public class Superpro : IDisposable {
        public const int SPRO_APIPACKET_SIZE = 1028;

        private byte[] packet = new byte[SPRO_APIPACKET_SIZE];

        public int RNBOsproFormatPacket(int _size) {
            return SuperproNativeApi.RNBOsproFormatPacket(packet, (uint)_size);
        }

        public int RNBOsproInitialize() {
            return SuperproNativeApi.RNBOsproInitialize(packet);
        }

        public int RNBOsproSetContactServer(string _serverName) {
            return SuperproNativeApi.RNBOsproSetContactServer(packet, _serverName);
        }

        public int RNBOsproFindFirstUnit(ushort _developerId) {
            return SuperproNativeApi.RNBOsproFindFirstUnit(packet, _developerId);
        }

        public int RNBOsproRead(ushort _address, ref ushort _data) {
            return SuperproNativeApi.RNBOsproRead(packet, _address, ref _data);
        }

        public void RNBOsproCleanup() {
            SuperproNativeApi.RNBOsproCleanup();
        }

        public void Dispose() {
            packet = null;
        }
    }
}
