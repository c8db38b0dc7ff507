// Stand-in for Kvaser's CANlib .NET wrapper (Kvaser.CanLib) and its driver, which need Kvaser hardware.
// A virtual adapter: two channels on one virtual CAN bus, with only the members that
// TorvoTo.InterfaceDrivers.Kvaser calls. The SmartGate2 stand-in is a node of the same bus.
using System.Collections.Concurrent;
using System.Diagnostics;
using SmartGate2Stub;

namespace Kvaser.CanLib;

public static class Canlib
{
    public enum canStatus
    {
        canOK = 0,
        canERR_PARAM = -1,
        canERR_NOMSG = -2,
        canERR_NOTFOUND = -3,
        canERR_INVHANDLE = -10,
    }

    public const int canBITRATE_1M = -1, canBITRATE_500K = -2, canBITRATE_250K = -3, canBITRATE_125K = -4,
        canBITRATE_100K = -5, canBITRATE_83K = -6, canBITRATE_62K = -7, canBITRATE_50K = -8, canBITRATE_10K = -9;
    public const int canFD_BITRATE_500K_80P = -101, canFD_BITRATE_1M_80P = -102, canFD_BITRATE_2M_80P = -103,
        canFD_BITRATE_4M_80P = -104, canFD_BITRATE_8M_60P = -105;
    public const int canCHANNELDATA_CHANNEL_NAME = 1, canCHANNELDATA_CARD_SERIAL_NO = 2;
    public const int canDRIVER_SILENT = 1;
    public const int canIOCTL_SET_LOCAL_TXECHO = 1, canIOCTL_SET_TIMER_SCALE = 2, canIOCTL_SET_USB_THROTTLE = 3;
    public const int canOPEN_ACCEPT_VIRTUAL = 0x1, canOPEN_CAN_FD = 0x2, canOPEN_CAN_FD_NONISO = 0x4;

    private const int ChannelCount = 2;
    private const long CardSerialNumber = 10001;

    internal sealed class Handle
    {
        public int Channel, Flags, DriverType;
        public bool BusOn;
        public int[] BusParams = Array.Empty<int>(), BusParamsFd = Array.Empty<int>();
        public readonly ConcurrentDictionary<int, object> IoCtl = new();
        public readonly BlockingCollection<VirtualFrame> Received = new();

        public bool Silent => DriverType == canDRIVER_SILENT;
        public bool TxEcho => !IoCtl.TryGetValue(canIOCTL_SET_LOCAL_TXECHO, out var echo) || Convert.ToUInt32(echo) != 0;
        // Microseconds per tick of the times that canReadWait gives.
        public long TimerScale => IoCtl.TryGetValue(canIOCTL_SET_TIMER_SCALE, out var scale) ? Convert.ToInt64(scale) : 1000;
    }

    /// <summary>
    /// Does nothing in this stub, whereas CANlib's canInitializeLibrary initializes the driver and
    /// must come before any other call.
    /// </summary>
    public static void canInitializeLibrary() { }

    public static void canUnloadLibrary() { }

    public static canStatus canGetNumberOfChannels(out int channelCount)
    {
        // Always two channels here, unlike CANlib, which counts the channels actually present.
        channelCount = ChannelCount;
        return canStatus.canOK;
    }

    public static canStatus canGetChannelData(int channel, int item, out object? buffer)
    {
        buffer = null;
        if (channel < 0 || channel >= ChannelCount)
            return canStatus.canERR_NOTFOUND;
        if (item == canCHANNELDATA_CHANNEL_NAME)
            buffer = $"Virtual CAN channel {channel}";
        else if (item == canCHANNELDATA_CARD_SERIAL_NO)
            buffer = CardSerialNumber;
        else
            return canStatus.canERR_PARAM;
        return canStatus.canOK;
    }

    public static int canOpenChannel(int channel, int flags)
    {
        if (channel < 0 || channel >= ChannelCount)
            return (int)canStatus.canERR_NOTFOUND;
        // The flags are stored but never checked, so virtual channels open without
        // canOPEN_ACCEPT_VIRTUAL, which CANlib requires before it opens a virtual channel.
        return VirtualBus.Open(new Handle { Channel = channel, Flags = flags });
    }

    public static canStatus canClose(int handle)
        => VirtualBus.Close(handle) ? canStatus.canOK : canStatus.canERR_INVHANDLE;

    public static canStatus canSetBusParams(int handle, int freq, int tseg1, int tseg2, int sjw, int noSamp)
        => With(handle, h => h.BusParams = new[] { freq, tseg1, tseg2, sjw, noSamp });

    public static canStatus canSetBusParamsFd(int handle, int freqBrs, int tseg1Brs, int tseg2Brs, int sjwBrs)
        => With(handle, h => h.BusParamsFd = new[] { freqBrs, tseg1Brs, tseg2Brs, sjwBrs });

    public static canStatus canSetBusOutputControl(int handle, int driverType)
        => With(handle, h => h.DriverType = driverType);

    public static canStatus canIoCtl(int handle, int func, ref object buffer)
    {
        object value = buffer;
        return With(handle, h => h.IoCtl[func] = value);
    }

    public static canStatus canBusOn(int handle) => With(handle, h => h.BusOn = true);

    public static canStatus canBusOff(int handle) => With(handle, h => h.BusOn = false);

    public static canStatus canWrite(int handle, int id, byte[] msg, int dlc, int flag)
    {
        Handle? h = VirtualBus.Find(handle);
        if (h == null || !h.BusOn)
            return canStatus.canERR_INVHANDLE;
        if (!h.Silent)
            VirtualBus.Put(h, id, msg.Take(dlc).ToArray(), flag);
        return canStatus.canOK;
    }

    /// <summary>
    /// Returns at once and ignores the timeout, unlike CANlib, which waits until the queued frames
    /// are sent or the timeout passes.
    /// </summary>
    public static canStatus canWriteSync(int handle, long timeout) => canStatus.canOK;

    public static canStatus canReadWait(int handle, out int id, byte[] msg, out int dlc, out int flag, out long time, long timeout)
    {
        id = dlc = flag = 0;
        time = 0;
        Handle? h = VirtualBus.Find(handle);
        if (h == null)
            return canStatus.canERR_INVHANDLE;
        if (!h.Received.TryTake(out VirtualFrame? frame, TimeSpan.FromMilliseconds(timeout)))
            return canStatus.canERR_NOMSG;
        id = frame.Id;
        flag = frame.Flags;
        dlc = Math.Min(frame.Data.Length, msg.Length);
        Array.Copy(frame.Data, msg, dlc);
        time = frame.Time / h.TimerScale;
        return canStatus.canOK;
    }

    public static canStatus canGetErrorText(canStatus err, out string msg)
    {
        // Gives the status name and number rather than CANlib's descriptive error text.
        msg = $"{err} ({(int)err})";
        return canStatus.canOK;
    }

    private static canStatus With(int handle, Action<Handle> action)
    {
        Handle? h = VirtualBus.Find(handle);
        if (h == null)
            return canStatus.canERR_INVHANDLE;
        action(h);
        return canStatus.canOK;
    }
}

/// <summary>A frame on the virtual bus; Time is in microseconds since the bus started.</summary>
internal sealed record VirtualFrame(int Id, byte[] Data, int Flags, long Time);

/// <summary>The one virtual CAN bus: the open handles of both channels, and the SmartGate2 stand-in.</summary>
internal static class VirtualBus
{
    private static readonly Stopwatch clock = Stopwatch.StartNew();
    private static readonly Dictionary<int, Canlib.Handle> handles = new();
    private static int nextHandle;

    public static long Now => clock.Elapsed.Ticks / TimeSpan.TicksPerMicrosecond;

    public static int Open(Canlib.Handle handle)
    {
        lock (handles)
        {
            handles[nextHandle] = handle;
            return nextHandle++;
        }
    }

    public static bool Close(int handle)
    {
        lock (handles)
            return handles.Remove(handle);
    }

    public static Canlib.Handle? Find(int handle)
    {
        lock (handles)
            return handles.GetValueOrDefault(handle);
    }

    /// <summary>
    /// Delivers a frame from a handle, or from the device when sender is null, to every other bus-on handle
    /// (to those of the sender's own channel only while their local TX echo is on) and to the device.
    /// Gives the number of nodes that acknowledged it.
    /// </summary>
    public static int Put(Canlib.Handle? sender, int id, byte[] data, int flags)
    {
        var frame = new VirtualFrame(id, data, flags, Now);
        int acknowledged = 0;
        lock (handles)
        {
            foreach (Canlib.Handle h in handles.Values)
            {
                if (h == sender || !h.BusOn || (sender != null && h.Channel == sender.Channel && !h.TxEcho))
                    continue;
                h.Received.Add(frame);
                if (!h.Silent)
                    acknowledged++;
            }
        }
        if (sender != null)
        {
            SmartGate2Device.Instance.Receive(frame);
            acknowledged++;
        }
        return acknowledged;
    }
}
