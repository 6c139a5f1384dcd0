// Stand-in for the nG90 gripper controller, a device that no machine here has: a plain Modbus TCP
// server on 127.0.0.1 that holds the controller's registers, reads them (0x03) and writes one (0x06).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace nG90.Stubs
{
    public class GripperController
    {
        private readonly ushort[] _registers = new ushort[65536];
        private readonly TcpListener _listener;
        private TcpClient _client;

        public GripperController(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public ushort this[int address]
        {
            get { return _registers[address]; }
            set { _registers[address] = value; }
        }

        public void Start()
        {
            _listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            if (_client != null)
                _client.Close();
        }

        /// <summary>
        /// 一次服务一个客户端，直到停止
        /// </summary>
        private void Serve()
        {
            try
            {
                while (true)
                {
                    _client = _listener.AcceptTcpClient();
                    try
                    {
                        Serve(_client.GetStream());
                    }
                    catch (IOException)
                    {
                        _client.Close();
                    }
                }
            }
            catch (SocketException)
            {
                // 已停止
            }
            catch (InvalidOperationException)
            {
                // 已停止
            }
        }

        /// <summary>
        /// 逐帧应答一个客户端，直到它断开
        /// </summary>
        private void Serve(NetworkStream stream)
        {
            while (true)
            {
                byte[] header = new byte[7];
                stream.ReadExactly(header, 0, header.Length);
                byte[] pdu = new byte[((header[4] << 8) | header[5]) - 1];
                stream.ReadExactly(pdu, 0, pdu.Length);
                byte[] answer = Answer(pdu);
                byte[] frame = new byte[header.Length + answer.Length];
                Array.Copy(header, frame, header.Length);
                frame[4] = (byte)((answer.Length + 1) >> 8);
                frame[5] = (byte)(answer.Length + 1);
                Array.Copy(answer, 0, frame, header.Length, answer.Length);
                stream.Write(frame, 0, frame.Length);
            }
        }

        private byte[] Answer(byte[] pdu)
        {
            if (pdu.Length < 5 || (pdu[0] != 0x03 && pdu[0] != 0x06))
                return new byte[] { (byte)(pdu[0] | 0x80), 0x01 };
            int address = (pdu[1] << 8) | pdu[2];
            int value = (pdu[3] << 8) | pdu[4];
            if (pdu[0] == 0x06)
            {
                _registers[address] = (ushort)value;
                Console.WriteLine("write {0} = {1}", address, value);
                return pdu;
            }
            // This stub checks only that a read stays inside its 65536 registers; the Modbus
            // standard also limits a read to 1 to 125 registers and answers other counts with
            // exception code 0x03, which this stub never sends.
            if (address + value > _registers.Length)
                return new byte[] { (byte)(pdu[0] | 0x80), 0x02 };
            byte[] answer = new byte[2 + 2 * value];
            answer[0] = pdu[0];
            answer[1] = (byte)(2 * value);
            for (int i = 0; i < value; i++)
            {
                answer[2 + 2 * i] = (byte)(_registers[address + i] >> 8);
                answer[3 + 2 * i] = (byte)_registers[address + i];
            }
            return answer;
        }
    }

    public static class Program
    {
        /// <summary>
        /// 参数 地址=值 预设寄存器，然后在 127.0.0.1:5000 上服务
        /// </summary>
        public static void Main(string[] args)
        {
            GripperController controller = new GripperController(5000);
            foreach (string arg in args)
            {
                string[] pair = arg.Split('=');
                controller[int.Parse(pair[0])] = ushort.Parse(pair[1]);
            }
            controller.Start();
            Console.WriteLine("nG90 gripper controller stand-in on 127.0.0.1:5000 (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
