// Stand-in for the old dongles' driver, which these machines lack: the error it reports.
using System;

namespace OldDongles
{
    public class OldDongleException : Exception
    {
        public OldDongleException(string message)
            : base(message)
        {
        }
    }
}
