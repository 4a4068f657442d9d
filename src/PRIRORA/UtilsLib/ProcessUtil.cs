namespace PRIRORA.UtilsLib {
    /// <summary>
    /// Process-wide settings for the background loops.
    /// </summary>
    public static class ProcessUtil {
        /// <summary>
        /// True rethrows an exception that a background loop catches, so the process ends; false
        /// lets the loop trace it, and the process go on.
        /// </summary>
        public static bool UnhandledExceptionsTerminateProcess { get; set; } = true;
    }
}
