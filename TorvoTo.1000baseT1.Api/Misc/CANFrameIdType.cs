/*
 * CAN identifier kinds, standard or extended, with explicit values 0 and 1 and display names.
 */
using System.ComponentModel.DataAnnotations;

namespace TorvoTo._1000baseT1.Api.Misc
{
    public enum CANFrameIdType
    {
        [Display(Name = "Standard ID")]
        StandardID = 0,
        [Display(Name = "Extended ID")]
        ExtendedID = 1,
    }
}
