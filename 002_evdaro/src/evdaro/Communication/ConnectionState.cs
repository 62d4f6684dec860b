/*
 * These are the three link states, ordered so that a lower value is a worse state.
 */
namespace evdaro.Communication;

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected
}
