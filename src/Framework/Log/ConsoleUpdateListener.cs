using System;

namespace APIUpdater.Framework.Log
{
    /// <summary>
    /// Writes the messages at or above its level to the console, each with the listener's name.
    /// </summary>
    public class ConsoleUpdateListener : IAPIUpdaterListener
    {
        private readonly LogLevel level;
        private readonly string name;

        public ConsoleUpdateListener(LogLevel level, string name)
        {
            this.level = level;
            this.name = name;
        }

        public void Log(LogLevel messageLevel, string format, params object[] args)
        {
            if (messageLevel < level)
                return;
            Console.WriteLine("[{0}] {1}: {2}", name, messageLevel, string.Format(format, args));
        }
    }
}
