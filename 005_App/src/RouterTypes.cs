using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Pairs a router identifier with its raw payload bytes.
/// </summary>
internal struct RouterInfo {
    public Guid Id;
    public byte[] Data;
}

/// <summary>
/// Message codes sent over the wire, so they must not be renumbered; each request's reply code is
/// the request code plus one.
/// </summary>
internal enum RouterMessageType : ushort {
    ROUTER_DISCOVERY = 2001,
    ROUTER_DISCOVERY_REPLY = 2002,
    SET_IP_ADDRESS = 2003,
    SET_IP_ADDRESS_REPLY = 2004,
    REBOOT = 2005,
    REBOOT_REPLY = 2006,
    ACK = 2099,
    // Names the request keys use: the set-IP request carries an adapter configuration (token),
    // and the pair key travels with an empty body under the acknowledgement code.
    ConfigToken = SET_IP_ADDRESS,
    UintPair = ACK,
}

internal interface ICursor<T0> : IValueSource, IStartable {
    [SpecialName]
    T0 Value();
}

public enum Vendor : byte {
    ZENSATIA = 0,
    ALDARIO = 1,
    Fenlevio = 2,
}

public interface ILogSink : Serilog.Core.ILogEventSink {
    void Subscribe(System.Action<string> p0);
    void Flush();
}
