namespace SelvaTro.DataBase
{
    /// <summary>
    /// Log colours of CouchDB.cs, as the numbers of Constants.eLogType
    /// </summary>
    static class LogLevel
    {
        public const int ERROR = 1;
        public const int INFO = 3;
    }
}
