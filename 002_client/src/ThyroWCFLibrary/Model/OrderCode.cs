/*
 * Byte order codes, consecutive from 0 to 14. ConnectionChannel.SendOrder casts one to byte and
 * passes it to the server's DoOrder.
 */
namespace ThyroWCFLibrary.Model
{
    public enum OrderCode : byte
    {
        CheckAlive = 0,
        OneTelegramm = 1,
        ContinuousTelegramm = 2,
        CheckIPAddress = 3,
        SetVersion = 4,
        UpdateClear = 5,
        UpdateFilePart = 6,
        UpdateStart = 7,
        UpdateCheckDone = 8,
        ChangeFwIds = 9,
        VirtualCanOpen  = 10,
        VirtualOpen  = 11,
        VirtualClose = 12,
        StartBootloader = 13,
        CommandSequence = 14,
    };
}
