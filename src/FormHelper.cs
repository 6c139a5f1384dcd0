/*
 * Maps register names to Modbus addresses and converts between register bytes and integers, most
 * significant byte first.
 */
namespace nG90
{
    public static class FormHelper
    {
        /// <summary>
        /// 第二个夹爪的寄存器在第一个之后的偏移
        /// </summary>
        private const int GripperOffset = 32;

        /// <summary>
        /// 寄存器地址（id：夹爪 1 或 2）
        /// </summary>
        public static int GetAddress(CommonOption.ColumnNum column, int version, int id)
        {
            // Gripper 1 uses the enum value unchanged and gripper 2 adds 32, e.g. curpos1 for
            // gripper 2 gives 17 + 32 = 49.
            return (int)column + (id - 1) * GripperOffset;
        }

        /// <summary>
        /// 读到的字节（高位在前）转为数值
        /// </summary>
        public static int GetModbusRegisterValueInt32(byte[] data)
        {
            int value = 0;
            foreach (byte b in data)
            {
                // Each byte shifts the earlier ones up by 8: {0x05, 0xDC} gives 1500, and an empty
                // array gives 0.
                value = (value << 8) | b;
            }
            return value;
        }

        /// <summary>
        /// 数值转为一个寄存器的两个字节（高位在前）
        /// </summary>
        public static byte[] GetModbusSendData(int value)
        {
            // Only the low 16 bits are kept: 4095 becomes {0x0F, 0xFF}.
            return new byte[] { (byte)(value >> 8), (byte)value };
        }
    }
}
