/*
 * Holds the firmware version number that Connect stores and the register addresses of the first
 * gripper; FormHelper.GetAddress turns these into wire addresses, adding 32 for the second
 * gripper.
 */
namespace nG90
{
    public static class CommonOption
    {
        /// <summary>
        /// 固件版本
        /// </summary>
        public static class Version
        {
            /// <summary>
            /// V45 寄存器表
            /// </summary>
            public const int V45 = 45;
        }

        /// <summary>
        /// 寄存器（V45 中第一个夹爪的地址）
        /// </summary>
        public enum ColumnNum
        {
            /// <summary>
            /// 控制器 IP 地址
            /// </summary>
            ip1 = 0,
            /// <summary>
            /// ip1 to ip4 each hold one octet of the controller address; GetIP and SetIP, like the
            /// c_gwjb accessors, always use gripper 1's addresses, so these five registers are
            /// controller-wide.
            /// </summary>
            ip2 = 1,
            ip3 = 2,
            ip4 = 3,

            /// <summary>
            /// 高温报警开关
            /// </summary>
            c_gwjb = 4,

            /// <summary>
            /// 夹爪 ID
            /// </summary>
            jjid1 = 16,

            /// <summary>
            /// 当前位置、速度、负载、电压、温度
            /// </summary>
            curpos1 = 17,
            curspeed1 = 18,
            curload1 = 19,
            curv = 20,
            curtemp = 21,

            /// <summary>
            /// 最高温度、最高电压、最低电压
            /// </summary>
            maxtemp = 22,
            maxv = 23,
            minv = 24,

            /// <summary>
            /// 是否运动、是否到位
            /// </summary>
            curstatus = 25,
            dw = 26,

            /// <summary>
            /// 运行时间（高位、低位）
            /// </summary>
            worktimes_1 = 27,
            /// <summary>
            /// GetRunTime shifts worktimes_1 left by 8 bits and ORs in worktimes_2.
            /// </summary>
            worktimes_2 = 28,

            /// <summary>
            /// 位置1、位置2、速度1、速度2、力1、力2
            /// </summary>
            postion1_1 = 29,
            /// <summary>
            /// The _1 and _2 suffixes pick preset 1 or 2 (GetPosition1 reads postion1_1,
            /// GetPosition2 reads postion1_2); only the GetAddress offset picks the gripper.
            /// </summary>
            postion1_2 = 30,
            speed1_1 = 31,
            speed1_2 = 32,
            load1_1 = 33,
            load1_2 = 34,
        }
    }
}
