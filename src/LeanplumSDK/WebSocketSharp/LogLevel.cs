namespace LeanplumSDK.WebSocketSharp
{
    /// <summary>
    /// Indicates the logging levels.
    /// </summary>
    internal enum LogLevel
    {
        /// <summary>
        /// Indicates the bottom logging level.
        /// </summary>
        TRACE,

        /// <summary>
        /// Indicates the logging level for debug.
        /// </summary>
        DEBUG,

        /// <summary>
        /// Indicates the logging level for normal.
        /// </summary>
        INFO,

        /// <summary>
        /// Indicates the logging level for warning.
        /// </summary>
        WARN,

        /// <summary>
        /// Indicates the logging level for error.
        /// </summary>
        ERROR,

        /// <summary>
        /// Indicates the logging level for critical.
        /// </summary>
        FATAL
    }
}
