using System;
using System.Diagnostics;
using System.Linq;

namespace SelvaTro.Classes
{
    internal class ProcessLimit
    {
        public bool ExceedLimit { get; private set; }

        public ProcessLimit(string processName, int processesNumberAccepted)
        {
            ExceedLimit = false;
            int processesNumber = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Count();
            if (processesNumber > processesNumberAccepted)
            {
                ExceedLimit = true;
            }
        }
    }
}
