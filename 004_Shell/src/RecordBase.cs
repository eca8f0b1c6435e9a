/*
 * Gives a group of record-like types value equality by exact runtime type: an instance never
 * equals an instance of a different subclass, even when neither carries fields. Each sealed nested
 * subclass overrides GetEqualityContract to return its own type, and the base Equals and
 * GetHashCode both start from that value, so equal objects always hash alike. ToString writes
 * "Name { members }" through a virtual PrintMembers chain in which each level appends its fields
 * after the base's. The == operators handle nulls and same-instance cases by reference before
 * delegating to Equals, and Clone builds a new instance from the current one.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal abstract partial class RecordBase : IEquatable<RecordBase>
{
    public sealed partial class SimpleRecord : RecordBase, IEquatable<SimpleRecord>
    {
        /// <summary>
        /// With its own type as contract, Equals and the hash depend only on the type, so any two
        /// SimpleRecord instances compare equal and hash the same.
        /// </summary>
        protected override Type GetEqualityContract()
        {
            return typeof(SimpleRecord);
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new("PrimaryConstructorToken");
            stringBuilder.Append(" { ");
            // PrintMembers returns true only if it wrote something; the space then separates the
            // last member from the brace, and with nothing printed the result is
            // "PrimaryConstructorToken { }".
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected override bool PrintMembers(StringBuilder stringBuilder)
        {
            return base.PrintMembers(stringBuilder);
        }

        public static bool operator !=(SimpleRecord left, SimpleRecord right)
        {
            return !(left == right);
        }

        public static bool operator ==(SimpleRecord left, SimpleRecord right)
        {
            // This reference check covers both-null and same-instance; a null left with a non-null
            // right falls to "?? false".
            if ((object)left == right)
            {
                return true;
            }
            return left?.Equals(right) ?? false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SimpleRecord);
        }

        /// <summary>
        /// Sealing this routes RecordBase-typed calls through Equals(object), whose "as" cast turns
        /// any other subclass into null, which then compares unequal.
        /// </summary>
        public sealed override bool Equals(RecordBase other)
        {
            return Equals((object)other);
        }

        public bool Equals(SimpleRecord other)
        {
            if ((object)this == other)
            {
                return true;
            }
            // The base compares only equality contracts, so this is true for any other non-null
            // SimpleRecord.
            return base.Equals(other);
        }

        public override SimpleRecord Clone()
        {
            return new SimpleRecord(this);
        }
    }

    public sealed class EndpointRecord : RecordBase, IEquatable<EndpointRecord>
    {
        /// <summary>
        /// Address and keepAlive can change through setters while port is fixed after construction
        /// or init; changing them changes the hash, so an instance stored in a hashed collection
        /// must not be mutated.
        /// </summary>
        private ConnectionCredential address;

        private bool keepAlive;

        private readonly int port;

        /// <summary>
        /// Port defaults to 5936 and keepAlive to false when the caller omits them.
        /// </summary>
        public EndpointRecord(ConnectionCredential address, bool keepAlive = false, int port = 5936)
        {
            this.address = address;
            this.keepAlive = keepAlive;
            this.port = port;
        }

        /// <summary>
        /// Used by Clone; copies all three fields, so the clone compares equal to the original
        /// until one of them is mutated.
        /// </summary>
        protected EndpointRecord(EndpointRecord original) : base(original)
        {
            address = original.address;
            keepAlive = original.keepAlive;
            port = original.port;
        }

        protected override Type GetEqualityContract()
        {
            return typeof(EndpointRecord);
        }

        /// <summary>
        /// The first positional argument of current instance.
        /// </summary>
        public ConnectionCredential GetAddress()
        {
            return address;
        }

        /// <summary>
        /// Assigns new value to the first positional argument of current instance.
        /// </summary>
        public void SetAddress(ConnectionCredential value)
        {
            address = value;
        }

        /// <summary>
        /// The second positional argument of current instance.
        /// </summary>
        public bool GetKeepAlive()
        {
            return keepAlive;
        }

        /// <summary>
        /// Assigns new value to the second positional argument of current instance.
        /// </summary>
        public void SetKeepAlive(bool value)
        {
            keepAlive = value;
        }

        /// <summary>
        /// The property of the instance.
        /// </summary>
        public int Port
        {
            get
            {
                return port;
            }
            init
            {
                port = value;
            }
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new("LocalDeviceStreamingSettings");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The base writes nothing and returns false, so no leading "; " appears; a typical result
        /// is "LocalDeviceStreamingSettings { Device = X; AllowTouch = False; Port = 5936 }".
        /// Returning true makes ToString add the space before the brace.
        /// </summary>
        protected override bool PrintMembers(StringBuilder stringBuilder)
        {
            if (base.PrintMembers(stringBuilder))
            {
                stringBuilder.Append("; ");
            }
            stringBuilder.Append("Device = ");
            stringBuilder.Append((object)GetAddress());
            stringBuilder.Append("; AllowTouch = ");
            stringBuilder.Append(GetKeepAlive());
            stringBuilder.Append("; Port = ");
            stringBuilder.Append(Port);
            return true;
        }

        public static bool operator !=(EndpointRecord left, EndpointRecord right)
        {
            return !(left == right);
        }

        public static bool operator ==(EndpointRecord left, EndpointRecord right)
        {
            if ((object)left == right)
            {
                return true;
            }
            return left?.Equals(right) ?? false;
        }

        public override int GetHashCode()
        {
            // Starts from the type-based base hash and folds in each field by multiplying by
            // -1521134295 and adding its hash; in the default unchecked context the overflow
            // wraps. It uses the same three fields as Equals, which keeps equal instances hashing
            // alike.
            return (((base.GetHashCode() * -1521134295 + EqualityComparer<ConnectionCredential>.Default.GetHashCode(address)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(keepAlive)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(port));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EndpointRecord);
        }

        public sealed override bool Equals(RecordBase other)
        {
            return Equals((object)other);
        }

        public bool Equals(EndpointRecord other)
        {
            if ((object)this == other)
            {
                return true;
            }
            // Checks short-circuit in order: type, address, keep-alive flag, then port, stopping
            // at the first difference.
            if (base.Equals(other) && EqualityComparer<ConnectionCredential>.Default.Equals(address, other.address) && EqualityComparer<bool>.Default.Equals(keepAlive, other.keepAlive))
            {
                return EqualityComparer<int>.Default.Equals(port, other.port);
            }
            return false;
        }

        public override EndpointRecord Clone()
        {
            return new EndpointRecord(this);
        }

        /// <summary>
        /// Allows positional unpacking such as "var (address, keepAlive, port) = record;" using the
        /// same values the getters return.
        /// </summary>
        public void Deconstruct(out ConnectionCredential address, out bool keepAlive, out int port)
        {
            address = GetAddress();
            keepAlive = GetKeepAlive();
            port = Port;
        }
    }

    public sealed partial class MarkerRecord : RecordBase, IEquatable<MarkerRecord>
    {
        protected override Type GetEqualityContract()
        {
            return typeof(MarkerRecord);
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new("LocalHostActivationArguments");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected override bool PrintMembers(StringBuilder stringBuilder)
        {
            return base.PrintMembers(stringBuilder);
        }

        public static bool operator !=(MarkerRecord left, MarkerRecord right)
        {
            return !(left == right);
        }

        public static bool operator ==(MarkerRecord left, MarkerRecord right)
        {
            if ((object)left == right)
            {
                return true;
            }
            return left?.Equals(right) ?? false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MarkerRecord);
        }

        public sealed override bool Equals(RecordBase other)
        {
            return Equals((object)other);
        }

        public bool Equals(MarkerRecord other)
        {
            if ((object)this == other)
            {
                return true;
            }
            return base.Equals(other);
        }

        public override MarkerRecord Clone()
        {
            return new MarkerRecord(this);
        }
    }

    /// <summary>
    /// Equality and hashing both key off this value, so two objects can only be equal when they
    /// report the same type.
    /// </summary>
    protected virtual Type GetEqualityContract()
    {
        return typeof(RecordBase);
    }

    public override string ToString()
    {
        StringBuilder stringBuilder = new("ConnectionEventType");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    /// <summary>
    /// The base contributes no members, and returning false stops subclasses from writing a
    /// separator before their first member.
    /// </summary>
    protected virtual bool PrintMembers(StringBuilder stringBuilder)
    {
        return false;
    }

    public static bool operator !=(RecordBase left, RecordBase right)
    {
        return !(left == right);
    }

    public static bool operator ==(RecordBase left, RecordBase right)
    {
        if ((object)left == right)
        {
            return true;
        }
        return left?.Equals(right) ?? false;
    }

    public override int GetHashCode()
    {
        return EqualityComparer<Type>.Default.GetHashCode(GetEqualityContract());
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as RecordBase);
    }

    public virtual bool Equals(RecordBase other)
    {
        if ((object)this == other)
        {
            return true;
        }
        // A null other gives a null contract on the right, which never equals this instance's
        // non-null type, so the result is false.
        return GetEqualityContract() == other?.GetEqualityContract();
    }

    /// <summary>
    /// Subclasses override this with their own return type, giving callers a typed copy.
    /// </summary>
    public abstract RecordBase Clone();
}
