/*
 * Modbus TCP client that keeps one socket and sends one single-register request at a time, waiting
 * synchronously for each reply. Any failed request returns an empty array. An I/O error also
 * closes the socket, so IsConnected turns false and callers can see the loss.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace nG90
{
    /// <summary>
    /// Modbus TCP 客户端
    /// </summary>
    public class Modbus : IDisposable
    {
        /// <summary>
        /// 等待应答的毫秒数
        /// </summary>
        private const int ReplyTimeout = 3000;

        private TcpClient _client;
        private NetworkStream _stream;
        private ushort _transactionId = 0;

        private Modbus()
        {
        }

        public static Modbus CreateInstance(Channel channel)
        {
            if (channel != Channel.TCP)
                throw new NotSupportedException(channel.ToString());
            return new Modbus();
        }

        public bool IsConnected
        {
            get { return _client != null && _client.Connected; }
        }

        public void Connect(string ip, int port)
        {
            // Closes any earlier connection first, so calling Connect twice leaves only the new
            // socket open.
            Dispose();
            _client = new TcpClient();
            // A reply that takes longer than 3000 ms makes the read throw IOException, which
            // Request handles as a disconnect.
            _client.ReceiveTimeout = ReplyTimeout;
            try
            {
                _client.Connect(ip, port);
                _stream = _client.GetStream();
            }
            catch (SocketException)
            {
                // A refused or unreachable address leaves the client null, so IsConnected answers
                // false and the exception never reaches the caller.
                Dispose();
            }
        }

        /// <summary>
        /// 读一个寄存器，返回它的两个字节（高位在前）；失败时返回空数组
        /// </summary>
        public byte[] ReadHoldingRegisters(byte slaveId, short address)
        {
            byte[] pdu = Request(slaveId, ModbusFunc.ReadH, address, 0, 1);
            // A valid reply is the function code, byte count 2, then the high and low bytes;
            // anything else, including an empty PDU, gives an empty array.
            if (pdu.Length != 4 || pdu[1] != 2)
                return new byte[0];
            return new byte[] { pdu[2], pdu[3] };
        }

        /// <summary>
        /// 写一个寄存器
        /// </summary>
        public void WriteSingleRegisters(byte slaveId, short address, byte[] data)
        {
            Request(slaveId, ModbusFunc.WriteS, address, data[0], data[1]);
        }

        /// <summary>
        /// 发送一帧请求，返回应答的 PDU；异常应答或连接断开时返回空数组
        /// </summary>
        private byte[] Request(byte slaveId, ModbusFunc func, short address, byte high, byte low)
        {
            if (!IsConnected)
                return new byte[0];
            // The ushort counter wraps from 65535 to 0.
            _transactionId++;
            // MBAP header (transaction ID, protocol 0, length 6 covering the unit ID and five PDU
            // bytes, unit ID), then function code, address and two data bytes: the register count
            // 0, 1 for a read or the value for a write.
            byte[] frame =
            {
                (byte)(_transactionId >> 8), (byte)_transactionId, 0, 0, 0, 6, slaveId,
                (byte)func, (byte)(address >> 8), (byte)address, high, low,
            };
            try
            {
                _stream.Write(frame, 0, frame.Length);
                byte[] header = new byte[7];
                _stream.ReadExactly(header, 0, header.Length);
                // The length field also counts the unit ID byte, which was already read with the
                // header, hence the minus one.
                byte[] pdu = new byte[((header[4] << 8) | header[5]) - 1];
                _stream.ReadExactly(pdu, 0, pdu.Length);
                // An exception reply carries the function code with bit 0x80 set, so it fails this
                // test.
                if (pdu.Length == 0 || pdu[0] != (byte)func)
                    return new byte[0];
                return pdu;
            }
            catch (IOException)
            {
                // End of stream, a receive timeout or a failed write all arrive here as
                // IOException; closing the socket makes IsConnected false for later calls.
                Dispose();
                return new byte[0];
            }
        }

        public void Dispose()
        {
            if (_client != null)
                _client.Close();
            _client = null;
            _stream = null;
        }
    }
}
