/*
 * Implements the EncryptionProtocol callbacks with fixed answers and no stored state. The only
 * callback that acts is OnFrameReady, which finishes the connection. OnBeforeFrame and
 * OnCommandSent return false; the other bool hooks return true.
 */
using System.Collections.Generic;
using ValneVio.LEDNET3;

internal sealed class LedNetCallbackHandler : EncryptionProtocol
{
    public LedNetCallbackHandler()
    {
    }

    public bool OnBeforeFrame(LedConnection connection)
    {
        return false;
    }

    public bool OnFrameReady(LedConnection connection)
    {
        connection.Finish();
        return true;
    }

    public void OnFrameEnd(LedConnection connection)
    {
    }

    public bool OnCommandSent(LedConnection connection, LEC3Command command, byte[] data, int length)
    {
        return false;
    }

    public bool OnCommandsQueued(LedConnection connection, List<LEC3Command> commands)
    {
        return true;
    }

    public bool OnDataReceived(LedConnection connection, byte[] data)
    {
        return true;
    }

    public bool OnPacketReceived(LedConnection connection, byte[] data)
    {
        return true;
    }

    public bool OnResponseReceived(LedConnection connection, byte[] data)
    {
        return true;
    }

    /// <summary>
    /// output is always null and the result always false, so callers must check the return value
    /// before using output.
    /// </summary>
    public bool TryTransform(byte[] input, out byte[] output)
    {
        output = null;
        return false;
    }

    public void OnReset()
    {
    }
}
