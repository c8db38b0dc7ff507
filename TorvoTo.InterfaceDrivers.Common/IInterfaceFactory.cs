/*
 * Contract for listing the IInterface channels a driver makes available.
 */
using System.Collections.Generic;

namespace TorvoTo.InterfaceDrivers.Common
{
    public interface IInterfaceFactory
    {
        IEnumerable<IInterface> GetInterfaces();
    }
}
