namespace APIUpdater.Framework.Configuration
{
    public static class ScriptUpdatingConstants
    {
        /// <summary>
        /// The engine class whose methods updated scripts call when a string names a component that
        /// is only known at run time.
        /// </summary>
        public static class RuntimeHelperClass
        {
            public const string FullName = "UnityEngine.ScriptUpdaterRuntimeHelper";
        }
    }
}
