using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;

namespace SmartGate2.Tests;

public class EnumHelperTests
{
    [Fact]
    public void DefaultValueComesFromTheAttributeElseFromTheType()
    {
        Assert.Equal(RS232BaudRate.RS232_115200, EnumUtils.GetDefaultValue<RS232BaudRate>());
        Assert.Equal(default(SamplePoint), EnumUtils.GetDefaultValue<SamplePoint>());
    }

    [Fact]
    public void ExternalUsageValuesLeaveOutInternalOnes()
    {
        Assert.Equal(new Enum[] { InterfaceType.RS232, InterfaceType.CAN }, EnumUtils.GetExternalUsageValues(typeof(InterfaceType)).Cast<Enum>());
        Assert.Throws<InvalidOperationException>(() => EnumUtils.GetExternalUsageValues(typeof(int)));
    }

    [Fact]
    public void NamesAreDisplayNamesElseTheValueNames()
    {
        Assert.Equal(new[] { new KeyValuePair<string, Enum>("CAN 2.0B", CanProtocolType.CAN), new("CAN FD", CanProtocolType.ISOCANFD) },
            Extensions.GetNamesValues(typeof(CanProtocolType)));
        Assert.Equal(new[] { new KeyValuePair<string, Enum>("CAN1", CanChannelID.CAN1) }, Extensions.GetNamesValues(typeof(CanChannelID)));
        Assert.Equal("62,5%", SamplePoint.Percent62_5.GetDisplayName());
        Assert.Equal("OpenCircuit", CableTestResult.OpenCircuit.GetDisplayName());
    }

    [Fact]
    public void ProtocolValuesConvertBothWaysAndAnUnknownOneGivesTheDefault()
    {
        Assert.Equal(2, CanDataBaudRate.CAN_4M.ConvertToProtocolValue());
        Assert.Equal(CanDataBaudRate.CAN_4M, ((byte)2).ConvertFromProtocolValue<CanDataBaudRate>());
        Assert.Equal(EnumUtils.GetDefaultValue<CanArbitrationBaudRate>(), ((byte)9).ConvertFromProtocolValue<CanArbitrationBaudRate>());
    }
}
