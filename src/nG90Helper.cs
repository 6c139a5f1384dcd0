/*
 * Static facade over one shared Modbus client that reads and writes the gripper controller's
 * registers at Modbus unit 1. Connect stores the firmware version and opens port 5000. Every
 * getter and setter then checks IsConnected, maps a register name and gripper number to an address
 * through FormHelper.GetAddress, and converts between bytes and integers with FormHelper. Getters
 * answer -1 (GetIP an empty string) when there is no connection or the read fails. Setters skip
 * the write without a signal when not connected or when a value is out of range.
 */
using System;
using System.Threading;

namespace nG90
{
    public static class nG90Helper
    {
        /// <summary>
        /// Created on first use and never replaced; Disconnect only closes its socket, and a later
        /// Connect opens a new one on the same instance.
        /// </summary>
        private static Modbus _modbusController;
        internal static Modbus ModbusController
        {
            get
            {
                if (_modbusController == null)
                {
                    _modbusController = Modbus.CreateInstance(Channel.TCP);
                }
                return _modbusController;
            }
        }

        /// <summary>
        /// Reflects only the socket state: a controller that has stopped answering still counts as
        /// connected until a request fails and closes the socket.
        /// </summary>
        public static bool IsConnected
        {
            get { return ModbusController.IsConnected; }
        }

        /// <summary>
        /// Stays 0 until the first Connect sets it to V45; every address lookup passes it to
        /// GetAddress.
        /// </summary>
        private static int Version = 0;

        #region MODBUS
        public static bool Connect(string ip)
        {
            System.Net.IPAddress ipAddress;
            // Only a literal IP address is accepted, so a host name such as "gripper" returns
            // false before any socket is opened and leaves an existing connection untouched.
            if (!System.Net.IPAddress.TryParse(ip, out ipAddress))
            {
                return false;
            }

            Version = CommonOption.Version.V45;

            // Modbus.Connect catches connection failures, so success is judged only by IsConnected
            // afterwards.
            ModbusController.Connect(ip, 5000);

            if (!IsConnected)
            {
                return false;
            }

            return true;
        }

        public static void Disconnect()
        {
            // Closes the socket but keeps the client instance and Version, so Connect can be
            // called again.
            ModbusController.Dispose();
        }

        #region 获取各种信息


        public static int GetGripperID(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            // Unit 1 is the only slave ID used; the gripper number picks the register block, e.g.
            // GripperID.Second reads address 48 instead of 16.
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.jjid1, Version, (int)id));

            // An empty array means the read failed or the connection dropped, which maps to -1; a
            // real register value has at most 16 bits and is never negative, so -1 cannot be
            // confused with it.
            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static string GetIP()
        {
            if (!IsConnected)
                return "";
            // The IP octets are controller-wide, so gripper 1's addresses 0 to 3 are always read.
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.ip1, Version, 1));

            int ip1 = 0;
            if (dataRead.Length != 0)
                ip1 = FormHelper.GetModbusRegisterValueInt32(dataRead);

            dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.ip2, Version, 1));

            int ip2 = 0;
            if (dataRead.Length != 0)
                ip2 = FormHelper.GetModbusRegisterValueInt32(dataRead);

            dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.ip3, Version, 1));

            int ip3 = 0;
            if (dataRead.Length != 0)
                ip3 = FormHelper.GetModbusRegisterValueInt32(dataRead);

            dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.ip4, Version, 1));

            int ip4 = 0;
            if (dataRead.Length != 0)
                ip4 = FormHelper.GetModbusRegisterValueInt32(dataRead);

            return String.Format("{0}.{1}.{2}.{3}", ip1, ip2, ip3, ip4);
        }

        public static int GetHighTempAlarm()
        {
            if (!IsConnected)
                return -1;
            // Register 4 is controller-wide like the IP octets; SetHighTempAlarm only ever writes
            // 0 or 1 there.
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.c_gwjb, Version, 1));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetCurrentPosition(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.curpos1, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetCurrentSpeed(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.curspeed1, Version, (int)id));

            if (dataRead.Length != 0)
            {
                int curSpeed = FormHelper.GetModbusRegisterValueInt32(dataRead);
                // Raw values above 1023 lose 1024: 1300 gives 276 and 1024 gives 0, while 0 to
                // 1023 pass through unchanged.
                return curSpeed > 1023 ? curSpeed - 1024 : curSpeed;
            }

            return -1;
        }

        public static int GetCurrentLoad(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.curload1, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetCurrentVoltage(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.curv, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetCurrentTemp(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.curtemp, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetMaxTemp(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.maxtemp, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetMaxVoltage(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1,(short)FormHelper.GetAddress(CommonOption.ColumnNum.maxv, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetMinVoltage(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.minv, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetIsMoving(GripperID id = GripperID.First)
        {
            if (!IsConnected )
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.curstatus, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetInPosition(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.dw, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetRunTime(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.worktimes_1, Version, (int)id));

            // There is no empty-array check: a failed read converts to 0, so a lost connection
            // gives 0 or only the high part rather than -1; IsConnected is checked only before the
            // first read.
            int runtime = FormHelper.GetModbusRegisterValueInt32(dataRead) << 8;

            dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.worktimes_2, Version, (int)id));

           // The high register sits 8 bits up and the low one is ORed in, so 2 and 5 give 517.
           runtime |= FormHelper.GetModbusRegisterValueInt32(dataRead);

            return runtime;
        }

        public static int GetPosition1(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            // Preset 1 of the chosen gripper lives at postion1_1 (29 for gripper 1), the same
            // register Move writes its target into.
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.postion1_1, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetPosition2(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            // Preset 2 sits right after preset 1, at 30 for gripper 1; Move never writes it.
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.postion1_2, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetSpeed1(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            // speed1_1 is the speed register Move sets; speed1_2, read by GetSpeed2, is left alone
            // by Move.
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.speed1_1, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetSpeed2(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.speed1_2, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetForce1(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            // load1_1 is the force register Move sets; GetForce2 reads load1_2.
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.load1_1, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        public static int GetForce2(GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return -1;
            byte[] dataRead = ModbusController.ReadHoldingRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.load1_2, Version, (int)id));

            if (dataRead.Length != 0)
                return FormHelper.GetModbusRegisterValueInt32(dataRead);

            return -1;
        }

        #endregion

        #region 设置各种数值

        public static void SetGripperID(int gid, GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return;
            // No range check here: the ID goes through GetModbusSendData, which keeps only its low
            // 16 bits.
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.jjid1, Version, (int)id), FormHelper.GetModbusSendData(gid));
        }

        public static void SetIP(string ip)
        {
            if (!IsConnected)
                return;
            System.Net.IPAddress ipAddress;
            // IPv6 addresses and non-addresses are rejected, because exactly four octets are
            // written below, one per register.
            if (!System.Net.IPAddress.TryParse(ip, out ipAddress) || ipAddress.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                return ;
            }

            byte[] ipBytes = ipAddress.GetAddressBytes();

            // The four writes are separate requests; if the connection fails partway, the later
            // calls find IsConnected false and send nothing, while the earlier octets stay
            // changed.
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.ip1, Version, 1), FormHelper.GetModbusSendData(ipBytes[0]));
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.ip2, Version, 1), FormHelper.GetModbusSendData(ipBytes[1]));
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.ip3, Version, 1), FormHelper.GetModbusSendData(ipBytes[2]));
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.ip4, Version, 1), FormHelper.GetModbusSendData(ipBytes[3]));
        }

        public static void SetHighTempAlarm(int isAlarm)
        {
            if (!IsConnected)
                return ;
            // Only 0 and 1 are written; any other value, such as 2, is dropped without error.
            if (isAlarm != 1 && isAlarm != 0)
                return ;
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.c_gwjb, Version, 1), FormHelper.GetModbusSendData(isAlarm));
        }

        public static void SetPosition1(int position, GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return ;

            // Positions run from 0 to 4095, so -1 or 4096 writes nothing.
            if (position < 0 || position > 4095)
                return ;
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.postion1_1, Version, (int)id), FormHelper.GetModbusSendData(position));
        }

        public static void SetPosition2(int position, GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return;
            if (position < 0 || position > 4095)
                return;
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.postion1_2, Version, (int)id), FormHelper.GetModbusSendData(position));
        }

        public static void SetSpeed1(int speed, GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return;
            // Speed and force both accept 0 to 1000 inclusive.
            if (speed < 0 || speed > 1000 )
                return;
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.speed1_1, Version, (int)id), FormHelper.GetModbusSendData(speed));
        }

        public static void SetSpeed2(int speed, GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return;
            if (speed < 0 || speed > 1000)
                return;
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.speed1_2, Version, (int)id), FormHelper.GetModbusSendData(speed));
        }

        public static void SetForce1(int force, GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return;
            if (force < 0 || force > 1000)
                return;
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.load1_1, Version, (int)id), FormHelper.GetModbusSendData(force));
        }

        public static void SetForce2(int force, GripperID id = GripperID.First)
        {
            if (!IsConnected)
                return;
            if (force < 0 || force > 1000)
                return;
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.load1_2, Version, (int)id), FormHelper.GetModbusSendData(force));
        }
        public static void Move(int position, GripperID id = GripperID.First, int speed = 500, int force = 1000)
        {
            if (!IsConnected)
                return;
            // All three values are checked before any write, so one bad value, e.g. speed 1001,
            // leaves every register unchanged.
            if (position < 0 || position > 4095 || speed < 0 || speed > 1000 || force < 0 ||force >1000)
                return;

            // Speed and force go into the preset-1 registers (31 and 33 for gripper 1), leaving
            // preset 2 alone; Move(2048, First, 300, 700) writes 300 to 31 and 700 to 33.
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.speed1_1, Version, (int)id), FormHelper.GetModbusSendData(speed));
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.load1_1, Version, (int)id), FormHelper.GetModbusSendData(force));
            // The position is always written last, 100 ms after speed and force.
            Thread.Sleep(100);
            ModbusController.WriteSingleRegisters(1, (short)FormHelper.GetAddress(CommonOption.ColumnNum.postion1_1, Version, (int)id), FormHelper.GetModbusSendData(position));
        }

        #endregion

        #endregion

    }//end class
}
