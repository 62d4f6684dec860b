/*
 * Lists the Timy USB program choices, each shown through the type converter under a localized name
 * from Strings, looked up by its own identifier.
 */
using evdaro.Communication.AlgeTimyUsb.Localization;
using evdaro.Wpf;
using System.ComponentModel;

namespace evdaro.Communication.Timing.Alge
{

    [TypeConverter(typeof(EnumDisplayTypeConverter))]
    public enum TimyUsbPrograms
    {
        [LocalizedEnumDisplayName(Alge_TimyPcTimer, typeof(Strings))]
        Alge_TimyPcTimer = 11,
        [LocalizedEnumDisplayName(Alge_TimyStopwatch, typeof(Strings))]
        Alge_TimyStopwatch = 12,
        [LocalizedEnumDisplayName(Alge_TimyBackup, typeof(Strings))]
        Alge_TimyBackup = 13,
    }
}
