using System;

/// <summary>Raised to a waiter when the link to the device is gone.</summary>
internal sealed class ConnectionException : Exception
{
}
