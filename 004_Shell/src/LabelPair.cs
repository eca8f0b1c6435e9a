/*
 * Holds two strings as an immutable pair with value equality: two pairs are equal only when both
 * strings match, and the hash mixes both strings so equal pairs hash alike.
 */
using System;
using System.Collections.Generic;

internal sealed class LabelPair : IEquatable<LabelPair>
{
    private readonly string prefix;

    private readonly string suffix;

    public LabelPair(string prefix, string suffix)
    {
        this.prefix = prefix;
        this.suffix = suffix;
    }

    public string GetPrefix()
    {
        return prefix;
    }

    public string GetSuffix()
    {
        return suffix;
    }

    public override string ToString()
    {
        return "DevicePresenceServiceUsbDeviceInfo { HardwareId = " + GetPrefix() + "; ParentPhysicalDeviceObjectName = " + GetSuffix();
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as LabelPair);
    }

    public bool Equals(LabelPair other)
    {
        // A null other gives false; the suffix is compared only after the prefixes match.
        if (other != null && GetPrefix() == other.GetPrefix())
        {
            return GetSuffix() == other.GetSuffix();
        }
        return false;
    }

    public override int GetHashCode()
    {
        // The default string comparer hashes a null string to zero, so pairs holding null still
        // hash without throwing.
        return ((-1012123676 + EqualityComparer<string>.Default.GetHashCode(GetPrefix())) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(GetSuffix()));
    }
}
