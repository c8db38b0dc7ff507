/*
 * An exception type for driver failures that logs itself as it is built: each constructor writes
 * an error entry to the KvaserDriver logger, and any exception the logger throws is stored in
 * LoggerException instead of escaping the constructor. The constructor that takes a Canlib code
 * also keeps it in InnerCode, and InnerMessage looks up that code's text from Canlib on every
 * read.
 */
using Kvaser.CanLib;
using TorvoTo.InterfaceDrivers.Common;
using NLog;
using System;

namespace TorvoTo.InterfaceDrivers.Kvaser
{
    public class KvaserException : Exception
    {
        private static Logger logger = LogManager.GetLogger("KvaserDriver");

        /// <summary>
        /// Exception that is thrown when exception is thrown in logger.
        /// </summary>
        public Exception LoggerException { get; private set; }

        /// <summary>
        /// Message of <see cref="InnerCode"/>.
        /// </summary>
        public string InnerMessage => InnerCode.ResultMessage();

        /// <summary>
        /// Error code form Canlib.
        /// </summary>
        public InterfaceError InnerCode { get; private set; }

        /// <summary>
        /// Logs a fixed message, and the base exception message is left at its default.
        /// </summary>
        public KvaserException(bool factory = false)
        {
            try
            {
                logger.Error("Empty kvaser exception thrown.");
            }
            catch (Exception ex)
            {
                LoggerException = ex;
            }
        }

        /// <summary>
        /// When an interface is given, its ToString output of name, channel index and serial number
        /// is added to the log entry.
        /// </summary>
        public KvaserException(string message, KvaserCanInterface canInterface = null)
            : base(message)
        {
            try
            {
                logger.Error("Kvaser exception thrown.; Message: \"{0}\"; {1}", message, canInterface == null ? string.Empty : $"Interface: \"{canInterface.ToString()}\"");
            }
            catch (Exception ex)
            {
                LoggerException = ex;
            }
        }

        public KvaserException(string message, Exception inner)
            : base(message, inner)
        {
            try
            {
                logger.Error("Kvaser exception thrown.; Message: \"{0}\"", message);
            }
            catch (Exception ex)
            {
                LoggerException = ex;
            }
        }

        /// <summary>
        /// InnerCode is assigned inside the try before logging, because the log line reads
        /// InnerMessage, which converts that code through Canlib's error text.
        /// </summary>
        public KvaserException(string message, InterfaceError innerCode, KvaserCanInterface canInterface = null, Exception inner = null)
            : base(message, inner)
        {
            try
            {
                InnerCode = innerCode;
                logger.Error("Kvaser exception thrown.; Message: \"{0}\"; Inner Message: \"{1}\"; Inner Code: \"{2}\"; {3}", message, InnerMessage, innerCode, canInterface == null ? string.Empty : $"Interface: \"{canInterface.ToString()}\"");
            }
            catch (Exception ex)
            {
                LoggerException = ex;
            }
        }

    }
}
