namespace valrodor
{
    /// <summary>
    /// One bit a stream, so several streams can be asked for together.
    /// </summary>
    public enum ValrodorHawkStreamFlagMode
    {
        VALRODOR_HAWK_COLOR_FLAG = 1,
        VALRODOR_HAWK_DEPTH_FLAG = 2,
        VALRODOR_HAWK_IR_FLAG = 4,
        VALRODOR_HAWK_LIGHT_IR_FLAG = 8
    }
}
