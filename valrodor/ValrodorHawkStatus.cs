namespace valrodor
{
    /// <summary>
    /// Status returned by the native calls. Any value other than OK is a failure.
    /// </summary>
    public enum ValrodorHawkStatus
    {
        VALRODOR_HAWK_STATUS_OK = 0
    }
}
