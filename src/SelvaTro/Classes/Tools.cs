using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SelvaTro.Classes
{
    internal static class Tools
    {
        private const int clientFlag = 1;

        public static bool IsSolid(string _name)
        {
            return _name.IsSolid();
        }

        /// <summary>
        /// colour part of the slice image names sheet_side_code.png
        /// </summary>
        public static string GetCode(string _name)
        {
            return new string(_name.Where(char.IsLetterOrDigit).ToArray());
        }

        public static byte[] Encipher(byte[] _data, byte[] _key)
        {
            byte[] result = new byte[_data.Length];
            for (int i = 0; i < _data.Length; i++)
            {
                result[i] = (byte)(_data[i] ^ _key[i % _key.Length]);
            }
            return result;
        }

        public static IntPtr GetIntPtr(byte[] _data)
        {
            IntPtr ptr = Marshal.AllocHGlobal(_data.Length);
            Marshal.Copy(_data, 0, ptr, _data.Length);
            return ptr;
        }

        /// <summary>
        /// licence record written by this client
        /// </summary>
        public static string dngL(int _valid, int _dongle, DateTime _until, DateTime _creation, string _message, int _installationType)
        {
            string record = string.Join("|", clientFlag, _valid, _dongle, _until.Ticks, _creation.Ticks, DateTime.Now.Ticks, _installationType, _message);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(record));
        }

        public static void dngL(string _record, ref int _server, ref int _valid, ref int _dongle, ref DateTime _until, ref DateTime _creationDng, ref DateTime _creationDate, ref string _message, ref int _installationType)
        {
            string[] parts = Encoding.UTF8.GetString(Convert.FromBase64String(_record)).Split(new[] { '|' }, 8);
            _server = parts[0].ToInt();
            _valid = parts[1].ToInt();
            _dongle = parts[2].ToInt();
            _until = new DateTime(long.Parse(parts[3]));
            _creationDng = new DateTime(long.Parse(parts[4]));
            _creationDate = new DateTime(long.Parse(parts[5]));
            _installationType = parts[6].ToInt();
            _message = parts[7];
        }
    }
}
