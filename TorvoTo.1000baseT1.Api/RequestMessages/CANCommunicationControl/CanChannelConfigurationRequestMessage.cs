/*
 * Builds the six-byte payload of the CAN channel configuration request. Each field is OR-ed into
 * its byte, either at a fixed bit position or through ShiftWithMask with one of the mask
 * constants. The sample points and baud rates go through ConvertToProtocolValue first. In the
 * returned array the bytes are: save and channel, protocol/flags/arbitration sample point,
 * arbitration baud rate, arbitration SJW, data baud rate with data SJW, then data sample point.
 */
using TorvoTo._1000baseT1.Api.Misc;
using TorvoTo._1000baseT1.Api.Utils;
using System;

namespace TorvoTo._1000baseT1.Api.RequestMessages.CANCommunicationControl
{
    public class CanChannelConfigurationRequestMessage : CanChannelIDRequestMessage
    {
        public override MessageID ID => MessageID.CanChannelConfiguration;

        public bool Save { get; set; } //MSB of first byte
        public CanProtocolType Protocol { get; set; }
        public bool AutoStart { get; set; }
        public bool SilentMode { get; set; }
        public SamplePoint ArbitrationSamplePoint { get; set; }
        public CanArbitrationBaudRate ArbitrationBaudRate { get; set; }
        public byte ArbitrationSJW { get; set; }
        public SamplePoint DataSamplePoint { get; set; }
        public CanDataBaudRate DataBaudRate { get; set; }
        public byte DataSJW { get; set; }

        //First Byte

        public const byte cSaveBit = 0x7;

        /// <summary>
        /// The channel ID occupies the two low bits of the first byte, beside the save bit.
        /// </summary>
        public const byte cCanChannelIDMask = 0b00000011;

        //Second Byte
        public const byte cProtocolMask = 0b11000000;
        /// <summary>
        /// These are bit positions, not masks: 1 &lt;&lt; 5 = 0x20 and 1 &lt;&lt; 4 = 0x10 in the
        /// second byte.
        /// </summary>
        public const byte cAutoStartBit = 0x5;
        public const byte cSilentModeBit = 0x4;

        //Second Byte
        public const byte cArbitrationSamplePointMask = 0b00001111;

        //Third Byte
        public const byte cArbitrationBaudRateMask = 0b00000111;

        //Fourth Byte
        public const byte cArbitrationSJWMask = 0b01111111;

        //Sixth Byte
        public const byte cDataSamplePointMask = 0b00001111;

        //Fifth Byte
        public const byte cDataBaudRateMask = 0b01110000;
        /// <summary>
        /// The data SJW shares the fifth byte with the data baud rate mask 0b01110000; the two
        /// masks do not overlap.
        /// </summary>
        public const byte cDataSJWMask = 0b00001111;

        protected override byte[] GetBytes()
        {
            //First Byte
            byte saveByte = 0;
            // cSaveBit 7 sets 0x80, the most significant bit.
            if (Save)
                saveByte |= 1 << cSaveBit;
            saveByte |= ((byte)CanChannelID).ShiftWithMask(cCanChannelIDMask);

            //Second Byte
            byte protocolSilentAndAutostart = 0;
            protocolSilentAndAutostart |= ((byte)Protocol).ShiftWithMask(cProtocolMask);    //Protocol
            if (AutoStart)
                protocolSilentAndAutostart |= 1 << cAutoStartBit;
            if (SilentMode)
                protocolSilentAndAutostart |= 1 << cSilentModeBit;
            // The arbitration sample point fills the low nibble of the second byte, under the
            // protocol, auto-start and silent-mode bits.
            protocolSilentAndAutostart |= ArbitrationSamplePoint.ConvertToProtocolValue().ShiftWithMask(cArbitrationSamplePointMask);   //SamplePoint Arbitration Phase

            //Third Byte
            byte preScalerArbitrationPhase = 0;
            preScalerArbitrationPhase |= ArbitrationBaudRate.ConvertToProtocolValue().ShiftWithMask(cArbitrationBaudRateMask);     //PreScaler Arbitration Phase

            //Fourth Byte
            byte sjwArbitrationPhase = 0;
            sjwArbitrationPhase |= ArbitrationSJW.ShiftWithMask(cArbitrationSJWMask);    //SJW Arbitrage (Protocol CAN: 1000BaseT1 Master is fixed to 1)

            //Fifth Byte
            byte sjwDataPhaseAndSamplePointDataPhase = 0;
            // The data baud rate uses bits 4–6 of the fifth byte; the data sample point gets the
            // sixth byte to itself.
            sjwDataPhaseAndSamplePointDataPhase |= DataBaudRate.ConvertToProtocolValue().ShiftWithMask(cDataBaudRateMask);  //Data Phase Baudrate
            sjwDataPhaseAndSamplePointDataPhase |= DataSJW.ShiftWithMask(cDataSJWMask);    //SJW Data Phase

            //Sixth Byte
            byte samplePointDataPhase = 0;
            samplePointDataPhase |= DataSamplePoint.ConvertToProtocolValue().ShiftWithMask(cDataSamplePointMask);   //SamplePoint Data Phase

            return new byte[] { saveByte, protocolSilentAndAutostart, preScalerArbitrationPhase, sjwArbitrationPhase, sjwDataPhaseAndSamplePointDataPhase, samplePointDataPhase };
        }
    }
}
