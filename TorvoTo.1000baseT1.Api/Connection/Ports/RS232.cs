/*
 * Carries messages over a serial port as frames laid out as 0x02, message id, 16-bit little-endian
 * length, payload, an 8-bit additive checksum and 0x03, and rebuilds incoming frames from the
 * arbitrary chunks the port delivers. The DataReceived handler copies each available chunk into a
 * blocking queue. A background thread started by Connect takes chunks, appends them to a pending
 * buffer and repeatedly cuts frames out of it, passing valid ones to OnMessageReceived. Connect
 * must run before sending or receiving, and Disconnect cancels that thread and closes the port.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TorvoTo._1000baseT1.Api.Connection.Ports;

public class RS232 : Port
{
    private class MessageStructure
    {
        private readonly MessageID mid;
        private readonly byte[] data;
        private readonly bool valid;

        /// <summary>
        /// Joins two bytes little-endian, e.g. lsb 0x10 and msb 0x01 give 0x0110, which is 272.
        /// </summary>
        public static ushort GetUShort(byte lsb, byte msb)
            => (ushort)(lsb + (msb << 8));

        public ushort Length
            => (ushort)Data.Length;

        public MessageID MID
            => mid;

        public byte[] Data
            => data;

        /// <summary>
        /// Adds the id, the whole length value and every payload byte, keeping only the low 8 bits;
        /// e.g. id 5 with payload {1, 2} gives 5 + 2 + 3 = 10.
        /// </summary>
        public byte CRC
            => (byte)((byte)MID + Length + Data.Sum(x => x));

        public bool Valid
            => valid;

        /// <summary>
        /// Parses one complete frame and needs at least length + 6 bytes, or the indexing throws;
        /// the leading byte is skipped without being checked.
        /// </summary>
        public MessageStructure(byte[] buffer)
        {
            int index = 0;
            _ = buffer[index++]; // should be 0x02
            mid = (MessageID)buffer[index++];
            ushort length = GetUShort(buffer[index], buffer[index + 1]);
            index += 2;
            data = new byte[length];
            for (int i = 0; i < length; i++)
            {
                Data[i] = buffer[index++];
            }
            byte crc = buffer[index++];
            valid = crc == CRC && buffer[index] == 0x03; // the checksum matches and the last byte is 0x03
        }

        /// <summary>
        /// Builds an outgoing message; valid stays false because only parsed frames are checked.
        /// </summary>
        public MessageStructure(MessageID id, byte[] buffer)
        {
            mid = id;
            data = buffer;
        }

        public byte[] ToBytes()
        {
            int index = 0;
            // Six framing bytes surround the payload: start, id, two length bytes, checksum and
            // end.
            byte[] data = new byte[Length + 6];
            data[index++] = 0x02;
            data[index++] = (byte)MID;
            data[index++] = (byte)(Length & 0x00ff);
            data[index++] = (byte)((Length >> 8) & 0x00ff);
            foreach (var b in Data)
            {
                data[index++] = b;
            }
            data[index++] = CRC;
            data[index++] = 0x03;
            return data;
        }

        public override string ToString()
        {
            return $"{Length}: {MID}: {BitConverter.ToString(Data)}: {CRC}";
        }
    }

    private readonly Logger logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Time since the last received chunk, used to drop a stale partial frame.
    /// </summary>
    private Stopwatch idle = new();

    private SerialPort serialPort;
    private byte[] rxbytes;
    private BlockingCollection<byte[]> rx;
    private Thread readThread;

    private CancellationTokenSource cancellation;

    private RS232BaudRate baudRate;

    public override bool IsConnected
        => serialPort.IsOpen;

    public override string PortName
        => serialPort.PortName;

    public RS232BaudRate BaudRate
    {
        get { return baudRate; }
        set { baudRate = value; }
    }

    public RS232(string portName)
    {
        serialPort = new SerialPort(portName)
        {
            WriteTimeout = 1000
        };
        // The queue hands chunks from the serial event thread to the parsing thread so the event
        // handler never parses.
        rx = new BlockingCollection<byte[]>(new ConcurrentQueue<byte[]>());

        InvokePropertyChanged(nameof(IsConnected));
    }

    public override Task<bool> Connect()
    {
        try
        {
            serialPort.BaudRate = (int)BaudRate;
            // Set before Open, because SerialPort refuses a new read buffer size on an open port.
            serialPort.ReadBufferSize = 64000;

            serialPort.Open();
            cancellation = new CancellationTokenSource();
            // Clears bytes, chunks and driver buffers left from an earlier session so old data
            // cannot merge into new frames.
            rxbytes = Array.Empty<byte>();
            rx.Clear();
            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
            serialPort.DataReceived += OnDataReceived;

            idle.Start();

            InvokePropertyChanged(nameof(IsConnected));
            readThread = new Thread(ReadThread)
            {
                IsBackground = true
            };
            readThread.Start(cancellation.Token);

            logger.Info(serialPort.PortName + " connected (" + BaudRate + ")");
            return Task.FromResult(true);
        }
        catch (Exception e)
        {
            logger.Info(serialPort.PortName + " failed to connect (" + BaudRate + "): " + e.Message);
            return Task.FromResult(false);
        }
    }

    public override void Disconnect()
    {
        try
        {
            // Cancelling makes the blocked Take on the read thread throw, ending its loop.
            cancellation?.Cancel();
            serialPort.DataReceived -= OnDataReceived;
            if (serialPort.IsOpen)
            {
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
            }
            rx.Clear();
            serialPort.Close();

            idle.Stop();

            InvokePropertyChanged(nameof(IsConnected));
            logger.Info(serialPort.PortName + " disconnected");
        }
        catch (Exception e)
        {
            logger.Error(serialPort.PortName + " failed to disconnect: " + e.Message);
        }
    }

    public override string ToString()
    {
        return PortName;
    }

    private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        // The event can arrive after Close, so a closed port is ignored.
        if (!serialPort.IsOpen)
        {
            return;
        }
        int count = serialPort.BytesToRead;
        if (count < 1)
        {
            return;
        }
        byte[] buffer = new byte[count];
        // Reads exactly the count reported at that moment; later bytes raise another event.
        serialPort.Read(buffer, 0, count);
        rx.Add(buffer);
    }

    private void ProcessReceive(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                // Blocks until a chunk arrives; on cancellation the exception is swallowed and the
                // loop condition ends the thread.
                byte[] buffer = rx.Take(token);
                // After more than 500 ms without input, any unfinished frame is thrown away
                // instead of being joined to new bytes.
                if (idle.ElapsedMilliseconds > 500)
                {
                    rxbytes = Array.Empty<byte>();
                }
                idle.Restart();
                rxbytes = rxbytes.Concat(buffer).ToArray();
                // Four bytes are the least needed to read the length field; the loop goes on while
                // frames keep being extracted.
                while (rxbytes.Length >= 4)
                {
                    if (TryProcessReceived(rxbytes, out byte[] rest))
                    {
                        rxbytes = rest;
                    }
                    else
                    {
                        rxbytes = rest;
                        break;
                    }
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Returns true when bytes were used up and another pass may find a frame, and false when more
    /// input is needed; rest holds the bytes to keep.
    /// </summary>
    private bool TryProcessReceived(byte[] data, out byte[] rest)
    {
        int start = 0;
        bool startFound = false;

        try
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == 0x02)
                {
                    start = i;
                    startFound = true;
                    break;
                }
            }
            if (!startFound)
            {
                // No start byte at all, so every pending byte is discarded.
                rest = Array.Empty<byte>();
                return false;
            }
            if (data.Length - start < 4)
            {
                rest = data.SubArray(start, data.Length - start);
                return false;
            }

            ushort len = MessageStructure.GetUShort(data[start + 2], data[start + 3]);
            // Index of the closing 0x03; e.g. start 0 and length 2 give end 7, so the frame fills
            // indices 0 to 7.
            int end = start + len + 5;
            if (end < data.Length)
            {
                MessageStructure ms = new MessageStructure(data.SubArray(start, end - start + 1));
                if (!ms.Valid) // a corrupt frame: look for the next 0x02 after its start
                {
                    // Drops only this start byte, since a real frame may begin inside the rejected
                    // one.
                    rest = data.SubArray(start + 1, data.Length - start - 1);
                    return true;
                }
                OnMessageReceived(ms.MID, ms.Data);
                rest = data.SubArray(end + 1, data.Length - end - 1);
                return true;
            }
            else
            {
                rest = data.SubArray(start, data.Length - start);
                return false;
            }
        }
        catch (Exception)
        {
            // Any unexpected error discards all pending bytes.
            rest = Array.Empty<byte>();
            return false;
        }
    }

    protected override bool InternalSend(MessageID id, byte[] data)
    {
        MessageStructure ms = new MessageStructure(id, data);
        try
        {
            byte[] arr = ms.ToBytes();
            // A write that blocks longer than the 1000 ms timeout throws and is reported as a
            // transmit failure.
            serialPort.Write(arr, 0, arr.Length);
            return true;
        }
        catch (Exception)
        {
            InvokeTransmittingFailed();
            return false;
        }
    }

    private void ReadThread(object? token)
    {
        // Thread.Start passes the token boxed as an object, so it is cast back here.
        ProcessReceive((CancellationToken)token!);
    }
}
