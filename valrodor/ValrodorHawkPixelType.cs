namespace valrodor
{
    public enum ValrodorHawkPixelType
    {
        VALRODOR_HAWK_PIXEL_INVALID_TYPE = 0,
        /// <summary>3 bytes a pixel: R, G, B.</summary>
        VALRODOR_HAWK_PIXEL_RGB888 = 1,
        /// <summary>2 bytes a pixel: the depth as an unsigned 16-bit value.</summary>
        VALRODOR_HAWK_PIXEL_DEPTH_16BIT = 2,
        /// <summary>1 byte a pixel: IR intensity.</summary>
        VALRODOR_HAWK_PIXEL_GRAY_8BIT = 3
    }
}
