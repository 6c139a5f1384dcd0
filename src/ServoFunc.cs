/*
 * Servo function codes, each stored as one byte; the broadcast sync write uses 0x83, apart from
 * the 0x01–0x06 run.
 */
namespace nG90
{
    public enum ServoFunc : byte
    {
        Ping = 0x01,
        Read = 0x02,
        Write = 0x03,
        RegWrite = 0x04,
        Action = 0x05,
        Reset = 0x06,
        /// <summary>
        /// 上位机广播同步写命令格式
        /// </summary>
        SyncWrite = 0x83,

    }
}
