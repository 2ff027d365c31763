using System;
using Microsoft.Extensions.Logging;

namespace Lib.Log
{
    /// <summary>
    /// Writes lines through Microsoft.Extensions.Logging under the category logName, each starting
    /// with logHead.
    /// </summary>
    public class LogWrapper
    {
        private static readonly ILoggerFactory ConsoleFactory = LoggerFactory.Create(b => b
            .AddSimpleConsole(o => o.SingleLine = true)
            .SetMinimumLevel(LogLevel.Trace));

        private static readonly ILoggerFactory DebugFactory = LoggerFactory.Create(b => b
            .AddDebug()
            .SetMinimumLevel(LogLevel.Trace));

        private readonly ILogger _logger;
        private readonly string _logHead;
        private readonly LogLevel _infoLevel;
        private readonly LogLevel _errorLevel;

        /// <param name="logName">Category of the lines.</param>
        /// <param name="isConsole">true writes to the console, false only to an attached debugger.</param>
        /// <param name="logHead">Put before every line.</param>
        /// <param name="infoLevel">Level of the lines that Info writes; None writes none.</param>
        /// <param name="errorLevel">Level of the lines that Error writes; None writes none.</param>
        public LogWrapper(string logName, bool isConsole = true, string logHead = null,
            LogLevel infoLevel = LogLevel.Information, LogLevel errorLevel = LogLevel.Error)
        {
            _logger = (isConsole ? ConsoleFactory : DebugFactory).CreateLogger(logName);
            _logHead = logHead;
            _infoLevel = infoLevel;
            _errorLevel = errorLevel;
        }

        public void Info(string msg, Exception ex = null)
        {
            _logger.Log(_infoLevel, ex, "{Msg}", _logHead + msg);
        }

        public void Error(string msg, Exception ex = null)
        {
            _logger.Log(_errorLevel, ex, "{Msg}", _logHead + msg);
        }
    }
}
