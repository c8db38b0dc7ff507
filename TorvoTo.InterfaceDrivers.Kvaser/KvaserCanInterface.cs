/*
 * Drives one Kvaser CAN or CAN FD channel through Canlib with two handles: a transmit handle that
 * Open opens and Connect configures and puts on the bus, and a receive handle that the background
 * listener thread opens itself. Calls go Open, Connect, TransmitFrame as needed, then Disconnect
 * and Close. Connect starts the listener and blocks on eventWaitHandle until the listener reports
 * it is reading or the thread wrapper flags a failure. Received frames are built from the raw
 * Canlib flags and raised through FrameReceived, and read errors go to ReadError.
 */
using Kvaser.CanLib;
using TorvoTo.InterfaceDrivers.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;
namespace TorvoTo.InterfaceDrivers.Kvaser
{
    public class KvaserCanInterface : IInterface
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region Fields and Properties


        //Rx
        private Thread _rxThread;

        //fixed size of buffer
        private const int DataLength = 64;

        //accuracy of timestamps depends on using cycle of the hardware timer on the CAN chip
        private const int TimestampAccuracy = 1; //ms

        //rx thread control
        private CancellationTokenSource _rxCancelTokenSource;
        /// <summary>
        /// This holds the current source's token; StartListener replaces the source and the token
        /// together, so a new listener never sees a cancellation meant for the previous one.
        /// </summary>
        private CancellationToken _rxCancelToken;

        /// <summary>
        ///     Event that is raised when interface receives a frame.
        /// </summary>
        public event FrameReceivedDelegate FrameReceived;

        //receive and transmit handles for bus interface
        private int rxHandle = -1, txHandle = -1;

        public bool IsConnected { get; private set; }

        public string Name { get; private set; }

        public int ChannelID { get; private set; }

        public long SerialNumber { get; private set; }

        private InterfaceConfigBase configuration;

        /// <summary>
        /// The setter refuses changes while connected; Open, Connect and Listener choose classic or
        /// FD behaviour by whether this value is a CanFDInterfaceConfig.
        /// </summary>
        public InterfaceConfigBase Configuration
        {
            get { return configuration; }
            set
            {
                if (IsConnected)
                    throw new KvaserException("Can't change configuration while connected.", this);

                configuration = value;
            }
        }

        public List<InterfaceError> IgnoredReadErrors { get; set; }

        /// <summary>
        /// These typed views read configuration through 'as', so each is null when the stored
        /// configuration is not of that type; their setters replace configuration outright.
        /// </summary>
        private CanInterfaceConfig CanConfig
        {
            get { return configuration as CanInterfaceConfig; }
            set { configuration = value; }
        }

        private CanFDInterfaceConfig CanFDConfig
        {
            get { return configuration as CanFDInterfaceConfig; }
            set { configuration = value; }
        }

        /// <summary>
        /// eventWaitHandle is the auto-reset handshake between Connect and the listener thread: the
        /// listener sets it once its receive handle is on the bus, or the StartListener wrapper
        /// sets it after a failure.
        /// </summary>
        private readonly EventWaitHandle eventWaitHandle;
        private readonly EventWaitHandle _listenerDeadHandle;
        private readonly EventWaitHandle clearCount = new EventWaitHandle(false, EventResetMode.AutoReset);

        private int _counter;
        public KvaserSystemConfig SystemConfiguration { get; set; } = new KvaserSystemConfig();
        #endregion Fields and Properties

        public bool IsOpen { get; private set; }

        private bool forcedTermination = false;

        private bool listenerFailed = false;

        public Action<InterfaceError> ReadError;

        public static KvaserInterfaceFactory Factory = new KvaserInterfaceFactory();

        /// <param name="name">The name under which KvaserCanInterface is stored in the KvaserInterfaceFactory.</param>
        /// <param name="index">Index of the device</param>
        /// <param name="serialNumber">Serial number of the device</param>
        private KvaserCanInterface(string name, int index, long serialNumber)
        {
            // Starts with a classic CanInterfaceConfig and a listener thread that is not started
            // here; StartListener replaces that thread before use, and TerminateListener sees the
            // unstarted one as not alive and returns at once.
            Canlib.canInitializeLibrary();
            Name = name;
            ChannelID = index;
            SerialNumber = serialNumber;
            IgnoredReadErrors = new List<InterfaceError>();
            configuration = new CanInterfaceConfig();
            eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            _rxCancelTokenSource = new CancellationTokenSource();
            _rxCancelToken = _rxCancelTokenSource.Token;
            _rxThread = new Thread(Listener)
            {
                IsBackground = true
            };
            _listenerDeadHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        /// <summary>
        /// Rejects channel ids outside 0 to NumberOfChannels-1, a count that is queried from Canlib
        /// at call time; for example, with 2 channels only ids 0 and 1 succeed.
        /// </summary>
        public static KvaserCanInterface Create(string name, int id, long serialNumber)
        {
            if (id < KvaserInterfaceFactory.NumberOfChannels && id >= 0)
                return new KvaserCanInterface(name, id, serialNumber);
            else
                throw new KvaserException($"Can't create interface. Inavlid channael id: {id}.");
        }

        #region Helpers

        /// <summary>
        /// Known rates become Canlib's predefined constants, such as 250000 to canBITRATE_250K; any
        /// other value, such as 20000, is returned unchanged and reaches canSetBusParams as a raw
        /// bit rate.
        /// </summary>
        public int TranslateBaudRateToKvaserEnum(int bitrate)
        {
            switch (bitrate)
            {
                case 10000:
                    return Canlib.canBITRATE_10K;
                case 83000:
                    return Canlib.canBITRATE_83K;
                case 62000:
                    return Canlib.canBITRATE_62K;
                case 100000:
                    return Canlib.canBITRATE_100K;
                case 125000:
                    return Canlib.canBITRATE_125K;
                case 250000:
                    return Canlib.canBITRATE_250K;
                case 500000:
                    return Canlib.canBITRATE_500K;
                case 1000000:
                    return Canlib.canBITRATE_1M;
                default:
                    return bitrate;
            }
        }

        /// <summary>
        /// Used for the FD data phase: 2000000 maps to the 2 Mbit/s constant with an 80% sample
        /// point, 8000000 to one with 60%, and unlisted rates pass through unchanged.
        /// </summary>
        public int TranslateFdBaudRateToKvaserEnum(int bitrate)
        {
            switch (bitrate)
            {
                case 500000:
                    return Canlib.canFD_BITRATE_500K_80P;
                case 1000000:
                    return Canlib.canFD_BITRATE_1M_80P;
                case 2000000:
                    return Canlib.canFD_BITRATE_2M_80P;
                case 4000000:
                    return Canlib.canFD_BITRATE_4M_80P;
                case 8000000:
                    return Canlib.canFD_BITRATE_8M_60P;
                default:
                    return bitrate;
            }
        }


        #endregion

        #region Open/Close/Connect/Diconnect methods

        /// <summary>
        /// A non-negative txHandle means the channel is already open, so a second call returns
        /// ÏnterfaceAlreadyOpened and leaves the existing handle untouched.
        /// </summary>
        public InterfaceResult Open()
        {
            logger.Info("Interface: " + ToString() + "(Trying to open)");

            if (txHandle < 0)
            {
                int flags = Canlib.canOPEN_ACCEPT_VIRTUAL;

                // FD configurations open the channel in ISO or non-ISO CAN FD mode, while classic
                // configurations add no mode flag.
                flags |= (configuration is CanFDInterfaceConfig)
                    ? (CanFDConfig.FDType == FDType.ISO ? Canlib.canOPEN_CAN_FD : Canlib.canOPEN_CAN_FD_NONISO)
                    : 0;

                txHandle = Canlib.canOpenChannel(ChannelID, flags);

                if (txHandle < 0)
                {
                    logger.Debug("Interface: " + ToString() + " Open failed when trying to obtain handle");
                    return InterfaceResult.Internal3rdPartyDriverError;
                }
                if (configuration.SilentMode)
                {
                    // Silent mode makes the controller listen without transmitting. If it cannot
                    // be set, the handle is closed and reset to -1 so that Open can be called
                    // again.
                    Canlib.canStatus result = Canlib.canSetBusOutputControl(txHandle, Canlib.canDRIVER_SILENT);
                    if (result < 0)
                    {
                        Canlib.canClose(txHandle);
                        txHandle = -1;
                        logger.Error("Interface: " + ToString() + " Open failed when trying to set SilentMode");
                        return result.ResultTranslator();
                    }
                }

            }
            else
            {
                logger.Error($"Interface: {ToString()} Open failed InterfaceResult: {InterfaceResult.ÏnterfaceAlreadyOpened}");
                return InterfaceResult.ÏnterfaceAlreadyOpened;
            }
            IsOpen = true;
            logger.Info("Interface: " + ToString() + "(Opened)");
            return InterfaceResult.OK;
        }

        /// <summary>
        /// Requires Open first. It sets the nominal bus parameters, the USB throttle if one is
        /// given, and for FD configurations the data-phase parameters, then puts the transmit
        /// handle on the bus and starts the listener. A failure in any step except the throttle
        /// returns its translated status before bus-on.
        /// </summary>
        public InterfaceResult Connect()
        {
            logger.Info("Interface: " + ToString() + "(Trying to connect)");
            if (txHandle >= 0)
            {
                // CanConfig comes through 'as', so the nominal parameters are read only when the
                // configuration is a CanInterfaceConfig.
                Canlib.canStatus result = Canlib.canSetBusParams(txHandle, TranslateBaudRateToKvaserEnum(CanConfig.BaudRate), CanConfig.Tseg1, CanConfig.Tseg2, CanConfig.SynchronizationJumpWidth, CanConfig.NoSamp);
                if (result < 0)
                {
                    logger.Error($"Interface: {ToString()} Connect failed when setting can parameters ({result})");
                    return result.ResultTranslator();
                }
                // The lifted comparison is false when SystemConfiguration is null, and a negative
                // value skips the throttle; a failed throttle call is only logged, and connecting
                // continues.
                if (SystemConfiguration?.UsbThrottle >= 0)
                {
                    object throttle = (uint)SystemConfiguration.UsbThrottle;
                    result = Canlib.canIoCtl(txHandle, Canlib.canIOCTL_SET_USB_THROTTLE, ref throttle);
                    if (result < 0)
                    {
                        logger.Error($"Interface: {ToString()} canIoCtl-USB Throttle ({result})");
                    }
                }


                if (configuration is CanFDInterfaceConfig)
                {
                    result = Canlib.canSetBusParamsFd(txHandle, TranslateFdBaudRateToKvaserEnum(CanFDConfig.DataPhaseBaudRate), CanFDConfig.Tseg1_FD, CanFDConfig.Tseg2_FD, CanFDConfig.SynchronizationJumpWidth_FD);
                    if (result < 0)
                    {
                        logger.Error($"Interface: {ToString()} Connect failed when setting can fd parameters ({result})");
                        return result.ResultTranslator();
                    }
                }

                result = Canlib.canBusOn(txHandle);
                if (result < 0)
                {
                    logger.Error($"Connecting to bus failed. {result}");
                    return result.ResultTranslator();
                }
                // IsConnected must be true before the listener starts, because Listener checks it
                // and throws otherwise.
                IsConnected = true;
                try
                {
                    StartListener();
                }
                catch (System.Threading.ThreadStateException)
                {
                    throw new KvaserException("Failed to start listener thread.");
                }
                _counter = 0;
                // Blocks until the listener signals that its receive handle is on the bus, or
                // until the StartListener wrapper signals that the listener threw.
                eventWaitHandle.WaitOne();
                eventWaitHandle.Reset();
                // The wrapper writes listenerFailed before it sets the handle, so the flag is
                // already true here when the listener failed; the transmit handle is then taken
                // off the bus but stays open.
                if (listenerFailed)
                {
                    Canlib.canBusOff(txHandle);
                    IsConnected = false;
                    return InterfaceResult.Internal3rdPartyDriverError;
                }
            }
            else
            {
                logger.Error($"Interface.", this);
                return InterfaceResult.InterfaceNotOpened;
            }

            logger.Info("Interface: " + ToString() + "(Connected)");
            return InterfaceResult.OK;
        }

        /// <summary>
        /// Stops the listener first, then takes the transmit handle off the bus. A bus-off failure
        /// is only logged; the method still returns OK and leaves the handle open for Close.
        /// </summary>
        public InterfaceResult Disconnect()
        {
            logger.Info("Interface: " + ToString() + "(Trying to disconnect)");
            if (IsConnected != true)
            {
                logger.Error($"Not connected.(While trying to disconnect.)", this);
                return InterfaceResult.InterfaceNotConnected;
            }
            TerminateListener();
            Canlib.canStatus result = Canlib.canBusOff(txHandle);
            if (result < 0)
            {
                logger.Info($"Interface: {ToString()} Disconecting failed. {result}");
            }
            IsConnected = false;
            logger.Info("Interface: " + ToString() + "(Disconnected)");
            return InterfaceResult.OK;
        }

        /// <summary>
        /// Closes only the transmit handle. If Canlib fails, txHandle stays set, so Close can be
        /// called again.
        /// </summary>
        public InterfaceResult Close()
        {
            logger.Info("Interface: " + ToString() + "(Trying to close)");
            if (txHandle < 0)
            {
                logger.Error($"Connection is not opened.");
                return InterfaceResult.InterfaceNotOpened;
            }
            Canlib.canStatus result = Canlib.canClose(txHandle);
            if (result < 0)
            {
                logger.Error($"Can't close connection. {result}");
                return result.ResultTranslator();
            }
            txHandle = -1;
            IsOpen = false;
            logger.Info("Interface: " + ToString() + "(Closed)");
            return InterfaceResult.OK;
        }
        #endregion

        #region Transmit methods

        /// <summary>
        /// Waits up to CanConfig.WriteTimeout for frames queued on the transmit handle to be sent,
        /// and logs Canlib's error text on failure.
        /// </summary>
        public InterfaceResult TransmitWriteSync()
        {
            Canlib.canStatus stat = Canlib.canWriteSync(txHandle, CanConfig.WriteTimeout);
            if (stat < 0)
            {
                string text;
                Canlib.canGetErrorText(stat, out text);
                logger.Error("canWriteSync(): " + text);
            }
            return stat.ResultTranslator();
        }

        /// <summary>
        /// A write failure throws rather than returning a result. On success, the frame is either
        /// waited on through TransmitWriteSync or, with ignoreWriteSync, reported as queued.
        /// </summary>
        public InterfaceResult TransmitFrame(FrameBase frame, bool ignoreWriteSync = false)
        {
            // CanFDFrame instances get the FD flag set, and any other frame is treated as a
            // classic CanFrame.
            Canlib.canStatus result = Canlib.canWrite(
                        txHandle,
                        frame.Identifier,
                        frame.Data,
                        frame.FrameLength,
                        frame is CanFDFrame ? (frame as CanFDFrame).GetKvaserFlags() : (frame as CanFrame).GetKvaserFlags());
            if (result < 0)
            {
                string text;
                Canlib.canGetErrorText(result, out text);
                throw new KvaserException("(Write failed: " + text + ")");
            }
            if (!ignoreWriteSync)
            {
                return TransmitWriteSync();
            }
            else
                return result.ResultTranslator();
        }

        #endregion

        /// <summary>
        /// Runs on the listener thread. It opens its own receive handle on the same channel in the
        /// same FD mode as Open, puts it on the bus, signals Connect, then reads until the token is
        /// cancelled. Exceptions thrown before signalling end the thread through the StartListener
        /// wrapper.
        /// </summary>
        private void Listener()
        {
            if (txHandle >= 0 && IsConnected)
            {
                logger.Info("Interface: " + ToString() + "(Start listening)");
                rxHandle = Canlib.canOpenChannel(ChannelID, ((configuration is CanFDInterfaceConfig) ? Canlib.canOPEN_ACCEPT_VIRTUAL | (CanFDConfig.FDType == FDType.ISO ? Canlib.canOPEN_CAN_FD : Canlib.canOPEN_CAN_FD_NONISO) : Canlib.canOPEN_ACCEPT_VIRTUAL));

                if (rxHandle < 0)
                {
                    throw new KvaserException("Pooling data failed", this);
                }

                Canlib.canStatus result = Canlib.canBusOn(rxHandle);
                if (result < 0)
                {
                    Canlib.canClose(rxHandle);
                    rxHandle = -1;
                    throw new KvaserException("Pooling data failed.(Can't connect to bus.)", (InterfaceError)result, this);
                }

                // With TxEcho off, local echo is turned off on the receive handle, so frames sent
                // through the transmit handle are not delivered back to this listener. If that
                // fails, the receive handle is taken off the bus and closed, and any bus-off error
                // becomes the inner exception.
                if (!CanConfig.TxEcho)
                {
                    Object txEcho = 0U;
                    result = Canlib.canIoCtl(rxHandle, Canlib.canIOCTL_SET_LOCAL_TXECHO, ref txEcho);
                    if (result < 0)
                    {
                        Canlib.canStatus statOff = Canlib.canBusOff(rxHandle);
                        Canlib.canClose(rxHandle);
                        rxHandle = -1;
                        throw new KvaserException("Setting TX echo off failed.", (InterfaceError)result, this, statOff < 0 ? new KvaserException("Exception while disconnecting bus on RX channel.", (InterfaceError)statOff, this) : null);
                    }
                }

                Object timerScale = 1U;
                Canlib.canIoCtl(rxHandle, Canlib.canIOCTL_SET_TIMER_SCALE, ref timerScale);
                // Signalled only after the receive handle is fully set up, so Connect returns only
                // once frames can be received.
                eventWaitHandle.Set();

                while (!_rxCancelToken.IsCancellationRequested)
                {
                    try
                    {
                        // Each read gets a fresh 64-byte buffer, enough for the longest CAN FD
                        // payload; the frame gets a copy trimmed to dlc bytes, for example dlc 3
                        // gives a 3-element data array.
                        byte[] buffer = new byte[DataLength];
                        int id, dlc, flags;
                        long time;



                        // Waits at most 50 ms, so the cancellation token is checked again even on
                        // a silent bus.
                        if ((result = Canlib.canReadWait(rxHandle, out id, buffer, out dlc, out flags, out time, 50)) >= 0)
                        {
                            byte[] data = new byte[dlc];
                            Array.Copy(buffer, 0, data, 0, dlc);
                            FrameBase receivedFrame;

                            // The FDF bit of the received flags decides whether a CanFDFrame or a
                            // CanFrame is built.
                            if (((Helper.Flags)flags).HasFlag(Helper.Flags.FDF))
                            {
                                receivedFrame = new CanFDFrame(id, data, time);
                                (receivedFrame as CanFDFrame).ResolveKvaserFlags(flags);
                            }
                            else
                            {
                                receivedFrame = new CanFrame(id, data, time);
                                (receivedFrame as CanFrame).ResolveKvaserFlags(flags);
                            }


                            // A throwing FrameReceived handler is logged, and reading continues.
                            try
                            {
                                FrameReceived?.Invoke(receivedFrame);
                            }
                            catch (Exception e)
                            {
                                logger.Error(e, $"Interface: {ToString()} FrameReceived handler failed");
                            }
                        }
                        else
                        {
                            // Negative statuses, including the one from a wait that ended with no
                            // frame, go to ReadError unless their code is in IgnoredReadErrors.
                            if (!IgnoredReadErrors.Contains((InterfaceError)result))
                                ReadError?.Invoke((InterfaceError)result);
                        }

                    }
                    catch (Exception e)
                    {
                        logger.Error(e, $"Interface: {ToString()} Reading failed, stopping the listener");
                        // Any other exception, including one thrown by a ReadError handler,
                        // cancels the token and so ends the loop.
                        _rxCancelTokenSource.Cancel();
                    }
                }
                // A forced termination leaves the receive handle as it is; otherwise the handle is
                // taken off the bus and closed here, and rxHandle is reset to -1.
                if (!forcedTermination)
                {
                    result = Canlib.canBusOff(rxHandle);
                    Canlib.canClose(rxHandle);
                    rxHandle = -1;
                    if (result < 0)
                    {
                        logger.Error($"Interface: {ToString()} Exception while disconnecting bus on RX cahnnel. ({result})");
                    }
                }

            }
            else
            {
                // Reached when Connect's preconditions no longer hold. The exception thrown here
                // ends the thread through the StartListener wrapper, which flags the failure for
                // Connect.
                _rxCancelTokenSource.Cancel();
                rxHandle = -1;
                if (txHandle < 0)
                    throw new KvaserException("Connection is not opened.", this);

                if (IsConnected != true)
                    throw new KvaserException("Not connected.", this);
            }
            logger.Info("Interface: " + ToString() + " (Stoped listening)");
            // Every exit of the listener that gets this far clears IsConnected, even when
            // Disconnect was not called.
            IsConnected = false;
        }

        /// <summary>
        /// Cancels the token, then gives the thread up to 2 seconds to leave its loop before
        /// aborting it; forced decides whether Listener closes the receive handle on exit.
        /// </summary>
        public void TerminateListener(bool forced = false)
        {
            forcedTermination = forced;
            _rxCancelTokenSource.Cancel();

            if (!_rxThread.IsAlive)
                return;
            else
                _rxThread.Join(TimeSpan.FromSeconds(2));

            if (!_rxThread.IsAlive)
                return;
            else
                _rxThread.Abort();
        }

        /// <summary>
        /// Each call creates a new thread and a new cancellation source, because a Thread cannot be
        /// restarted and the previous source may already be cancelled. The source is replaced
        /// before Start so that the thread reads the new token, and listenerFailed is cleared so
        /// that Connect sees only this attempt's outcome.
        /// </summary>
        public void StartListener()
        {
            listenerFailed = false;
            _rxThread = new Thread(() =>
            {
                try
                {
                    Listener();
                }
                catch (KvaserException)
                {
                    // Thrown before the listener signalled; the exception has logged itself.
                    listenerFailed = true;
                    eventWaitHandle.Set();
                }
            })
            {
                IsBackground = true
            };
            _rxCancelTokenSource = new CancellationTokenSource();
            _rxCancelToken = _rxCancelTokenSource.Token;
            _rxThread.Start();
        }

        /// <summary>
        /// Used as the interface description in log lines and in KvaserException messages.
        /// </summary>
        public override string ToString()
        {
            return $"Name: {Name}, Index: {ChannelID}, S/N: {SerialNumber}";
        }
    }
}
