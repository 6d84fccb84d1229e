namespace Peripheral_FX
{
    /// <summary>
    /// The levels that Logger.WriteLine takes; lower numbers are more severe.
    /// </summary>
    public static class LoggingLevel
    {
        public const int Error = 0;
        public const int Warning = 1;
        public const int Info = 2;
        public const int Debug = 3;
    }
}
