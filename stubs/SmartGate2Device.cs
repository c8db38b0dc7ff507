// Stand-in for a SmartGate2 device (a 1000BASE-T1 media converter with one CAN channel), which is not here.
// It answers the protocol that the API's request and response classes define, with byte values of its own
// (it does not reference the API), over two links: as a node of the CANlib stand-in's virtual bus from the
// bus's start, and over RS232 through PseudoTerminal.
using System.Collections.Concurrent;
using Kvaser.CanLib;

namespace SmartGate2Stub;

public sealed class SmartGate2Device
{
    // Message IDs
    private const byte BootUp = 0x01, ReadSerialNumber = 0x11, ReadHWInfo = 0x12, ReadSWInfo = 0x13,
        WriteDeviceConfiguration = 0x14, ReadDeviceConfiguration = 0x15, SaveDeviceConfiguration = 0x16,
        LoadDeviceConfiguration = 0x17, DefaultDeviceConfiguration = 0x18, ReadStatus = 0x20, ReadT1Register = 0x21,
        ReadT1000Register = 0x22, ReadSQI = 0x23, ReadCQI = 0x24, DoCableTestT1 = 0x25, DoCableTestT1000 = 0x26,
        T1_100TestMode = 0x27, T1_1000TestMode = 0x28, CanReadRxID = 0x50, CanWriteRxID = 0x51, CanReadTxID = 0x52,
        CanWriteTxID = 0x53, CanChannelConfiguration = 0x60, CanWriteConfigTimeQuanta = 0x61, CanReadConfiguration = 0x62,
        CanSaveConfiguration = 0x63, CanLoadConfiguration = 0x64, CanDefaultConfiguration = 0x65,
        CanEchoConfiguration = 0x66, CanStartChannel = 0x67, CanStopChannel = 0x68, CanGetTimestamp = 0x69,
        CanSendMessage = 0x6A, CanReceivedMessage = 0x6B, CanErrorFrame = 0x6C, RestartBoot = 0xFE;

    internal const byte GeneralError = 0xFF;

    // General error types, and the CAN frame error type
    internal const byte BadChecksum = 0xA1;
    private const byte UnknownMessageID = 0xA2, IncorrectDataLength = 0xA3, ChannelIsRunning = 0xF1,
        InvalidChannel = 0xF2, ChannelIsNotRunning = 0xF3, AcknowledgeError = 0x02;

    private static readonly byte[] SerialNumber = { 0x21, 0x43, 0x65, 0x07 };
    private static readonly byte[] HardwareInfo = { 0x01, 0x00, 0x02, 0x00, 0x47, 0x53 };
    private static readonly byte[] SoftwareInfo = { 0x03, 0x02 }; // minor, major
    private static readonly Dictionary<int, ushort> Registers = new() { [0] = 0x0140, [1] = 0x0164, [2] = 0x5347, [3] = 0x0201 };

    // The device's timer counts 10 ns; the virtual bus's times are in microseconds.
    private const long TimerCountsPerMicrosecond = 100;

    // CAN timing: the bit rates and time quanta counts behind the protocol values, and the CAN clock
    private const int CanClock = 80_000_000;
    private static readonly int[] ArbitrationRates = { 125_000, 250_000, 500_000, 1_000_000 };
    private static readonly int[] DataRates = { 1_000_000, 2_000_000, 4_000_000, 8_000_000 };
    private static readonly int[] DataQuanta = { 40, 40, 20, 10 };
    private const int ArbitrationQuanta = 40;

    // CanChannelConfiguration data of the default: CAN 2.0, 500K at 80 %, SJW 1; data phase 2M at 80 %, SJW 1
    private static readonly byte[] DefaultChannelConfiguration = { 0x00, 0x08, 2, 1, 0x11, 8 };

    // Protocol frame info bits (extended ID, RTR, BRS, ESI, FDF) and the CANlib message flags for them
    private static readonly int[] FlagOfInfoBit = { 0x4, 0x1, 0x20000, 0x40000, 0x10000 };

    public static SmartGate2Device Instance { get; } = new();

    private readonly byte[] deviceConfiguration = new byte[2], flashDeviceConfiguration = new byte[2];
    private uint rxIdWord = 0x321, txIdWord = 0x123;
    // CanReadConfiguration data of CAN1: channel, mode, arbitration and data phase registers, echo
    private byte[] canConfiguration = new byte[13], flashCanConfiguration;
    private bool running;
    private Action<byte, byte[]>? host;
    private readonly BlockingCollection<VirtualFrame> busFrames = new();

    private SmartGate2Device()
    {
        Configure(DefaultChannelConfiguration);
        flashCanConfiguration = canConfiguration.ToArray();
        new Thread(Listen) { IsBackground = true }.Start();
    }

    /// <summary>Answers a request through reply, the link it came over; later reports go over that link too.</summary>
    public void Process(byte id, byte[] data, Action<byte, byte[]> reply)
    {
        lock (this)
        {
            host = reply;
            try
            {
                Answer(id, data, reply);
            }
            catch (Exception e) when (e is IndexOutOfRangeException or ArgumentException)
            {
                reply(GeneralError, new[] { IncorrectDataLength, id });
            }
        }
    }

    internal void Receive(VirtualFrame frame) => busFrames.Add(frame);

    private void Answer(byte id, byte[] d, Action<byte, byte[]> reply)
    {
        switch (id)
        {
            case ReadSerialNumber: reply(id, SerialNumber); return;
            case ReadHWInfo: reply(id, HardwareInfo); return;
            case ReadSWInfo: reply(id, SoftwareInfo); return;
            case WriteDeviceConfiguration: Array.Copy(d, deviceConfiguration, 2); break;
            case ReadDeviceConfiguration: reply(id, deviceConfiguration.ToArray()); return;
            case SaveDeviceConfiguration: deviceConfiguration.CopyTo(flashDeviceConfiguration, 0); break;
            case LoadDeviceConfiguration: flashDeviceConfiguration.CopyTo(deviceConfiguration, 0); break;
            case DefaultDeviceConfiguration: Array.Clear(deviceConfiguration); break;
            case ReadStatus: reply(id, Status()); return;
            case ReadT1Register: reply(id, BitConverter.GetBytes(Registers.GetValueOrDefault(BitConverter.ToUInt16(d, 1)))); return;
            case ReadT1000Register: reply(id, BitConverter.GetBytes(Registers.GetValueOrDefault(d[0]))); return;
            case ReadSQI: reply(id, new byte[] { 7 }); return;
            case ReadCQI: reply(id, new byte[] { 3, 0, 20, 0 }); return; // insertion loss, return loss
            case DoCableTestT1: reply(id, new byte[2]); return; // Ok, no distance to fault
            case DoCableTestT1000: reply(id, new byte[1]); return; // Ok on all four pairs
            case T1_100TestMode: case T1_1000TestMode: break;
            case CanReadRxID: reply(id, BitConverter.GetBytes(rxIdWord)); return;
            case CanWriteRxID: rxIdWord = BitConverter.ToUInt32(d); break;
            case CanReadTxID: reply(id, BitConverter.GetBytes(txIdWord)); return;
            case CanWriteTxID: txIdWord = BitConverter.ToUInt32(d); break;
            case >= CanChannelConfiguration and <= CanSendMessage: CanChannel(id, d, reply); return;
            case RestartBoot:
                reply(id, Array.Empty<byte>());
                reply(BootUp, Array.Empty<byte>());
                return;
            default: reply(GeneralError, new[] { UnknownMessageID, id }); return;
        }
        reply(id, Array.Empty<byte>());
    }

    private void CanChannel(byte id, byte[] d, Action<byte, byte[]> reply)
    {
        byte channel = (byte)(d[0] & 0x7F);
        if (channel != 0)
        {
            reply(GeneralError, new[] { InvalidChannel, id, channel });
            return;
        }
        bool configures = id is CanChannelConfiguration or CanWriteConfigTimeQuanta or CanLoadConfiguration
            or CanDefaultConfiguration or CanEchoConfiguration;
        if (configures && running || id == CanSendMessage && !running)
        {
            reply(GeneralError, new[] { running ? ChannelIsRunning : ChannelIsNotRunning, id, channel });
            return;
        }
        switch (id)
        {
            case CanChannelConfiguration: Configure(d); break;
            case CanWriteConfigTimeQuanta: WriteTimeQuanta(d); break;
            case CanReadConfiguration: reply(id, canConfiguration.ToArray()); return;
            case CanSaveConfiguration: canConfiguration.CopyTo(flashCanConfiguration, 0); break;
            case CanLoadConfiguration: flashCanConfiguration.CopyTo(canConfiguration, 0); break;
            case CanDefaultConfiguration:
                Configure(DefaultChannelConfiguration);
                canConfiguration[12] = 0;
                break;
            case CanEchoConfiguration: canConfiguration[12] = (byte)(d[1] & 0x03); break;
            case CanStartChannel: running = true; break;
            case CanStopChannel: running = false; break;
            case CanGetTimestamp: reply(id, BitConverter.GetBytes((ulong)(VirtualBus.Now * TimerCountsPerMicrosecond)).Prepend(channel).ToArray()); return;
            case CanSendMessage: SendFrame(d, reply); return;
        }
        if ((d[0] & 0x80) != 0 && id is CanChannelConfiguration or CanWriteConfigTimeQuanta)
            canConfiguration.CopyTo(flashCanConfiguration, 0);
        reply(id, new[] { channel });
    }

    // CanChannelConfiguration: save/channel, mode and arbitration sample point, arbitration bit rate,
    // arbitration SJW, data bit rate and SJW, data sample point. The time quanta follow from them.
    private void Configure(byte[] d)
    {
        int arbitrationRate = d[2] & 0x07, dataRate = (d[4] >> 4) & 0x07;
        (int tseg1, int tseg2, int prescaler) = TimeQuanta(ArbitrationRates[arbitrationRate], ArbitrationQuanta, d[1] & 0x0F);
        (int dataTseg1, int dataTseg2, int dataPrescaler) = TimeQuanta(DataRates[dataRate], DataQuanta[dataRate], d[5] & 0x0F);
        canConfiguration[1] = d[1];
        canConfiguration[2] = (byte)arbitrationRate;
        canConfiguration[3] = (byte)(Register(d[3]) & 0x7F);
        canConfiguration[4] = Register(tseg1);
        canConfiguration[5] = (byte)(Register(tseg2) & 0x7F);
        canConfiguration[6] = Register(prescaler);
        canConfiguration[7] = (byte)((dataRate << 4) | (Register(d[4] & 0x0F) & 0x0F));
        canConfiguration[8] = (byte)(d[5] & 0x0F);
        canConfiguration[9] = (byte)(Register(dataTseg1) & 0x1F);
        canConfiguration[10] = (byte)(Register(dataTseg2) & 0x0F);
        canConfiguration[11] = (byte)(Register(dataPrescaler) & 0x1F);
    }

    // CanWriteConfigTimeQuanta: save/channel, mode, then each register value (one less than the value).
    private void WriteTimeQuanta(byte[] d)
    {
        canConfiguration[1] = (byte)((d[1] & 0xF0) | (canConfiguration[1] & 0x0F));
        canConfiguration[3] = (byte)(d[5] & 0x7F);
        canConfiguration[4] = d[2];
        canConfiguration[5] = (byte)(d[3] & 0x7F);
        canConfiguration[6] = d[4];
        canConfiguration[7] = (byte)((canConfiguration[7] & 0x70) | (d[7] >> 4));
        canConfiguration[9] = (byte)(d[6] & 0x1F);
        canConfiguration[10] = (byte)(d[7] & 0x0F);
        canConfiguration[11] = (byte)(d[8] & 0x1F);
    }

    private static (int, int, int) TimeQuanta(int bitRate, int quanta, int samplePoint)
    {
        int tseg2 = (int)Math.Round(quanta * (1 - (0.6 + 0.025 * samplePoint)));
        return (quanta - tseg2 - 1, tseg2, CanClock / (bitRate * quanta));
    }

    private static byte Register(int value) => (byte)(Math.Max(value, 1) - 1);

    // Status byte 0: legacy mode, packet generator, master, polarity, auto-negotiation done and enabled,
    // 1000 and 100 link up; byte 1: T master, T link up, TX 100 link up.
    private byte[] Status()
    {
        static bool Enabled(byte b, int shift) => ((b >> shift) & 0x03) == 2;
        byte speedMasterAutoNegotiation = deviceConfiguration[0], generatorLegacy = deviceConfiguration[1];
        int status = (Enabled(generatorLegacy, 2) ? 0x80 : 0) | (Enabled(generatorLegacy, 4) ? 0x40 : 0)
            | (Enabled(speedMasterAutoNegotiation, 2) ? 0x20 : 0) | (Enabled(speedMasterAutoNegotiation, 0) ? 0x0C : 0)
            | (((speedMasterAutoNegotiation >> 4) & 0x03) == 1 ? 0x01 : 0x02);
        return new[] { (byte)status, (byte)0x02 };
    }

    private void SendFrame(byte[] d, Action<byte, byte[]> reply)
    {
        byte info = d[1];
        bool extended = (info & 0x01) != 0;
        int canId = extended ? BitConverter.ToInt32(d, 2) : BitConverter.ToUInt16(d, 2);
        int dlcIndex = extended ? 6 : 4;
        byte[] frameData = d.Skip(dlcIndex + 1).Take(d[dlcIndex]).ToArray();
        reply(CanSendMessage, new byte[] { 0 });
        long time = VirtualBus.Now;
        int flags = Enumerable.Range(0, 5).Where(bit => (info >> bit & 1) != 0).Sum(bit => FlagOfInfoBit[bit]);
        if (VirtualBus.Put(null, canId, frameData, flags) == 0)
            reply(CanErrorFrame, BitConverter.GetBytes(time * TimerCountsPerMicrosecond).Prepend(AcknowledgeError).Prepend((byte)0).ToArray());
        else if ((canConfiguration[12] & 0x02) != 0)
            reply(CanSendMessage, Report(info, canId, frameData, time));
    }

    // CanReceivedMessage layout: channel, frame info, timestamp, CAN ID (2 bytes, or 4 when extended), DLC, data
    private static byte[] Report(byte info, int canId, byte[] frameData, long time)
    {
        byte[] id = (info & 0x01) != 0 ? BitConverter.GetBytes(canId) : BitConverter.GetBytes((ushort)canId);
        return new byte[] { 0, info }.Concat(BitConverter.GetBytes(time * TimerCountsPerMicrosecond)).Concat(id)
            .Append((byte)frameData.Length).Concat(frameData).ToArray();
    }

    // The device's own CAN link: requests arrive as frames with the ID of its Tx ID word, first byte the
    // message ID; it answers with frames of its Rx ID word. Other frames are reported while CAN1 runs with RX echo.
    private void Listen()
    {
        foreach (VirtualFrame frame in busFrames.GetConsumingEnumerable())
        {
            lock (this)
            {
                bool extended = (frame.Flags & FlagOfInfoBit[0]) != 0;
                if (frame.Id == (txIdWord & 0x1FFFFFFF) && extended == (txIdWord >> 31 != 0) && frame.Data.Length > 0)
                    Process(frame.Data[0], frame.Data[1..], SendOnBus);
                else if (running && (canConfiguration[12] & 0x01) != 0)
                {
                    byte info = (byte)Enumerable.Range(0, 5).Where(bit => (frame.Flags & FlagOfInfoBit[bit]) != 0).Sum(bit => 1 << bit);
                    host?.Invoke(CanReceivedMessage, Report(info, frame.Id, frame.Data, frame.Time));
                }
            }
        }
    }

    private void SendOnBus(byte id, byte[] data)
    {
        int flags = (rxIdWord >> 31 != 0 ? FlagOfInfoBit[0] : 0) | ((rxIdWord >> 30 & 1) != 0 ? FlagOfInfoBit[4] : 0);
        VirtualBus.Put(null, (int)(rxIdWord & 0x1FFFFFFF), data.Prepend(id).ToArray(), flags);
    }
}
