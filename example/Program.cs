/*
 * Command-line demo that exits with 1 if Connect fails. Otherwise it prints the first gripper's
 * identity, the controller IP and live readings, moves the gripper to the position in the second
 * argument with Move's default speed and force, and exits with 0.
 */
using System;

namespace nG90.Example
{
    public static class Program
    {
        /// <summary>
        /// 参数：控制器 IP、目标位置
        /// </summary>
        public static int Main(string[] args)
        {
            if (!nG90Helper.Connect(args[0]))
            {
                Console.WriteLine("No nG90 controller answers at {0}", args[0]);
                return 1;
            }
            Console.WriteLine("Gripper ID: {0}", nG90Helper.GetGripperID());
            Console.WriteLine("Controller IP: {0}", nG90Helper.GetIP());
            Console.WriteLine("Position: {0}, load: {1}, voltage: {2}, temperature: {3}",
                nG90Helper.GetCurrentPosition(), nG90Helper.GetCurrentLoad(),
                nG90Helper.GetCurrentVoltage(), nG90Helper.GetCurrentTemp());
            nG90Helper.Move(int.Parse(args[1]));
            // Move writes its target into the Position1 register, so this echoes the value just
            // sent unless Move rejected it as out of range or the write failed.
            Console.WriteLine("Position1 after the move: {0}", nG90Helper.GetPosition1());
            nG90Helper.Disconnect();
            return 0;
        }
    }
}
