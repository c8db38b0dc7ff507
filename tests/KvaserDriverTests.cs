using System.Collections.Concurrent;
using System.Reflection;
using Kvaser.CanLib;
using TorvoTo.InterfaceDrivers.Common;
using TorvoTo.InterfaceDrivers.Kvaser;

namespace SmartGate2.Tests;

public class KvaserDriverTests
{
    [Fact]
    public void FrameTransmittedOnChannel0ArrivesResolvedOnChannel1()
    {
        List<IInterface> channels = new KvaserInterfaceFactory().GetInterfaces().ToList();
        Assert.Equal(new[] { 0, 1 }, channels.Select(c => c.ChannelID));
        var received = new BlockingCollection<FrameBase>();
        channels[1].FrameReceived += received.Add;
        foreach (IInterface channel in channels)
        {
            channel.Configuration = new CanFDInterfaceConfig { DataPhaseBaudRate = 2_000_000 };
            Assert.Equal(InterfaceResult.OK, channel.Open());
            Assert.Equal(InterfaceResult.OK, channel.Connect());
        }
        byte[] fdData = Enumerable.Range(1, 12).Select(i => (byte)(i * 3)).ToArray();

        channels[0].TransmitFrame(new CanFrame(0x1ABCDEF, new byte[] { 1, 2, 3 }, 0) { IsExtended = true });
        channels[0].TransmitFrame(new CanFDFrame(0x55, fdData, 0) { BitRateSwitch = true });

        Assert.True(received.TryTake(out FrameBase? first, 2000));
        CanFrame classic = Assert.IsType<CanFrame>(first);
        Assert.Equal((0x1ABCDEF, true, false), (classic.Identifier, classic.IsExtended, classic.IsRemote));
        Assert.Equal(new byte[] { 1, 2, 3 }, classic.Data);
        Assert.True(received.TryTake(out FrameBase? second, 2000));
        CanFDFrame fd = Assert.IsType<CanFDFrame>(second);
        Assert.Equal((0x55, false, true), (fd.Identifier, fd.IsExtended, fd.BitRateSwitch));
        Assert.Equal(fdData, fd.Data);
        // The listener's receive handles: each is closed when its channel disconnects.
        var rxHandles = channels.Select(c => (int)typeof(KvaserCanInterface).GetField("rxHandle", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(c)!).ToList();
        foreach (IInterface channel in channels)
        {
            Assert.Equal(InterfaceResult.OK, channel.Disconnect());
            Assert.Equal(InterfaceResult.OK, channel.Close());
        }
        Assert.All(rxHandles, handle => Assert.Equal(Canlib.canStatus.canERR_INVHANDLE, Canlib.canClose(handle)));
    }

    [Fact]
    public void OpenTwiceOrStepsOutOfOrderAreRefused()
    {
        IInterface channel = new KvaserInterfaceFactory().GetInterfaces().First();

        Assert.Equal(InterfaceResult.InterfaceNotOpened, channel.Connect());
        Assert.Equal(InterfaceResult.OK, channel.Open());
        Assert.Equal(InterfaceResult.ÏnterfaceAlreadyOpened, channel.Open());
        Assert.Equal(InterfaceResult.InterfaceNotConnected, channel.Disconnect());
        Assert.Equal(InterfaceResult.OK, channel.Close());
        Assert.Equal(InterfaceResult.InterfaceNotOpened, channel.Close());
    }
}
