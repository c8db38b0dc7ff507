/*
 * Builds KvaserCanInterface objects for the channels Canlib reports and controls loading of the
 * Canlib library. GetInterfaces walks every channel index, reads each channel's name and card
 * serial number, and passes both to KvaserCanInterface.Create, which checks the index against
 * NumberOfChannels again. Refresh unloads and then reinitializes the library.
 */
using Kvaser.CanLib;
using TorvoTo.InterfaceDrivers.Common;
using NLog;
using System.Collections.Generic;

namespace TorvoTo.InterfaceDrivers.Kvaser
{
    public class KvaserInterfaceFactory : IInterfaceFactory
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Queries Canlib on every read rather than caching the count.
        /// </summary>
        public static int NumberOfChannels
        {
            get
            {
                int num;
                Canlib.canGetNumberOfChannels(out num);
                return num;
            }
        }

        public KvaserInterfaceFactory()
        {
            Canlib.canInitializeLibrary();
        }

        public IEnumerable<IInterface> GetInterfaces()
        {
            List<IInterface> outInterfaces = new List<IInterface>();
            int num;
            Canlib.canStatus stat = Canlib.canGetNumberOfChannels(out num);
            if (stat < 0)
                throw new KvaserException($"Factory: Error while getting number of channels.", (InterfaceError)stat);

            // Any failing Canlib query ends the whole enumeration with a KvaserException that
            // carries the Canlib code, so no partial list is returned.
            for (int i = 0; i < num; i++)
            {
                object chname;
                stat = Canlib.canGetChannelData(i, Canlib.canCHANNELDATA_CHANNEL_NAME, out chname);
                if (stat < 0)
                    throw new KvaserException($"Factory: Error while getting cahnnel name.; ChannelID: {i}", (InterfaceError)stat);

                object serNum;
                stat = Canlib.canGetChannelData(i, Canlib.canCHANNELDATA_CARD_SERIAL_NO, out serNum);
                if (stat < 0)
                    throw new KvaserException($"Factory: Error while getting channel serial number.; ChannelID: {i}; ChannelName: {chname}", (InterfaceError)stat);

                // Channels without a name are skipped without shifting later ones, so each created
                // interface's ChannelID still equals its Canlib channel index.
                if (chname != null)
                {
                    KvaserCanInterface kvaserInterface = KvaserCanInterface.Create(chname.ToString(), i, (long)serNum);
                    outInterfaces.Add(kvaserInterface);

                    logger.Info("Interface: "+ kvaserInterface.ToString() +" (Created)");
                }
            
            }
            return outInterfaces;
        }

        public void Deinitialize()
        {
            Canlib.canUnloadLibrary();
        }

        /// <summary>
        /// Deinitialize unloads the library first, and only then is it initialized again.
        /// </summary>
        public void Refresh()
        {
            Deinitialize();
            Canlib.canInitializeLibrary();
        }
    }
}
