/*
 * Event payloads for the links: a state change carries the new and the old state, and each byte,
 * line or object event carries the one value that was sent or received.
 */
namespace evdaro.Communication;

public class ConnectionStateChangedEventArgs : EventArgs
{
    public ConnectionState NewState { get; }
    public ConnectionState OldState { get; }

    /// <summary>
    /// The new state comes first, then the old one.
    /// </summary>
    public ConnectionStateChangedEventArgs(ConnectionState newState, ConnectionState oldState)
    {
        NewState = newState;
        OldState = oldState;
    }
}

/// <summary>
/// A client of a server link connected or went away.
/// </summary>
public class ClientConnectionStateChangedEventArgs : EventArgs
{
    public ConnectionState ConnectionState { get; set; }
}

public class BytesReceivedEventArgs : EventArgs
{
    /// <summary>
    /// Bytes starts as an empty array, so a handler that reads an unset payload gets zero bytes
    /// rather than null.
    /// </summary>
    public byte[] Bytes { get; set; } = [];
}

public class BytesSentEventArgs : EventArgs
{
    public byte[] Bytes { get; set; } = [];
}

public class LineReceivedEventArgs : EventArgs
{
    public string Line { get; set; } = "";
}

public class LineSentEventArgs : EventArgs
{
    public string Line { get; set; } = "";
}

public class ObjectReceivedEventArgs : EventArgs
{
    public object Object { get; set; } = null!;
}

public class ObjectSentEventArgs : EventArgs
{
    public object Object { get; set; } = null!;
}
