/*
 * Connection state passed to the device state callback, numbered as the native library reports it.
 */
namespace valrodor
{
    public enum ValrodorHawkDeviceStatus
    {
        ValrodorHawkDeviceConnected = 0,
        ValrodorHawkDeviceDisconnected = 1
    }
}
