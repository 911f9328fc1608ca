/*
 * Reads a hardware license key through the Superpro wrapper and turns its memory cells into a
 * license state. The constructor prepares the packet, selects standalone contact and connects, so
 * TryToConnect has already run before any caller sees the object. CheckValidLicense then reads the
 * creation date, day limit and version cells to set FStatus, and only when the status ends at 0
 * does it go on to read the mode and item cells. The accessor methods just return the fields these
 * steps fill, so their values are the defaults until CheckValidLicense has run.
 */
using System;
using SelvaTro.Classes;

namespace License {
    public class Dongle_V8 : IDisposable {
        //--------------------
        //    PROPERTIES
        //--------------------
        public class Dongle_V8App {
            public ushort OrderId;
            public ushort CustomerId;
            public ushort Version;
            public ushort Day;
            public ushort Month;
            public ushort Year;
            public ushort DaysLimit;
            public ushort Options;
            public ushort OptionsItem;
            public ushort CurrentSoftwareVersion;
            public ushort DongleId;
            public string ProductName;
            public ushort FullTrialDays;

            public Dongle_V8App() {
                OrderId = 25;
                CustomerId = 12;
                Version = 19;
                Day = 20;
                Month = 21;
                Year = 22;
                DaysLimit = 23;
                Options = 24;
                CurrentSoftwareVersion = 8;
                DongleId = 0;
                ProductName = "ValneRioServer";
                FullTrialDays = 0;
            }
        }

        /// <summary>
        /// Stays -1 until CheckValidLicense reads the day-limit cell, so -1 means not yet read.
        /// </summary>
        public int DaysLimit { get; set; } = -1;

        //--------------------
        //    VARIABLES
        //--------------------
        Superpro dongle;
        int FDongleId;
        bool FIsConnected;
        bool FIsValneRio;
        int FMode;
        int FItemNumber = 1;
        /// <summary>
        /// Status codes as set below: 0 license valid, 1 connected but date outside the allowed
        /// range, 2 key missing or invalid, 3 key version too low.
        /// </summary>
        int FStatus = 2;
        int FTrialFeatures = 2;
        int FMaxVersion = 8;
        int FDaysRemaining;
        public string error;
        DateTime FDateFinal = DateTime.Now;
        DateTime FDateCreation = DateTime.Now;
        public Dongle_V8App sentinelApp;

        /// <summary>
        /// Setting the field to null keeps the finalizer from calling cleanup a second time; any
        /// other member that uses the key afterwards will throw NullReferenceException.
        /// </summary>
        public void Dispose() {
            dongle.Dispose();
            dongle = null;
        }

        public int DongleId() {
            return FDongleId;
        }

        public bool IsConnected() {
            return FIsConnected;
        }

        public bool IsValneRio() {
            return FIsValneRio;
        }

        public int Mode() {
            return FMode;
        }

        public int ItemNumber() {
            return FItemNumber;
        }

        public int Status() {
            return FStatus;
        }

        public int TrialFeatures() {
            return FTrialFeatures;
        }

        public int DaysRemaining() {
            return FDaysRemaining;
        }

        public int MaxVersion() {
            return FMaxVersion;
        }

        public DateTime DateFinal() {
            return FDateFinal;
        }

        public DateTime DateCreation() {
            return FDateCreation;
        }

        //--------------------
        // CONSTRUCTOR
        //--------------------
        public Dongle_V8() {
            dongle = new Superpro();
            sentinelApp = new Dongle_V8App();
            error = "";
            try {
                dongle.RNBOsproFormatPacket(Superpro.SPRO_APIPACKET_SIZE);
                dongle.RNBOsproInitialize();
                dongle.RNBOsproSetContactServer("RNBO_STANDALONE");
                error = TryToConnect();
            }
            catch (Exception ex) {
                error = string.Format("dongle " + ex.Source, ex.Message);
                LogFiles.SaveLogFile(error, 1);
            }
        }

        //--------------------
        //    DESTRUCTOR
        //--------------------
        ~Dongle_V8() {
            // Cleanup runs here only if Dispose was not called, because Dispose clears the field.
            if (dongle != null)
                dongle.RNBOsproCleanup();
        }

        //--------------------
        //    METHODS
        //--------------------
        private string GetDongleErrMessage(int _ErrorCode) {
            // Codes not listed here return an empty string; codes 3 and 300 also reset FStatus to
            // 2 as a side effect.
            string Result = string.Empty;

            switch (_ErrorCode) {
                case 3:
                    Result = "Key not found!";
                    FStatus = 2;
                    break;
                case 12:
                    Result = "Driver not installed!";
                    break;
                case 13:
                    Result = "Device driver is having problems!";
                    break;
                case 18:
                    Result = "Device driver is outdated!";
                    break;
                case 30:
                    Result = "Device driver is busy!";
                    break;
                case 57:
                    Result = "Key is not initialized!";
                    break;
                case 58:
                    Result = "Driver access is not supported!";
                    break;
                case 68:
                    Result = "Network problems!";
                    break;
                case 71:
                    Result = "License not valid!";
                    break;
                case 75:
                    Result = "Already initialized!";
                    break;
                case 255:
                    Result = "Invalid status!";
                    break;
                case 300:
                    Result = "Key is missing!";
                    FStatus = 2;
                    break;
            }
            return Result;
        }

        /// <summary>
        /// On success the 16-bit word at the address is returned widened to int (0 to 65535); if
        /// locating the unit or reading fails, the nonzero status code is returned instead. The
        /// unit search is repeated before every read.
        /// </summary>
        public int ReadCell(ushort cellPosition) {
            int result = 0;
            ushort readData = 0;

            result = dongle.RNBOsproFindFirstUnit(1834);
            if (result == 0) {
                result = dongle.RNBOsproRead(cellPosition, ref readData);

                if (result == 0) {
                    return readData;
                }
            }
            return result;
        }

        public string TryToConnect() {
            int ret = 0;
            string str = "";

            // The state is reset first, so a failed reconnect leaves the object showing not
            // connected with status 2.
            FStatus = 2;
            FTrialFeatures = 2;
            FIsConnected = false;

            ret = dongle.RNBOsproFindFirstUnit(1834);
            if (ret == 0) {
                //Is connected
                FIsConnected = true;
                // Cell 0 holds the key's id word.
                FDongleId = ReadCell(0x0);
                FStatus = 1;

            }
            else {
                str = string.Format("dongle error", GetDongleErrMessage(ret));
                FStatus = 2;
            }

            return str;
        }

        public void CheckValidLicense() {
            int day, month, year;
            DateTime now = DateTime.Now;

            // Without a connection no cell is read and FStatus keeps the value TryToConnect left.
            if (!FIsConnected) {
                error = string.Format("dongle error", "not connected");
                LogFiles.SaveLogFile(error, 2);
                return;
            }

            day = ReadCell(sentinelApp.Day);
            month = ReadCell(sentinelApp.Month);
            year = ReadCell(sentinelApp.Year);

            //Check dates
            try {
                // Throws ArgumentOutOfRangeException when the cells do not make a valid date, for
                // example month 0; the catch below logs it and FStatus keeps its connect value of
                // 1.
                DateTime date = new DateTime(year, month, day);
                FDateCreation = date;
                int diasLim = ReadCell(sentinelApp.DaysLimit);
                DaysLimit = diasLim;

                // Example: a limit of 30 and a creation date 10 days ago give an end date 20 days
                // ahead, so FDaysRemaining is about 20 and FStatus is 0; at 35 days ago the end
                // date is 5 days past, so FDaysRemaining is -5 and FStatus is 1.
                if (diasLim > 0) {
                    DateTime f = date.AddDays(diasLim);
                    FDateFinal = f;
                    //compute days remaining (negative if expired)

                    if (f < now)
                        FDaysRemaining = (int)(now - f).TotalDays;
                    else
                        FDaysRemaining = (int)(f - now).TotalDays;

                    // Both branches give a positive, truncated difference, so the sign is restored
                    // here to mark an end date in the past.
                    if (f < now) FDaysRemaining *= -1;

                    if (now > date && now <= f) //date ok
                        FStatus = 0;
                    else
                        FStatus = 1;
                }

                // A limit of 0 means no time limit, so the date window is skipped entirely.
                if (diasLim == 0) {
                    FDaysRemaining = 0;
                    FStatus = 0; //Full unlimited
                }

                // The version checks come last and override any date result: a stored version of 5
                // gives status 3, and a stored version of 0 passes the first test but ends at
                // status 2.
                int ver = ReadCell(sentinelApp.Version);
                FMaxVersion = ver;

                if (ver < sentinelApp.CurrentSoftwareVersion)
                    FStatus = 3; //invalid for current software version

                if (ver == 0)
                    FStatus = 2; //Invalid!
            }
            catch (Exception ex) {
                error = string.Format("dongle " + ex.Source, ex.Message);
                LogFiles.SaveLogFile(error, 1);
            }

            // The options and item cells are read only for a fully valid license; otherwise FMode
            // and FItemNumber keep their previous values.
            if (FStatus == 0) {
                FIsValneRio = true;
                CheckOptionsAvailable();
                CheckItemNumber();
            }
        }

        public void CheckOptionsAvailable() {
            int opt = 0;
            byte[] buff;
            int val = 0;

            opt = ReadCell(sentinelApp.Options);
            if (opt < 0) opt = 0;
            // GetBytes of an int always yields four bytes, so the length test passes; buff[0] is
            // the low byte on little-endian machines.
            buff = BitConverter.GetBytes(opt);
            if (buff.Length >= 2) {
                val = buff[0];
                // Keeps the low three bits, so the mode is 0 to 7; for example a cell value of
                // 0x15 gives mode 5.
                FMode = val & 0x7;  //Get offline/online Mode
            }
        }

        public void CheckItemNumber() {
            // The word is stored as read, so a failed read leaves a status code here.
            FItemNumber = ReadCell(sentinelApp.OptionsItem);
        }

        /// <summary>
        /// Indices up to 7 test a bit of the low byte of the cell word; higher indices test a bit
        /// of the second byte.
        /// </summary>
        public bool IsOptionAvailable(int index, ushort cell) {
            bool result = false;
            int opt = 0;

            opt = ReadCell(cell);
            if (opt < 0) opt = 0;
            byte[] buff = BitConverter.GetBytes(opt);
            if (buff.Length >= 2) {
                if (index > 7)
                    result = GetBit(buff[1], index - 7);
                else
                    result = GetBit(buff[0], index);
            }
            else {
                result = false;
            }

            return result;
        }

        public bool GetBit(byte b, int bitNumber) {
            // For a byte only bit numbers 0 to 7 can be set, so any larger number returns false.
            return (b & (1 << bitNumber)) != 0;
        }
    }
}
