namespace APIUpdater.Framework.Log
{
    /// <summary>
    /// From the least to the most important; a listener reports the messages at or above its level.
    /// </summary>
    public enum LogLevel
    {
        All,
        Debug,
        Warning
    }

    public interface IAPIUpdaterListener
    {
        /// <summary>
        /// The message is format, with args filled in as by string.Format.
        /// </summary>
        void Log(LogLevel level, string format, params object[] args);
    }
}
