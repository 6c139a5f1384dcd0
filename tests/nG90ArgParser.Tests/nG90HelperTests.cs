using System;
using nG90.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace nG90.Tests
{
    /// <summary>
    /// 每个测试在 127.0.0.1:5000 上启动控制器替身，并像调用者一样连接
    /// </summary>
    public class nG90HelperTests : IDisposable
    {
        /// <summary>
        /// 第二个夹爪的寄存器在第一个之后的偏移
        /// </summary>
        private const int GripperOffset = 32;

        /// <summary>
        /// Port 5000 because nG90Helper.Connect always dials that port.
        /// </summary>
        private readonly GripperController _controller = new GripperController(5000);
        private readonly bool _connected;

        public nG90HelperTests()
        {
            _controller.Start();
            // Only ConnectsDisconnectsAndConnectsAgain asserts this; the other tests would show a
            // failed connect through their own results.
            _connected = nG90Helper.Connect("127.0.0.1");
        }

        public void Dispose()
        {
            nG90Helper.Disconnect();
            _controller.Stop();
        }

        private void Preset(int address, params ushort[] values)
        {
            // Writes consecutive registers without going through Modbus: Preset(17, 1500, 300)
            // sets register 17 to 1500 and register 18 to 300.
            for (int i = 0; i < values.Length; i++)
                _controller[address + i] = values[i];
        }

        private void AssertRegisters(int address, params ushort[] values)
        {
            // Reads the server's registers directly, so it shows what actually arrived over the
            // wire, not what the helper reads back.
            for (int i = 0; i < values.Length; i++)
                Assert.Equal(values[i], _controller[address + i]);
        }

        [Fact]
        public void ConnectsDisconnectsAndConnectsAgain()
        {
            Assert.True(_connected);
            Assert.True(nG90Helper.IsConnected);
            // Reconnecting works because Disconnect keeps the Modbus instance and the server
            // accepts a new client once the old one closes.
            nG90Helper.Disconnect();
            Assert.False(nG90Helper.IsConnected);
            Assert.True(nG90Helper.Connect("127.0.0.1"));
            Assert.True(nG90Helper.IsConnected);
        }

        [Fact]
        public void ReadsControllerSettings()
        {
            // Registers 0 to 3 hold the IP octets and register 4 the alarm switch.
            Preset(0, 10, 1, 2, 3, 1);
            Assert.Equal("10.1.2.3", nG90Helper.GetIP());
            Assert.Equal(1, nG90Helper.GetHighTempAlarm());
        }

        [Fact]
        public void ReadsGripperIdentityAndLimits()
        {
            Preset(16, 7);
            Preset(22, 70, 240, 110);
            Assert.Equal(7, nG90Helper.GetGripperID());
            Assert.Equal(70, nG90Helper.GetMaxTemp());
            Assert.Equal(240, nG90Helper.GetMaxVoltage());
            Assert.Equal(110, nG90Helper.GetMinVoltage());
        }

        [Fact]
        public void ReadsGripperLiveState()
        {
            Preset(17, 1500, 300, 250, 230, 40);
            // 25 and 26 are the moving and in-position flags; 27 and 28 hold the two run-time
            // halves.
            Preset(25, 1, 0, 2, 5);
            Assert.Equal(1500, nG90Helper.GetCurrentPosition());
            Assert.Equal(300, nG90Helper.GetCurrentSpeed());
            Assert.Equal(250, nG90Helper.GetCurrentLoad());
            Assert.Equal(230, nG90Helper.GetCurrentVoltage());
            Assert.Equal(40, nG90Helper.GetCurrentTemp());
            Assert.Equal(1, nG90Helper.GetIsMoving());
            Assert.Equal(0, nG90Helper.GetInPosition());
            // (2 << 8) | 5 is 517, the value GetRunTime builds from 2 and 5.
            Assert.Equal((2 << 8) | 5, nG90Helper.GetRunTime());
        }

        [Fact]
        public void ReadsGripperPresets()
        {
            Preset(29, 100, 3900, 200, 900, 300, 800);
            Assert.Equal(100, nG90Helper.GetPosition1());
            Assert.Equal(3900, nG90Helper.GetPosition2());
            Assert.Equal(200, nG90Helper.GetSpeed1());
            Assert.Equal(900, nG90Helper.GetSpeed2());
            Assert.Equal(300, nG90Helper.GetForce1());
            Assert.Equal(800, nG90Helper.GetForce2());
        }

        [Fact]
        public void ChangesControllerSettings()
        {
            nG90Helper.SetIP("10.0.0.42");
            nG90Helper.SetHighTempAlarm(1);
            // Checks the raw registers first, so the round trip through GetIP is not the only
            // evidence.
            AssertRegisters(0, 10, 0, 0, 42, 1);
            Assert.Equal("10.0.0.42", nG90Helper.GetIP());
        }

        [Fact]
        public void ChangesGripperId()
        {
            nG90Helper.SetGripperID(9);
            Assert.Equal(9, nG90Helper.GetGripperID());
        }

        [Fact]
        public void ChangesGripperPresets()
        {
            nG90Helper.SetPosition1(1000);
            nG90Helper.SetPosition2(4095);
            nG90Helper.SetSpeed1(0);
            nG90Helper.SetSpeed2(1000);
            nG90Helper.SetForce1(600);
            nG90Helper.SetForce2(1000);
            // Registers 29 to 34 hold position, speed and force for presets 1 and 2 in that order;
            // the edge values 0, 4095 and 1000 are accepted.
            AssertRegisters(29, 1000, 4095, 0, 1000, 600, 1000);
        }

        [Fact]
        public void MoveWritesSpeedForceAndPosition()
        {
            nG90Helper.Move(2048, GripperID.First, 300, 700);
            // Only the preset-1 registers change: 29 position, 31 speed, 33 force; 30 and 32 stay
            // 0.
            AssertRegisters(29, 2048, 0, 300, 0, 700);
        }

        [Fact]
        public void ConnectAnswersFalseForNoAddressOrNoController()
        {
            nG90Helper.Disconnect();
            // "gripper" is not an IP literal, so Connect answers false without any network call.
            Assert.False(nG90Helper.Connect("gripper"));
            _controller.Stop();
            // With the server stopped the connection is refused; Modbus.Connect catches that, so
            // Connect answers false.
            Assert.False(nG90Helper.Connect("127.0.0.1"));
            Assert.False(nG90Helper.IsConnected);
        }

        [Fact]
        public void LostControllerAnswersMinusOne()
        {
            Preset(17, 1500);
            _controller.Stop();
            // Stopping the server closes its side of the socket; the read then fails, Request
            // closes the client, and the getter returns -1.
            Assert.Equal(-1, nG90Helper.GetCurrentPosition());
            Assert.False(nG90Helper.IsConnected);
        }

        [Fact]
        public void NotConnectedReadsMinusOneAndWritesNothing()
        {
            Preset(0, 10, 1, 2, 3, 1);
            // Nineteen ones cover registers 16 to 34, every per-gripper register of gripper 1.
            Preset(16, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1);
            nG90Helper.Disconnect();
            // Every getter that takes a GripperID fits Func<GripperID, int>; GetHighTempAlarm and
            // GetIP take none and are checked separately.
            Func<GripperID, int>[] getters =
            {
                nG90Helper.GetGripperID, nG90Helper.GetMaxTemp, nG90Helper.GetMaxVoltage, nG90Helper.GetMinVoltage,
                nG90Helper.GetCurrentPosition, nG90Helper.GetCurrentSpeed, nG90Helper.GetCurrentLoad,
                nG90Helper.GetCurrentVoltage, nG90Helper.GetCurrentTemp, nG90Helper.GetIsMoving,
                nG90Helper.GetInPosition, nG90Helper.GetRunTime, nG90Helper.GetPosition1, nG90Helper.GetPosition2,
                nG90Helper.GetSpeed1, nG90Helper.GetSpeed2, nG90Helper.GetForce1, nG90Helper.GetForce2,
            };
            foreach (Func<GripperID, int> getter in getters)
                Assert.Equal(-1, getter(GripperID.First));
            Assert.Equal(-1, nG90Helper.GetHighTempAlarm());
            Assert.Equal("", nG90Helper.GetIP());

            nG90Helper.SetIP("10.0.0.42");
            nG90Helper.SetHighTempAlarm(0);
            nG90Helper.SetGripperID(9);
            nG90Helper.SetPosition1(5);
            nG90Helper.SetPosition2(5);
            nG90Helper.SetSpeed1(5);
            nG90Helper.SetSpeed2(5);
            nG90Helper.SetForce1(5);
            nG90Helper.SetForce2(5);
            nG90Helper.Move(5, GripperID.First, 5, 5);
            AssertRegisters(0, 10, 1, 2, 3, 1);
            AssertRegisters(16, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1);
        }

        [Fact]
        public void OutOfRangeValuesWriteNothing()
        {
            Preset(0, 10, 1, 2, 3, 1);
            Preset(29, 1, 1, 1, 1, 1, 1);
            // Each call breaks exactly one limit: a non-address, alarm 2, each range edge plus or
            // minus one, and Move with a bad position, speed or force.
            nG90Helper.SetIP("gripper");
            nG90Helper.SetHighTempAlarm(2);
            nG90Helper.SetPosition1(-1);
            nG90Helper.SetPosition2(4096);
            nG90Helper.SetSpeed1(1001);
            nG90Helper.SetSpeed2(-1);
            nG90Helper.SetForce1(-1);
            nG90Helper.SetForce2(1001);
            nG90Helper.Move(4096, GripperID.First, 5, 5);
            nG90Helper.Move(5, GripperID.First, 1001, 5);
            nG90Helper.Move(5, GripperID.First, 5, -1);
            AssertRegisters(0, 10, 1, 2, 3, 1);
            AssertRegisters(29, 1, 1, 1, 1, 1, 1);
        }

        [Fact]
        public void CurrentSpeedDropsDirectionBit()
        {
            Preset(18, 1024);
            // 1024 is above 1023 and loses 1024, giving 0; 1023 is the largest value returned
            // unchanged.
            Assert.Equal(0, nG90Helper.GetCurrentSpeed());
            Preset(18, 1023);
            Assert.Equal(1023, nG90Helper.GetCurrentSpeed());
        }

        [Fact]
        public void SecondGripperHasRegistersOfItsOwn()
        {
            // 16 + 32 = 48 is gripper 2's ID register and 49 its current position.
            Preset(16 + GripperOffset, 2, 3000);
            Assert.Equal(2, nG90Helper.GetGripperID(GripperID.Second));
            Assert.Equal(3000, nG90Helper.GetCurrentPosition(GripperID.Second));

            nG90Helper.SetGripperID(8, GripperID.Second);
            nG90Helper.SetPosition1(10, GripperID.Second);
            nG90Helper.SetPosition2(20, GripperID.Second);
            nG90Helper.SetSpeed1(30, GripperID.Second);
            nG90Helper.SetSpeed2(40, GripperID.Second);
            nG90Helper.SetForce1(50, GripperID.Second);
            nG90Helper.SetForce2(60, GripperID.Second);
            AssertRegisters(16 + GripperOffset, 8);
            AssertRegisters(29 + GripperOffset, 10, 20, 30, 40, 50, 60);
            nG90Helper.Move(70, GripperID.Second, 80, 90);
            // Move changed only preset 1 of gripper 2: 70, 80 and 90 replace 10, 30 and 50, while
            // 20, 40 and 60 remain.
            AssertRegisters(29 + GripperOffset, 70, 20, 80, 40, 90, 60);
            // Gripper 1's registers stay 0, so none of the gripper 2 writes landed in gripper 1's
            // block.
            AssertRegisters(16, 0);
            AssertRegisters(29, 0, 0, 0, 0, 0, 0);
        }
    }
}
