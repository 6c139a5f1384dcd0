namespace nG90
{
    /// <summary>
    /// Modbus 功能码
    /// </summary>
    public enum ModbusFunc : byte
    {
        /// <summary>
        /// 读保持寄存器
        /// </summary>
        ReadH = 0x03,

        /// <summary>
        /// 读输入寄存器
        /// </summary>
        ReadM = 0x04,

        /// <summary>
        /// 写单个寄存器 0x06
        /// </summary>
        WriteS = 0x06,

        /// <summary>
        /// 写多个寄存器 0x10
        /// </summary>
        WriteM = 0x10,

        /// <summary>
        /// 位操作屏蔽写寄存器
        /// </summary>
        WriteBM = 0x16,
    }
}
