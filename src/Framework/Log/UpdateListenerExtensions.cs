/*
 * Holds the log messages the updater builds from shared templates, so listeners receive uniformly
 * worded warnings.
 */
namespace APIUpdater.Framework.Log
{
    public static class UpdateListenerExtensions
    {
        public static void LogInvalidExpressionInMethodRetargeting(this IAPIUpdaterListener listener, string expression,
                                                                   string sourceInformation, string retargeting)
        {
            // The placeholders are numbered so the source information prints first, although it is
            // passed second.
            listener.Log(LogLevel.Warning,
                "{1}: '{0}' cannot be retargeted ({2}) because it is not a call. Please, fix this manually.",
                expression, sourceInformation, retargeting);
        }
    }
}
