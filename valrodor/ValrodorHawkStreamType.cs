namespace valrodor
{
    /// <summary>
    /// Each stream type has the value of its stream flag, so a type can also be passed where
    /// stream flags are taken.
    /// </summary>
    public enum ValrodorHawkStreamType
    {
        VALRODOR_HAWK_INVALID_STREAM = 0,
        VALRODOR_HAWK_COLOR_STREAM = (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_COLOR_FLAG,
        VALRODOR_HAWK_DEPTH_STREAM = (int)ValrodorHawkStreamFlagMode.VALRODOR_HAWK_DEPTH_FLAG
    }
}
