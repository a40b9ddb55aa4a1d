/*
 * Holds the state of one LED controller link: identity, socket, key, configuration and a small
 * wait state machine. BeginWait moves the phase to Waiting with a state code and a deadline,
 * IsTimedOut tests that deadline, and Finish returns the link to Ready. Reset drops the socket,
 * key, state and configuration and marks the link Disconnected.
 */
using System;
using System.Net;

using ValneVio.Ethernet;
using static ValneVio.LEDNET3.LEC3Structs;
using ValneVio.LEDNET3.LEC3Keys;
using ValneVio.SystemUtils;

internal sealed partial class LedConnection
{
    private Nullable<LEC3Config> config;
    private uint state;
    private ConnectionPhase phase;
    private SoltetixAsyncTCPSocket socket;
    private LEC3Key key;
    /// <summary>
    /// waitStart and waitDuration are in the milliseconds of MiscSystemUtils.CurrentTimeMs and are
    /// set together by BeginWait.
    /// </summary>
    private long waitStart;
    private long waitDuration;
    private uint id;
    private IPAddress address;
    private int port;
    private long timeout = 5000L;
    public LedConnection(uint id, IPAddress address, int port)
    {
        this.address = address;
        this.id = id;
        this.port = port;
    }

    public long GetTimeout()
    {
        return this.timeout;
    }

    public void SetTimeout(long value)
    {
        this.timeout = value;
    }

    public Nullable<LEC3Config> GetConfig()
    {
        return this.config;
    }

    public void SetConfig(Nullable<LEC3Config> value)
    {
        this.config = value;
    }

    public uint GetId()
    {
        return this.id;
    }

    public IPAddress GetAddress()
    {
        return this.address;
    }

    public int GetPort()
    {
        return this.port;
    }

    public uint GetState()
    {
        return this.state;
    }

    private void SetState(uint value)
    {
        this.state = value;
    }

    public ConnectionPhase GetPhase()
    {
        return this.phase;
    }

    public void SetPhase(ConnectionPhase value)
    {
        this.phase = value;
    }

    public SoltetixAsyncTCPSocket GetSocket()
    {
        return this.socket;
    }

    public void SetSocket(SoltetixAsyncTCPSocket value)
    {
        this.socket = value;
    }

    public LEC3Key GetKey()
    {
        return this.key;
    }

    public void SetKey(LEC3Key value)
    {
        this.key = value;
    }

    /// <summary>
    /// Disconnects and forgets the socket before clearing the rest, so the next connection starts
    /// with no socket, key or configuration.
    /// </summary>
    public void Reset()
    {
        this.SetPhase(ConnectionPhase.Disconnected);
        if (this.GetSocket() != null)
        {
            this.GetSocket().Disconnect();
            this.SetSocket(null);
        }

        this.SetKey(null);
        this.SetState(0U);
        this.SetConfig(null);
    }

    /// <summary>
    /// True once the current time passes waitStart + waitDuration.
    /// </summary>
    public bool IsTimedOut()
    {
        return MiscSystemUtils.CurrentTimeMs > this.waitStart + this.waitDuration;
    }

    /// <summary>
    /// A state of 0 means there is nothing to wait for, so the link goes straight to Ready without
    /// touching the timer. Any other state starts a wait of duration milliseconds. Either way the
    /// method returns true.
    /// </summary>
    public bool BeginWait(uint newState, long duration)
    {
        if (newState == 0U)
        {
            this.SetState(0U);
            this.SetPhase(ConnectionPhase.Ready);
            return true;
        }

        this.SetPhase(ConnectionPhase.Waiting);
        this.waitStart = MiscSystemUtils.CurrentTimeMs;
        this.waitDuration = duration;
        this.SetState(newState);
        return true;
    }

    public void Finish()
    {
        this.SetState(0U);
        this.SetPhase(ConnectionPhase.Ready);
    }
}
