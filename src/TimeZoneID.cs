namespace ObraRo
{
    /// <summary>Used by some methods in Win32</summary>
    internal enum TimeZoneID
    {
        /// <summary>
        /// State kinds for time-zone results; Invalid marks a failed call.
        /// </summary>
        Unknown = 0,
        Standard = 1,
        Daylight = 2,
        Invalid = -1
    }
}
