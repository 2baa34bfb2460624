using System;

namespace Branelor.RawDataFileIO
{
    // thrown when a file can not be read
    public class ExcFileIO : Exception
    {
        #region constructor
        public ExcFileIO(string message) : base(message)
        {
        }
        #endregion
    }
}
