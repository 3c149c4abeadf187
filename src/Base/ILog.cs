using System.Collections.Generic;

namespace RENVEBEX.Base
{
    public interface ILog
    {
        void Log(LogLevel level, string message);

        List<string> GetAllLogFilePath();

        /// <summary>
        /// Releases the open log file.
        /// </summary>
        void UnInit();
    }
}
