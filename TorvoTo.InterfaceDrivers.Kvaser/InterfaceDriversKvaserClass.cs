/*
 * Declares an empty class whose only constructor does nothing.
 */
using TorvoTo.InterfaceDrivers.Common;

namespace TorvoTo.InterfaceDrivers.Kvaser
{
    public class InterfaceDriversKvaserClass
    {
        public InterfaceDriversKvaserClass()
        {

        }
    }
}
