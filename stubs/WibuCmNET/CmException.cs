// Stand-in for the CodeMeter runtime, which these machines lack: the error it reports.
using System;

namespace WibuCmNET
{
    public class CmException : Exception
    {
        public CmException(string message)
            : base(message)
        {
        }
    }
}
