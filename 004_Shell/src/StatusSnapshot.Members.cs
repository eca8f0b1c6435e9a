internal readonly partial struct StatusSnapshot
{
    /// <summary>How a device certificate stands against the pinned one for its address.</summary>
    internal enum PresenceState
    {
        /// <summary>No certificate is pinned for the address.</summary>
        Unknown,

        /// <summary>The certificate is the pinned (or trusted-once) one.</summary>
        Primary,

        /// <summary>Another certificate is pinned for the address (flagged).</summary>
        Changed,
    }
}
