namespace SelvaTro.Classes
{
    internal class EnumStatus
    {
        internal class Job
        {
            public const string EndServer = "EndServer";
            public const string EndClient = "EndClient";
            public const string EndError = "EndError";

            internal enum TypeDoc
            {
                PDF4Preview
            }
        }
    }
}
