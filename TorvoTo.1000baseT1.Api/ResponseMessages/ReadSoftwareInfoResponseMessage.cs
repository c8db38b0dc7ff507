namespace TorvoTo._1000baseT1.Api.ResponseMessages
{
    public class ReadSoftwareInfoResponseMessage : ResponseMessage
    {
        /// <summary>
        /// Gets the major version of the firmware running on the interface card.
        /// </summary>
        public byte Major { get; private set; }

        /// <summary>
        /// Gets the minor version of the firmware running on the interface card.
        /// </summary>
        public byte Minor { get; private set; }

        /// <summary>
        /// The version bytes arrive minor first. For example, bytes 05 02 give major 2 and minor 5.
        /// </summary>
        protected override void ExtractValues()
        {
            CheckDataLength(2);

            Major = Data[1];
            Minor = Data[0];
        }
    }
}
