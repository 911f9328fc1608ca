/*
 * Works out the license status from a hardware dongle. When the dongle gives no usable result, it
 * falls back to a record read back from the CouchDB server. GetStatus builds a five-entry list,
 * logs messages that have changed, and fills the shared static toSend record. WriteLicDB passes
 * toSend to CreateCouch, which stores it as a local document. ReadCouch parses the server record
 * and rejects it when it is more than a day old or older than the last accepted one, which is
 * tracked in lastDT.
 */
using System;
using System.Collections.Generic;
using SelvaTro.Classes;
using SelvaTro.DataBase;
using Newtonsoft.Json;

namespace License
{
    class License
    {
        /// <summary>
        /// Shared between GetStatus and WriteLicDB, and WriteLicDB writes whatever this holds, so
        /// it must be filled before each call.
        /// </summary>
        static private LicSnd toSend = new LicSnd();
        /// <summary>
        /// A log entry is written only when retVal[2] differs from this, so repeated identical
        /// dongle results add no new log lines.
        /// </summary>
        static private string lastDongleMessage = "";
        /// <summary>
        /// Same role as lastDongleMessage, but for the message after the server fallback.
        /// </summary>
        static private string lastDongleCouch = "";
        /// <summary>
        /// Returns five strings: dongle id, max version (empty unless the dongle license is
        /// current), a message or end date, "true" only when expired, and installation type "1" or
        /// "3". The server record is not consulted when onlyCheckDongle is set or when the dongle
        /// gives a nonzero valid code.
        /// </summary>
        static public List<string> GetStatus(bool onlyCheckDongle)
        {
            // Valid codes set here: 0 for none, 1 for expired, 8 for a dated license and 9 for a
            // permanent one.
            int valid = 0;
            int dngNr = 0;
            var retVal = new List<string>();
            using (Dongle_V8 dng = new Dongle_V8())
            {
                if (dng != null && dng.error == "")
                {
                    dng.CheckValidLicense();
                    if (dng.error == "")
                    {
                        if (dng.IsValneRio())
                        {
                            // An expired license still gets valid 1, so the server fallback below
                            // is skipped for it.
                            if (dng.DaysRemaining() < 0)
                            {
                                valid = 1;
                                retVal.Add(dng.DongleId().ToString());
                                retVal.Add("");
                                retVal.Add("License expired");
                                retVal.Add("true");
                            }
                            else
                            {
                                valid = 8;
                                retVal.Add(dng.DongleId().ToString());
                                retVal.Add(dng.MaxVersion().ToString());
                                // A DaysLimit of 0 means no end date, so entry 2 holds text
                                // instead of a date.
                                if (dng.DaysLimit == 0)
                                {
                                    valid = 9;
                                    retVal.Add("Permanent license");
                                }
                                else
                                {
                                    retVal.Add(dng.DateFinal().ToShortDateString());
                                }
                                retVal.Add("false");
                            }
                            retVal.Add(GetInstallationType(dng.Mode()));
                        }
                        else
                        {
                            retVal.Add(dng.DongleId().ToString());
                            retVal.Add("");
                            retVal.Add("Invalid license type");
                            retVal.Add("false");
                            retVal.Add(GetInstallationType(1));
                        }
                    }
                    else
                    {
                        retVal.Add(dng.DongleId().ToString());
                        retVal.Add("");
                        retVal.Add(string.Format("License fail: {0}", dng.error));
                        retVal.Add("false");
                        retVal.Add(GetInstallationType(1));
                    }
                }
                else
                {
                    retVal.Add(dng.DongleId().ToString());
                    retVal.Add("");
                    // A non-positive id means no dongle was found; otherwise the dongle's own
                    // error text is reported.
                    if (dng.DongleId() <= 0)
                    {
                        retVal.Add("Dongle missing");
                    }
                    else
                    {
                        retVal.Add(dng.error);
                    }
                    retVal.Add("false");
                    retVal.Add(GetInstallationType(1));
                }
                if (lastDongleMessage != retVal[2])
                {
                    LogFiles.SaveLogFile("Dongle check: " + retVal[2], 3);
                    lastDongleMessage = retVal[2];
                }
                toSend.valid = valid;
                // The list strings are converted back to numbers, and dngNr keeps the dongle id
                // for the check at the end of the method.
                toSend.dngNr = retVal[0].ToInt();
                toSend.until = dng.DateFinal();
                toSend.creation = dng.DateCreation();
                toSend.message = retVal[2];
                toSend.installation_type = retVal[4].ToInt();
                dngNr = toSend.dngNr;

                // The dongle result is stored before the fallback, so it is written even when
                // invalid; WriteLicDB skips it when the id is not positive.
                WriteLicDB();

                if (onlyCheckDongle || toSend.valid > 0) { return retVal; }

                bool server = false;
                int valid1 = 0;
                int dngNr1 = 0;
                DateTime until = DateTime.MinValue;
                DateTime creationDng = DateTime.MinValue;
                string message = "";
                // Defaults to "1", the type used for every non-current dongle result above.
                int installation_type = GetInstallationType(1).ToInt();
                // The fallback runs only when no dongle was detected or no max version was filled
                // in, which covers all valid-0 branches above.
                if (dng.DongleId() <= 0 || retVal[1] == "")
                {
                    ReadCouch("plotdngs", ref server, ref valid1, ref dngNr1, ref until, ref creationDng, ref message, ref installation_type);
                    // The server record is used only when its flag decoded as server, its code is
                    // positive and its dongle id is positive.
                    if (server && valid1 > 0 && dngNr1 > 0)
                    {
                        retVal[0] = dngNr1.ToString();
                        // A server-provided license is reported with max version "8".
                        retVal[1] = "8";
                        switch (valid1)
                        {
                            case 1:
                                retVal[2] = "License expired";
                                retVal[3] = "true";
                                break;
                            case 9:
                                retVal[2] = "Permanent license";
                                retVal[3] = "false";
                                break;
                            default:
                                retVal[2] = until.ToShortDateString();
                                retVal[3] = "false";
                                break;
                        }

                        retVal[4] = installation_type.ToString();
                        retVal[2] = message;
                    }
                    else
                    {
                        // When no usable record exists, dngNr1 is still 0 here; it is replaced at
                        // the end if the dongle gave an id.
                        retVal[0] = dngNr1.ToString();
                        retVal[1] = "";
                        retVal[2] = "Dongle missing or license error";
                        retVal[3] = "false";
                        retVal[4] = installation_type.ToString();
                    }
                    toSend.valid = valid1;
                    toSend.dngNr = dngNr1;
                    toSend.until = until;
                    toSend.creation = creationDng;
                    toSend.message = message;
                    toSend.installation_type = installation_type;
                    WriteLicDB();
                }
                if (lastDongleCouch != retVal[2])
                {
                    LogFiles.SaveLogFile("License couch check: " + retVal[2], 3);
                    lastDongleCouch = retVal[2];
                }
                toSend.valid = valid1;
                toSend.dngNr = dngNr1;
                toSend.until = until;
                toSend.creation = creationDng;
                toSend.message = message;
                toSend.installation_type = installation_type;
            }
            // Keeps a detected dongle id when nothing valid was found. Example: dongle 1234 with
            // an invalid license type and no server record sets entry 0 to "0" in the fallback,
            // and this restores it to "1234".
            if (toSend.valid <= 0 && dngNr > 0)
            {
                toSend.dngNr = dngNr;
                retVal[0] = dngNr.ToString();
            }
            return retVal;
        }

        /// <summary>
        /// Bit 2 of the mode selects the type: mode 4 gives "3", mode 3 gives "1".
        /// </summary>
        private static string GetInstallationType(int _mode)
        {
            return ((_mode >> 2) & 1) == 0 ? "1" : "3";
        }

        /// <summary>
        /// Creation time of the last accepted server record; ReadCouch rejects any record created
        /// before it.
        /// </summary>
        static DateTime lastDT = DateTime.MinValue;
        static public void WriteLicDB()
        {
            if (toSend.dngNr > 0) CreateCouch("plotdngc", toSend.valid, toSend.dngNr, toSend.until, toSend.creation, toSend.message, toSend.installation_type);
        }

        /// <summary>
        /// Builds a document with the given id, a sortable local timestamp in "s" format and the
        /// value encoded by Tools.dngL. It PUTs this document under _local/ in the server's
        /// SlicedJobs database. Errors are only logged at level 1.
        /// </summary>
        internal static void CreateCouch(string _name, int _valid, int _dongle, DateTime _until, DateTime _creation, string _message, int _installationType)
        {
            try
            {
                dynamic item = new System.Dynamic.ExpandoObject();
                item._id = _name;
                item.date = DateTime.Now.ToString("s");
                item.value = Tools.dngL(_valid, _dongle, _until, _creation, _message, _installationType);

                var aJSON = Newtonsoft.Json.JsonConvert.SerializeObject(item);
                CouchDB.PUT_Couch(aJSON, CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs, "_local/" + _name);

            }
            catch (Exception E)
            {
                LogFiles.SaveLogFile(string.Format("{0} - {1}", "create licence db", E.Message), 1);
            }
        }

        /// <summary>
        /// Reads the _local/ document and decodes its value through Tools.dngL into the ref
        /// arguments. If the document or its value is missing, the ref arguments are left as the
        /// caller passed them; exceptions are logged.
        /// </summary>
        internal static void ReadCouch(string _name, ref bool _server, ref int _valid, ref int _dongle, ref DateTime _until, ref DateTime _creationDng, ref string _message, ref int _installationType)
        {
            try
            {
                var content = CouchDB.Get_Couch_content(CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs, "_local/" + _name);
                dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject(content);
                if (obj != null && obj.value != null)
                {
                    string value = obj.value;
                    int server = 0;
                    int valid = 0;
                    int installationType = 0;
                    DateTime creationDate = DateTime.MinValue;
                    Tools.dngL(value, ref server, ref valid, ref _dongle, ref _until, ref _creationDng, ref creationDate, ref _message, ref installationType);
                    // An even server flag decodes as true.
                    _server = server % 2 == 0;
                    _valid = valid;
                    _installationType = installationType;
                    // A record created before the last accepted one, or more than 24 hours ago,
                    // gets _valid 0. For example, a record created 25 hours ago gives _valid 0
                    // while its other fields are still returned.
                    if ((lastDT > creationDate) || (DateTime.Now - creationDate).TotalSeconds > 24 * 3600)
                    {
                        _valid = 0;
                    }
                    else
                    {
                        lastDT = creationDate;
                    }
                }

            }
            catch (Exception E)
            {
                LogFiles.SaveLogFile(string.Format("{0} - {1}", "create licence db", E.Message), 1);
            }
        }
    }
}
