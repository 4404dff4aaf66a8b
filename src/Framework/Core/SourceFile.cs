namespace APIUpdater.Framework.Core
{
    /// <summary>
    /// A script handed to the updater; Contents is replaced by the updated text.
    /// </summary>
    public class SourceFile
    {
        public string FileName { get; set; }

        public string Contents { get; set; }
    }
}
