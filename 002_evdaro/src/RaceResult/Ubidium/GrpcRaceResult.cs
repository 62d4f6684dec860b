/*
 * Declares four enums whose numeric values are the ones carried on the wire in protobuf messages.
 * Each member has an OriginalName attribute, which Google.Protobuf reflection uses to map the
 * schema name (for example BATTERY_STATE_CHARGING) to the C# member. Renumbering a member would
 * change what both sides read.
 */
using Google.Protobuf.Reflection;

namespace RaceResult.Ubidium
{
    public enum BatteryState
    {
        [OriginalName("BATTERY_STATE_UNSPECIFIED")]
        Unspecified = 0,
        [OriginalName("BATTERY_STATE_DISCHARGING")]
        Discharging = 1,
        [OriginalName("BATTERY_STATE_CHARGING")]
        Charging = 2,
        [OriginalName("BATTERY_STATE_IDLE")]
        Idle = 3,
    }

    /// <summary>
    /// Unknown is 0, the value protobuf gives a field that was never set, so an absent status reads
    /// as Unknown rather than Ok.
    /// </summary>
    public enum ElementStatus
    {
        [OriginalName("ELEMENT_STATUS_UNKNOWN")]
        Unknown = 0,
        [OriginalName("ELEMENT_STATUS_OK")]
        Ok = 1,
        [OriginalName("ELEMENT_STATUS_BAD")]
        Bad = 2,
        [OriginalName("ELEMENT_STATUS_MUTE")]
        Mute = 3,
        [OriginalName("ELEMENT_STATUS_UNAVAILABLE")]
        Unavailable = 4,
    }

    /// <summary>
    /// The values are not sequential and do not follow declaration order, for example Ok is 28
    /// while Back is 14. Each must match the peer exactly, so sorting or renumbering the members
    /// breaks key mapping.
    /// </summary>
    public enum Key
    {
        [OriginalName("KEY_UNSPECIFIED")]
        Unspecified = 0,
        [OriginalName("KEY_OK")]
        Ok = 28,
        [OriginalName("KEY_BACK")]
        Back = 14,
        [OriginalName("KEY_UP")]
        Up = 103,
        [OriginalName("KEY_DOWN")]
        Down = 108,
        [OriginalName("KEY_LEFT")]
        Left = 105,
        [OriginalName("KEY_RIGHT")]
        Right = 106,
        [OriginalName("KEY_SCREEN_1")]
        Screen1 = 59,
        [OriginalName("KEY_SCREEN_2")]
        Screen2 = 60,
        [OriginalName("KEY_SCREEN_3")]
        Screen3 = 61,
        [OriginalName("KEY_SCREEN_4")]
        Screen4 = 62,
        [OriginalName("KEY_START")]
        Start = 88,
    }

    /// <summary>
    /// None (1) is separate from Unspecified (0): a sender can report that there is no power
    /// source, which is different from an unset field.
    /// </summary>
    public enum PowerSource
    {
        [OriginalName("POWER_SOURCE_UNSPECIFIED")]
        Unspecified = 0,
        [OriginalName("POWER_SOURCE_NONE")]
        None = 1,
        [OriginalName("POWER_SOURCE_AC")]
        Ac = 2,
        [OriginalName("POWER_SOURCE_DC")]
        Dc = 3,
        [OriginalName("POWER_SOURCE_USBPD")]
        Usbpd = 4,
        [OriginalName("POWER_SOURCE_POE")]
        Poe = 5,
    }
}
