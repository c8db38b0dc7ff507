/*
 * Carries framed messages over a serial port. Connect opens the port, hooks the DataReceived event
 * and starts a background parsing thread; Disconnect cancels that thread and closes the port. The
 * event handler is the only producer: it copies each burst of available bytes into its own array
 * and queues it. The parsing thread is the only consumer: it appends those chunks to an
 * accumulation buffer and cuts complete frames out of it with FindFrame, passing each valid one to
 * OnMessageReceived as an ID and payload. InternalSend wraps outgoing messages in the same frame
 * layout.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;

namespace TorvoTo._1000baseT1.Api.Connection.Ports
{
    public class USB : Port
    {
        #region Fields
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created once in the constructor and reused across every Connect/Disconnect cycle;
        /// IsConnected and PortName read straight from it.
        /// </summary>
        private SerialPort _serialPort;
        //Required for Parsing
        Stopwatch _sw = new Stopwatch();
        /// <summary>
        /// Bytes received but not yet consumed as frames. Connect resets it before the parsing
        /// thread starts; after that, only that thread touches it.
        /// </summary>
        byte[] _buffer;
        /// <summary>
        /// Hands raw chunks from the DataReceived handler to the parsing thread; the
        /// ConcurrentQueue behind it keeps chunks in arrival order.
        /// </summary>
        BlockingCollection<byte[]> _receivedData;
        Thread _parsingThread;
        /// <summary>
        /// Recreated on every Connect; Disconnect cancels it to stop the current parsing thread.
        /// </summary>
        CancellationTokenSource _parsingCTS;
        #endregion

        #region Properties
        public override bool IsConnected => _serialPort.IsOpen;
        public override string PortName => _serialPort.PortName;
        /// <summary>
        /// Copied into the serial port only by Connect, so a change while connected takes effect on
        /// the next Connect. The enum values are the rates themselves, which is why a plain int
        /// cast is enough.
        /// </summary>
        public USBBaudRate BaudRate { get; set; }
        #endregion

        #region Public Methods
        public USB(string portName)
        {
            // The port is not opened here. The 1000 ms write timeout makes a stalled Write throw,
            // and InternalSend turns that into a failed send.
            _serialPort = new SerialPort(portName)
            {
                WriteTimeout = 1000
            };

            _receivedData = new BlockingCollection<byte[]>(new ConcurrentQueue<byte[]>());

            this.InvokePropertyChanged(nameof(IsConnected));
        }

        public override Task<bool> Connect()
        {
            try
            {
                _serialPort.BaudRate = (int)BaudRate;
                _serialPort.ReadBufferSize = 64000;
                // Open throws if the port cannot be opened; the catch then logs and returns false,
                // and no parser is started.
                _serialPort.Open();
                // A fresh token, an empty buffer and an empty queue keep anything from an earlier
                // session away from the new parser.
                _parsingCTS = new CancellationTokenSource();
                _buffer = Array.Empty<byte>();
                _receivedData.Clear();

                // Bytes already waiting are thrown away before the handler is attached, so parsing
                // starts on new traffic only.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _serialPort.DataReceived += InvokeOnData;

                _sw.Start();

                InvokePropertyChanged(nameof(IsConnected));

                CancellationToken token = _parsingCTS.Token;
                // The token is captured in a local, so a later Connect that replaces _parsingCTS
                // does not change this thread's loop. As a background thread, it does not keep the
                // process alive.
                _parsingThread = new Thread(() => Parsing(token)) { IsBackground = true };
                _parsingThread.Start();

                _logger.Info($"{_serialPort.PortName} Opened(BaudRate:{BaudRate})");

                // All the work above is synchronous, so the returned task is already complete.
                return Task.FromResult(true);
            }
            catch (Exception e)
            {

                _logger.Info($"{_serialPort.PortName} Failed to open (BaudRate:{BaudRate}). {e.Message}");

                return Task.FromResult(false);
            }
        }

        public override void Disconnect()
        {
            try
            {
                // Cancelling first makes the parser's blocking Take throw, which ends its loop
                // before the port and queue are torn down.
                _parsingCTS?.Cancel();
                _serialPort.DataReceived -= InvokeOnData;
                // The discard calls throw on a closed port, hence the check; Close runs either
                // way.
                if (_serialPort.IsOpen)
                {
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();
                }

                _receivedData.Clear();

                _serialPort.Close();

                // Stop pauses the stopwatch rather than resetting it; the next Connect calls Start
                // again.
                _sw.Stop();             

                InvokePropertyChanged(nameof(IsConnected));

                _logger.Info(_serialPort.PortName + " Closed");
            }
            catch (Exception e)
            {
                _logger.Error($"{_serialPort.PortName} Failed to close. {e.Message}");
            }
        }

        public override string ToString()
        {
            return PortName;
        }

        #endregion Public Methods

        #region Private Methods

        private void InvokeOnData(object sender, SerialDataReceivedEventArgs e)
        {
            if (!_serialPort.IsOpen)    //Remaining data in buffer
                return;

            int toRead = _serialPort.BytesToRead;

            // A zero count queues nothing, so the parser never sees an empty chunk.
            if (toRead < 1)
                return;

            // A new array per event means a queued chunk is never overwritten by a later read.
            byte[] buffer = new byte[toRead];

            _serialPort.Read(buffer, 0, toRead);

            _receivedData.Add(buffer);
        }

        private void Parsing(CancellationToken token)
        {
            // The loop ends only once the token is cancelled; every other exception is swallowed
            // by the empty catch, and the loop goes on.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Blocks until a chunk arrives. Cancellation throws
                    // OperationCanceledException, which the catch absorbs, and the while condition
                    // then ends the loop.
                    byte[] received = _receivedData.Take(token);

                    // Example: half a frame arrives and the rest comes 600 ms later; the first
                    // half is dropped, and the new chunk starts a fresh buffer.
                    if (_sw.ElapsedMilliseconds > 500)
                    {
                        _buffer = Array.Empty<byte>();
                    }
                    _sw.Restart();

                    _buffer = _buffer.Concat(received).ToArray();

                    // Four bytes are the least needed to read STX, ID and both length bytes. True
                    // means a frame or a bad STX was consumed, so another pass runs; false means
                    // more data is needed or nothing usable remains.
                    while ((_buffer.Length >= 4))
                    {
                        if (FindFrame(_buffer, out var newbuffer))
                        {
                            _buffer = newbuffer;
                        }
                        else
                        {
                            _buffer = newbuffer;
                            break;
                        }
                    }
                }
                catch
                {

                }
            }
        }       

        /// <summary>
        /// Returns true when it consumed something (a valid frame or a bad STX byte) and false when
        /// it must wait for more bytes; newbuffer holds what stays buffered. Bytes before the first
        /// STX are dropped in every branch.
        /// </summary>
        private bool FindFrame(byte[] data, out byte[] newbuffer)
        {
            int start = 0;
            bool stxFound = false;

            try
            {
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i] == Frame.cSTX)
                    {
                        start = i;
                        stxFound = true;
                        break;
                    }
                }

                if (!stxFound)
                {
                    newbuffer = Array.Empty<byte>();
                    return false;
                }

                // With fewer than four bytes from STX, the length field is not complete yet, so
                // the partial frame is kept from its STX onward.
                if (data.Length - start < 4)
                {
                    newbuffer = data.SubArray(start, data.Length - start);
                    return false;
                }

                ushort length = Frame.CalcDataLength(data[start + 2], data[start + 3]);
                // end is the index of the ETX byte: STX(1) + ID(1) + LEN(2) + data(length) +
                // checksum(1) puts ETX at start + length + 5. Example: start 3, length 2 gives end
                // 10, so 11 buffered bytes are needed.
                int end = start + length + 5;

                // end < data.Length means the whole frame, ETX included, is buffered; otherwise
                // the bytes from STX onward are kept for the next chunk.
                if (end < data.Length)
                {
                    var frame = new Frame(data.SubArray(start, end - start + 1));
                    if (!frame.IsValid) // a corrupt frame: look for the next STX after its start
                    {
                        newbuffer = data.SubArray(start + 1, data.Length - start - 1);
                        return true;
                    }
                    // Runs on the parsing thread, so message handlers are called from that thread.
                    OnMessageReceived(frame.ID, frame.Data);
                    newbuffer = data.SubArray(end + 1, data.Length - end - 1);
                    return true;
                }
                else
                {
                    newbuffer = data.SubArray(start, data.Length - start);
                    return false;
                }
            }
            catch (Exception)
            {
                newbuffer = Array.Empty<byte>();
                return false;
            }
        }

        /// <summary>
        /// Frames the payload and writes it synchronously. Any write failure, including the 1000 ms
        /// timeout, calls InvokeTransmittingFailed and returns false.
        /// </summary>
        protected override bool InternalSend(MessageID id, byte[] data)
        {
            Frame frame = new Frame(id, data);

            try
            {
                var array = frame.GetBytes();
                _serialPort.Write(array, 0, array.Length);

                return true;
            }
            catch (Exception)
            {
                this.InvokeTransmittingFailed();
                return false;
            }
        }

        #endregion Private Methods

        /// <summary>
        /// The parsing constructor sets IsValid from the checksum and ETX. The sending constructor
        /// leaves IsValid false and serves only GetBytes.
        /// </summary>
        private class Frame
        {
            public const byte cSTX = 0x02;
            public const byte cETX = 0x03;

            public static ushort CalcDataLength(byte firstByte, byte secondByte)
            {
                // Little-endian: firstByte 0x10 and secondByte 0x01 give 0x0110 = 272.
                return (ushort)(firstByte + (secondByte << 8));
            }
            public ushort Length => (ushort)Data.Length;
            public MessageID ID { get; }
            public byte[] Data { get; }
            /// <summary>
            /// Sum of the ID, the length and every data byte, truncated to 8 bits, so only the low
            /// length byte matters. Example: ID 0x01 with data {0x10, 0x20} gives 0x01 + 0x02 +
            /// 0x30 = 0x33.
            /// </summary>
            public byte CheckSum => (byte)(((byte)ID) + Length + Data.Sum(x => x));
            public bool IsValid { get; }

            /// <summary>
            /// Frame Structure
            /// |STX|ID| LEN |DATA|CHKSUM |ETX|
            /// |1 B|1B| 2 B |X B | 1 B   |1 B|
            /// </summary>
            public Frame(byte[] data)
            {
                // Expects data to be exactly one frame as sliced by FindFrame. The leading STX is
                // read but not compared here, because FindFrame already located it.
                int i = 0;
                byte stx = data[i++];
                ID = (MessageID)data[i++];
                ushort length = CalcDataLength(data[i], data[i + 1]);
                i += 2;
                Data = new byte[length];
                for (int j = 0; j < length; j++)
                {
                    Data[j] = data[i++];
                }
                byte checkSum = data[i++];
                byte etx = data[i];
                // A mismatch only marks the frame invalid; FindFrame then skips that STX byte and
                // searches again.
                IsValid = checkSum == CheckSum && etx == cETX;
            }

            //sent
            public Frame(MessageID id, byte[] data)
            {
                ID = id;
                Data = data;
            }

            public byte[] GetBytes()
            {
                int i = 0;
                // Six framing bytes surround the payload: STX, ID, two length bytes, checksum and
                // ETX.
                var bytes = new byte[Length + 6];
                bytes[i++] = cSTX;
                bytes[i++] = (byte)ID;
                bytes[i++] = (byte)((Length) & 0xff);
                bytes[i++] = (byte)((Length >> 8) & 0xff);
                foreach (var item in Data)
                {
                    bytes[i++] = item;
                }
                bytes[i++] = CheckSum;
                bytes[i++] = cETX;
                return bytes;
            }

            public override string ToString()
            {
                // Tripled braces print literal braces around each value, e.g. LEN: {2}.
                return
                    $"LEN: {{{Length}}}, ID:{{{ID}}}, DATA: {{{BitConverter.ToString(Data)}}}, CHKSUM: {{{CheckSum}}}";
            }
        }
    }
}
