/*
 * Plain data holder for the license status fields that License fills in and passes on to CouchDB
 * storage.
 */
using System;

namespace License
{
    class LicSnd
    {
        public int valid { get; set; }
        public int dngNr { get; set; }
        public DateTime until { get; set; } = DateTime.MinValue;
        public DateTime creation { get; set; } = DateTime.MinValue;
        public string message { get; set; } = "";
        public int installation_type { get; set; } = 0;
    }
}
