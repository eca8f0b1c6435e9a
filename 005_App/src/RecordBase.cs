/*
 * Record-style class hierarchy with value equality, cloning and a readable ToString. Equality
 * first compares the type each class reports from EqualityType, so records of different subclasses
 * never match, and then subclasses compare their own fields. Each class repeats the == and !=
 * operators and routes its Equals overloads into one typed Equals. ToString builds "Name { members
 * }" through the chained PrintMembers calls.
 */
using System;
using System.Collections.Generic;
using System.Text;

public abstract partial class RecordBase : IEquatable<RecordBase>
{
    public static bool operator !=(RecordBase left, RecordBase right) => !(left == right);

    /// <summary>
    /// Two nulls are equal, a null left with a non-null right is false, and otherwise the left
    /// operand's virtual Equals decides.
    /// </summary>
    public static bool operator ==(RecordBase? left, RecordBase? right) {
        if(ReferenceEquals(left, right)) {
            return true;
        }
        if(left is not null) {
            return left.Equals(right);
        }
        return false;
    }

    /// <summary>
    /// Only the equality type feeds the hash here, so every instance of one subclass shares this
    /// base value; subclasses mix in their fields.
    /// </summary>
    public override int GetHashCode()
        => EqualityComparer<Type>.Default.GetHashCode(EqualityType());

    public override bool Equals(object? other)
        => Equals(other as RecordBase);
    public virtual bool Equals(RecordBase? other) {
        if(ReferenceEquals(this, other)) {
            return true;
        }
        if(other is not null) {
            // Different concrete types give different EqualityType results, so a FlagRecord never
            // equals an EmptyRecord.
            return ((EqualityType() == other.EqualityType()));
        }
        return false;
    }

    public abstract RecordBase Clone();

    protected virtual Type EqualityType()
        => typeof(RecordBase);
#nullable enable
    /// <summary>
    /// With no members printed this yields "RecordBase { }"; when PrintMembers returns true a space
    /// goes before the closing brace.
    /// </summary>
    public override string ToString() {
        StringBuilder? sb = new StringBuilder(nameof(RecordBase));
        sb.Append(" { ");
        if(PrintMembers(sb)) {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }


    /// <summary>
    /// The result tells derived classes whether to add a comma separator.
    /// </summary>
    protected virtual bool PrintMembers(StringBuilder sb)
        => false;
#nullable disable

    public sealed partial class EmptyRecord : RecordBase, IEquatable<EmptyRecord>
    {
        public static bool operator !=(EmptyRecord left, EmptyRecord right) => !(left == right);

        public static bool operator ==(EmptyRecord? left, EmptyRecord? right) {
            if(ReferenceEquals(left, right)) {
                return true;
            }
            if(left is not null) {
                return left.Equals(right);
            }
            return false;
        }

        public override int GetHashCode()
            => base.GetHashCode();

        public override bool Equals(object? obj)
            => Equals(obj as EmptyRecord);

        /// <summary>
        /// The two-argument call resolves to static object.Equals, which handles the reference and
        /// null cases and then calls Equals(object), which casts to EmptyRecord and lands in the
        /// typed overload.
        /// </summary>
        public sealed override bool Equals(RecordBase? other)
            => Equals(this, other);

        public bool Equals(EmptyRecord? other) {
            if(ReferenceEquals(this, other)) {
                return true;
            }
            if(other is not null) {
                // With no fields, only the base type check remains.
                return (base.Equals(other));
            }
            return false;
        }
        public override EmptyRecord Clone() => new EmptyRecord(this);
        protected override Type EqualityType()
            => typeof(EmptyRecord);
#nullable enable
        public override string ToString() {
            StringBuilder? sb = new StringBuilder(nameof(EmptyRecord));
            sb.Append(" { ");
            if(PrintMembers(sb)) {
                sb.Append(' ');
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Adds nothing, so ToString gives "EmptyRecord { }".
        /// </summary>
        protected override bool PrintMembers(StringBuilder sb)
            => base.PrintMembers(sb);
#nullable disable
    }

    public sealed class FlagRecord : RecordBase, IEquatable<FlagRecord>
    {
        /// <summary>
        /// The only field; it takes part in equality, hashing, cloning and ToString.
        /// </summary>
        private bool flag;
        public FlagRecord(bool value) {
            flag = value;
        }

        public static bool operator !=(FlagRecord left, FlagRecord right) => !(left == right);

        public static bool operator ==(FlagRecord? left, FlagRecord? right) {
            if(ReferenceEquals(left, right)) {
                return true;
            }
            if(left is not null) {
                return left.Equals(right);
            }
            return false;
        }

        /// <summary>
        /// Multiplies the type hash and adds the bool hash, 1 for true and 0 for false, so records
        /// that differ only in flag hash differently.
        /// </summary>
        public override int GetHashCode()
            => (base.GetHashCode() * -1521134295) + EqualityComparer<bool>.Default.GetHashCode(flag);

        public override bool Equals(object? obj)
            => Equals(obj as FlagRecord);

        public sealed override bool Equals(RecordBase? other)
            => Equals(this, other);

        public bool Equals(FlagRecord? other) {
            if(ReferenceEquals(this, other)) {
                return true;
            }
            if(other is not null) {
                return (base.Equals(other) && EqualityComparer<bool>.Default.Equals(flag, other.flag));
            }
            return false;
        }
        public override FlagRecord Clone() => new FlagRecord(this);
        /// <summary>
        /// Copy constructor used by Clone; copies the flag after the base copy.
        /// </summary>
        protected FlagRecord(FlagRecord other) : base(other) {
            flag = other.flag;
        }

        protected override Type EqualityType()
            => typeof(FlagRecord);

        public bool GetFlag()
            => flag;
        public void SetFlag(bool value)
            => flag = value;
        public override string ToString() {
            StringBuilder? sb = new StringBuilder(nameof(FlagRecord));
            sb.Append(" { ");
            if(PrintMembers(sb)) {
                sb.Append(' ');
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Adds a comma only if the base wrote something; with flag true, ToString gives
        /// "FlagRecord { flag = True }".
        /// </summary>
        protected override bool PrintMembers(StringBuilder sb) {
            if(base.PrintMembers(sb)) {
                sb.Append(", ");
            }
            sb.Append(nameof(flag));
            sb.Append(" = ");
            sb.Append(GetFlag()
                .ToString());
            return true;
        }
        public void GetFlag(out bool value)
            => value = GetFlag();
    }
}
