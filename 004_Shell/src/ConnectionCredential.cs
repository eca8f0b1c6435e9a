/*
 * Immutable holder for a connection's address, user name and password, with value equality based
 * on address and name only.
 */
using System;

public sealed class ConnectionCredential : IEquatable<ConnectionCredential>
{
    readonly string address;
    readonly string name;
    readonly string password;

    public ConnectionCredential(string address, string name, string password)
    {
        this.address = address;
        this.name = name;
        this.password = password;
    }

    public String Address { get => this.address; }
    public String Name { get => this.name; }
    public String Password { get => this.password; }

    /// <summary>
    /// Shows the name, or the address when the name is null, empty or whitespace.
    /// </summary>
    public override String ToString()
    {
        return !String.IsNullOrWhiteSpace(Name) ? Name : Address;
    }

    /// <summary>
    /// Password takes no part in equality, so two credentials that differ only in password compare
    /// equal; GetHashCode combines the same two fields to stay consistent with this.
    /// </summary>
    public bool Equals(ConnectionCredential? other)
        => other is not null &&
            Address == other.Address &&
            Name == other.Name;

    public override bool Equals(Object? obj) => this.Equals(obj as ConnectionCredential);

    public override Int32 GetHashCode()
    {
        return System.HashCode.Combine(this.Address, this.Name);
    }

    /// <summary>
    /// Two nulls are equal, and null never equals a non-null credential.
    /// </summary>
    public static bool operator ==(ConnectionCredential? left, ConnectionCredential? right)
    {
        return left is null ? right is null : left.Equals(right);
    }

    public static bool operator !=(ConnectionCredential? left, ConnectionCredential? right)
    {
        return !(left == right);
    }
}
