/*
 * Each member's value equals its rate in bits per second, which lets USB.Connect cast it straight
 * to int; the DefaultValue attribute marks 115200.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace TorvoTo._1000baseT1.Api.Misc
{
    [DefaultValue(USBBaudRate.USB_115200)]
    public enum USBBaudRate
    {
        [Display(Name = "19200")]
        USB_19200 = 19200,
        [Display(Name = "115200")]
        USB_115200 = 115200,
        [Display(Name = "230400")]
        USB_230400 = 230400,
        [Display(Name = "460800")]
        USB_460800 = 460800,
        [Display(Name = "921600")]
        USB_921600 = 921600,
    };
}
