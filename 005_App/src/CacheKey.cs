/*
 * Defines a family of cache keys rooted in CacheKey, with two branches: a Guid-identified branch
 * under MarkedKey and GuidKey, and a RouterMessageType-tagged branch under TaggedKey. Sealed
 * leaves at the bottom add a payload, metadata, record, token or pair of uints, or nothing at all.
 * Equality is checked level by level: each Equals defers to its base, and the root compares the
 * virtual GetEqualityType of both sides, so keys of different leaf types never match even when
 * their fields are identical. Hash codes follow the same chain, seeding from the equality type's
 * hash and folding in each level's field by multiply-and-add. ToString builds its text through the
 * virtual AppendFields chain, where each level writes its field after a separator only if a lower
 * level already wrote something.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal abstract partial class CacheKey : IEquatable<CacheKey>
{
    /// <summary>
    /// Each subclass narrows the return type to itself through a covariant override, so a clone
    /// taken through a concrete reference needs no cast.
    /// </summary>
    public abstract CacheKey Clone();

    /// <summary>
    /// Every level's ToString has this shape: an opening resource string chosen per type, a
    /// resource string common to all types, the field text from AppendFields, then a closing brace.
    /// </summary>
    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659879943));
        stringBuilder.Append(ResourceStrings.GetString(-1659882185));
        // The space before the brace is added only when AppendFields reports that it wrote
        // something; at this level nothing is written, so the text ends directly in the brace.
        if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Returns whether any field text was written. Subclasses call this first and use the result to
    /// decide whether their own field needs a leading separator. The root has no fields, so it
    /// returns false.
    /// </summary>
    protected virtual bool AppendFields(StringBuilder sb) => false;


    #region Equality

    public static bool operator !=(CacheKey lhs, CacheKey rhs) => !(lhs == rhs);
    /// <summary>
    /// Each subclass declares its own pair of operators, chosen by the operands' compile-time
    /// types, but all of them route to Equals, so their results agree. Two nulls are equal through
    /// the reference check, and a null left side gives false without calling Equals.
    /// </summary>
    public static bool operator ==(CacheKey lhs, CacheKey rhs)
    {
        if (ReferenceEquals(lhs, rhs)) return true;
        if (lhs is null) return false;
        return lhs.Equals(rhs);
    }

    /// <summary>
    /// GetEqualityType is virtual, so a leaf's hash starts from its own type even when the
    /// computation begins in a base-level override. Each subclass then mixes its fields into this
    /// seed.
    /// </summary>
    public override int GetHashCode()
        => EqualityComparer<Type>.Default.GetHashCode(GetEqualityType());
    /// <summary>
    /// An argument that is not a CacheKey becomes null through the as cast and so compares unequal.
    /// </summary>
    public override bool Equals(object obj)
        => Equals(obj as CacheKey);
    /// <summary>
    /// This is the end of every Equals chain. Subclasses compare their own fields only after this
    /// returns true, so a null other is rejected here before any of its fields are read. Keys of
    /// different leaf types fail on the type comparison.
    /// </summary>
    public virtual bool Equals(CacheKey other)
    {
        if (ReferenceEquals(this, other)) return true;
        if (other is null) return false;
        return GetEqualityType() == other.GetEqualityType();
    }

    #endregion

    /// <summary>
    /// Every type in the hierarchy overrides this to return itself. Because the root compares the
    /// values from both sides, only keys of the same most-derived type can be equal.
    /// </summary>
    protected virtual Type GetEqualityType() => typeof(CacheKey);

    /// <summary>
    /// A Guid key that also carries a MessageOptions value. Two instances are equal only when both
    /// the identifier and the payload are equal under the default comparer for MessageOptions.
    /// </summary>
    public sealed class GuidPayloadKey : GuidKey, IEquatable<GuidPayloadKey>
    {
        /// <summary>
        /// This field can be changed through SetPayload. Doing so alters both Equals and
        /// GetHashCode, so a key already stored in a hash-based collection may no longer be found.
        /// </summary>
        private MessageOptions payload;

        /// <summary>
        /// Passes the identifier up to GuidKey and keeps the payload at this level.
        /// </summary>
        public GuidPayloadKey(Guid identifier, MessageOptions payload) : base(identifier)
        {
            this.payload = payload;
        }
        /// <summary>
        /// Copy constructor used by Clone. The base call copies the identifier, and this body
        /// assigns the payload from the source.
        /// </summary>
        protected GuidPayloadKey(GuidPayloadKey other) : base(other)
        {
            payload = other.payload;
        }

        protected override Type GetEqualityType() => typeof(GuidPayloadKey);

        /// <summary>
        /// Fields are exposed through getter and setter methods rather than properties; ReadParts
        /// below returns the same values through out parameters.
        /// </summary>
        public MessageOptions GetPayload() => payload;
        public void SetPayload(MessageOptions value) { payload = value; }

        /// <summary>
        /// AppendFields here always writes the identifier and the payload and returns true, so the
        /// space before the closing brace is always added.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880753));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        /// <summary>
        /// GuidKey's part runs first, writes the identifier and returns true, so the separator
        /// comes before the payload label. The payload goes through StringBuilder.Append(object),
        /// which uses its ToString and writes nothing for null.
        /// </summary>
        protected override bool AppendFields(StringBuilder sb)
        {
            if (base.AppendFields(sb)) sb.Append(ResourceStrings.GetString(-1659882291));
            sb.Append(ResourceStrings.GetString(-1659880752));
            sb.Append(GetPayload());
            return true;
        }
        public static bool operator !=(GuidPayloadKey lhs, GuidPayloadKey rhs) => !(lhs == rhs);
        public static bool operator ==(GuidPayloadKey lhs, GuidPayloadKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// The base call gives the type seed already mixed with the identifier. This step
        /// multiplies by -1521134295 and adds the payload's hash; the default comparer gives 0 for
        /// a null reference.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            hash = hash * -1521134295 + EqualityComparer<MessageOptions>.Default.GetHashCode(payload);
            return hash;
        }
        /// <summary>
        /// An object that is not a GuidPayloadKey becomes null through the cast, and the chain ends
        /// in false.
        /// </summary>
        public override bool Equals(object obj)
            => Equals(obj as GuidPayloadKey);
        /// <summary>
        /// Sealed so that a comparison made through a GuidKey reference goes back through
        /// Equals(object), which casts to this type. Any other GuidKey leaf therefore yields null
        /// and compares unequal.
        /// </summary>
        public sealed override bool Equals(GuidKey other) => Equals((object)other);
        /// <summary>
        /// base.Equals binds non-virtually to GuidKey.Equals(GuidKey), which checks the type and
        /// identifier through the whole chain. The payload is read only after that succeeds, so a
        /// null other never reaches other.payload.
        /// </summary>
        public bool Equals(GuidPayloadKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) &&
                   EqualityComparer<MessageOptions>.Default.Equals(payload, other.payload);
        }
        /// <summary>
        /// Calls the protected copy constructor, giving a new instance whose fields are assigned
        /// from this one.
        /// </summary>
        public override GuidPayloadKey Clone() => new GuidPayloadKey(this);

        /// <summary>
        /// Returns the identifier and the payload together through out parameters, in the same
        /// order as the constructor's arguments.
        /// </summary>
        public void ReadParts(out Guid identifier, out MessageOptions payload)
        {
            identifier = GetIdentifier();
            payload = GetPayload();
        }
    }

    /// <summary>
    /// Root of the tagged branch: every key under it carries a RouterMessageType tag that takes
    /// part in equality, hashing and text output.
    /// </summary>
    public abstract class TaggedKey : CacheKey, IEquatable<TaggedKey>
    {
        /// <summary>
        /// The tag can be changed through SetTag, and it feeds both Equals and GetHashCode.
        /// Changing it on a key held in a hash-based collection may make that entry unreachable.
        /// </summary>
        private RouterMessageType tag;

        /// <summary>
        /// Re-abstracted with a narrowed return type, so each tagged leaf must supply a Clone that
        /// returns its own type.
        /// </summary>
        public abstract override TaggedKey Clone();

        /// <summary>
        /// Protected, so only subclasses choose the tag. UintPairKey and TokenTaggedKey fix it in
        /// their constructors.
        /// </summary>
        protected TaggedKey(RouterMessageType tag)
        {
            this.tag = tag;
        }
        protected TaggedKey(TaggedKey other) : base(other)
        {
            tag = other.tag;
        }

        protected override Type GetEqualityType() => typeof(TaggedKey);

        public RouterMessageType GetTag() => tag;
        public void SetTag(RouterMessageType value) { tag = value; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880916));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        /// <summary>
        /// CacheKey writes nothing and returns false, so no separator comes before the tag. The tag
        /// is written with the enum's ToString, and returning true tells the levels above to add
        /// their separator.
        /// </summary>
        protected override bool AppendFields(StringBuilder sb)
        {
            if (base.AppendFields(sb)) sb.Append(ResourceStrings.GetString(-1659882291));
            sb.Append(ResourceStrings.GetString(-1659880903));
            sb.Append(GetTag().ToString());
            return true;
        }
        public static bool operator !=(TaggedKey lhs, TaggedKey rhs) => !(lhs == rhs);
        public static bool operator ==(TaggedKey lhs, TaggedKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Mixes the tag into the type seed. For example, two SimpleTaggedKey instances with the
        /// same tag always produce the same hash, since neither adds anything more.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            hash = hash * -1521134295 + EqualityComparer<RouterMessageType>.Default.GetHashCode(tag);
            return hash;
        }
        public override bool Equals(object obj)
            => Equals(obj as TaggedKey);
        /// <summary>
        /// Sealed redirect: any CacheKey compared through this overload goes to the most-derived
        /// Equals(object), which casts to the concrete leaf type.
        /// </summary>
        public sealed override bool Equals(CacheKey other) => Equals((object)other);
        /// <summary>
        /// base.Equals here is CacheKey.Equals(CacheKey), which rejects null and mismatched
        /// equality types before the tag is compared.
        /// </summary>
        public virtual bool Equals(TaggedKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) &&
                   EqualityComparer<RouterMessageType>.Default.Equals(tag, other.tag);
        }

        public void ReadTag(out RouterMessageType tag)
        {
            tag = GetTag();
        }
    }

    public sealed partial class EmptyKey : MarkedKey, IEquatable<EmptyKey>
    {
        /// <summary>
        /// A MarkedKey leaf with no fields of its own: its text, hash and equality all come from
        /// the inherited chain. Any two EmptyKey instances are therefore equal and share one hash
        /// code, seeded only from typeof(EmptyKey).
        /// </summary>
        protected override Type GetEqualityType() => typeof(EmptyKey);
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880792));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Forwards to MarkedKey, which forwards to CacheKey and gets false. The text therefore has
        /// no field part and no space before the brace.
        /// </summary>
        protected override bool AppendFields(StringBuilder sb) => base.AppendFields(sb);
        public static bool operator !=(EmptyKey lhs, EmptyKey rhs) => !(lhs == rhs);
        public static bool operator ==(EmptyKey lhs, EmptyKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
            => Equals(obj as EmptyKey);
        public sealed override bool Equals(MarkedKey other) => Equals((object)other);
        public bool Equals(EmptyKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other);
        }
        /// <summary>
        /// Produces a new instance; since EmptyKey holds no fields, the copy is equal to this one.
        /// </summary>
        public override EmptyKey Clone() => new EmptyKey(this);
    }

    public sealed partial class SimpleTaggedKey : TaggedKey, IEquatable<SimpleTaggedKey>
    {
        /// <summary>
        /// A tagged leaf with no extra fields: two instances are equal exactly when their tags are
        /// equal. Its own equality type keeps it from ever equalling a TypedTaggedKey with the same
        /// tag.
        /// </summary>
        protected override Type GetEqualityType() => typeof(SimpleTaggedKey);
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880869));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        protected override bool AppendFields(StringBuilder sb) => base.AppendFields(sb);
        public static bool operator !=(SimpleTaggedKey lhs, SimpleTaggedKey rhs) => !(lhs == rhs);
        public static bool operator ==(SimpleTaggedKey lhs, SimpleTaggedKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
            => Equals(obj as SimpleTaggedKey);
        public sealed override bool Equals(TaggedKey other) => Equals((object)other);
        public bool Equals(SimpleTaggedKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other);
        }
        public override SimpleTaggedKey Clone() => new SimpleTaggedKey(this);
    }

    public sealed partial class GuidOnlyKey : GuidKey, IEquatable<GuidOnlyKey>
    {
        /// <summary>
        /// A Guid leaf with no extra field, so equality depends only on the identifier and the leaf
        /// type. A GuidOnlyKey and a GuidMarkerKey holding the same Guid are unequal, and their
        /// hash seeds come from different types.
        /// </summary>
        protected override Type GetEqualityType() => typeof(GuidOnlyKey);
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880591));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        protected override bool AppendFields(StringBuilder sb) => base.AppendFields(sb);
        public static bool operator !=(GuidOnlyKey lhs, GuidOnlyKey rhs) => !(lhs == rhs);
        public static bool operator ==(GuidOnlyKey lhs, GuidOnlyKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
            => Equals(obj as GuidOnlyKey);
        public sealed override bool Equals(GuidKey other) => Equals((object)other);
        public bool Equals(GuidOnlyKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other);
        }
        public override GuidOnlyKey Clone() => new GuidOnlyKey(this);

        /// <summary>
        /// Gives the same value as ReadIdentifier inherited from GuidKey, under this leaf's own
        /// name.
        /// </summary>
        public void ReadIdentifierOnly(out Guid identifier)
        {
            identifier = GetIdentifier();
        }
    }

    /// <summary>
    /// Base of the Guid branch: adds an identifier on top of MarkedKey and contributes it to
    /// equality, hashing and text. The leaves below add one more field or none.
    /// </summary>
    public abstract class GuidKey : MarkedKey, IEquatable<GuidKey>
    {
        /// <summary>
        /// The identifier can be changed through SetIdentifier and feeds both hashing and equality
        /// for every Guid leaf.
        /// </summary>
        private Guid identifier;

        public abstract override GuidKey Clone();

        protected GuidKey(Guid identifier)
        {
            this.identifier = identifier;
        }
        protected GuidKey(GuidKey other) : base(other)
        {
            identifier = other.identifier;
        }

        protected override Type GetEqualityType() => typeof(GuidKey);

        public Guid GetIdentifier() => identifier;
        public void SetIdentifier(Guid value) { identifier = value; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659879988));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        /// <summary>
        /// The first level in this branch to write text. MarkedKey returns false, so no separator
        /// comes before the identifier label. Returning true makes each subclass that adds a field
        /// put the separator before it.
        /// </summary>
        protected override bool AppendFields(StringBuilder sb)
        {
            if (base.AppendFields(sb)) sb.Append(ResourceStrings.GetString(-1659882291));
            sb.Append(ResourceStrings.GetString(-1659879957));
            sb.Append(GetIdentifier().ToString());
            return true;
        }
        public static bool operator !=(GuidKey lhs, GuidKey rhs) => !(lhs == rhs);
        public static bool operator ==(GuidKey lhs, GuidKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            // Example: if the type seed were 2 and the Guid hashed to 5, then 2 × -1521134295 + 5
            // = -3042268585. That overflows int and, in an unchecked context (the C# default),
            // wraps to 1252698711.
            hash = hash * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(identifier);
            return hash;
        }
        public override bool Equals(object obj)
            => Equals(obj as GuidKey);
        /// <summary>
        /// Sealed redirect: a MarkedKey argument goes to the most-derived Equals(object). An
        /// EmptyKey compared with any Guid key therefore fails the cast and is unequal.
        /// </summary>
        public sealed override bool Equals(MarkedKey other) => Equals((object)other);
        /// <summary>
        /// Reached non-virtually from each Guid leaf's base.Equals. The identifier is compared only
        /// after MarkedKey and CacheKey have ruled out null and a type mismatch.
        /// </summary>
        public virtual bool Equals(GuidKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) &&
                   EqualityComparer<Guid>.Default.Equals(identifier, other.identifier);
        }

        public void ReadIdentifier(out Guid identifier)
        {
            identifier = GetIdentifier();
        }
    }

    public sealed partial class TypedTaggedKey : TaggedKey, IEquatable<TypedTaggedKey>
    {
        /// <summary>
        /// Another tagged leaf with no extra fields: it compares only the tag, and its own equality
        /// type keeps it apart from every other tagged leaf.
        /// </summary>
        protected override Type GetEqualityType() => typeof(TypedTaggedKey);
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880735));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        protected override bool AppendFields(StringBuilder sb) => base.AppendFields(sb);
        public static bool operator !=(TypedTaggedKey lhs, TypedTaggedKey rhs) => !(lhs == rhs);
        public static bool operator ==(TypedTaggedKey lhs, TypedTaggedKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
            => Equals(obj as TypedTaggedKey);
        public sealed override bool Equals(TaggedKey other) => Equals((object)other);
        public bool Equals(TypedTaggedKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other);
        }
        public override TypedTaggedKey Clone() => new TypedTaggedKey(this);
    }

    /// <summary>
    /// A tagged leaf holding two uints. The constructor fixes the tag to
    /// RouterMessageType.UintPair, and equality needs the tag and both parts to match in order.
    /// </summary>
    public sealed class UintPairKey : TaggedKey, IEquatable<UintPairKey>
    {
        private uint firstPart;
        private uint secondPart;

        public UintPairKey(uint firstPart, uint secondPart) : base(RouterMessageType.UintPair)
        {
            this.firstPart = firstPart;
            this.secondPart = secondPart;
        }
        protected UintPairKey(UintPairKey other) : base(other)
        {
            firstPart = other.firstPart;
            secondPart = other.secondPart;
        }

        protected override Type GetEqualityType() => typeof(UintPairKey);

        public uint GetFirstPart() => firstPart;
        public void SetFirstPart(uint value) { firstPart = value; }
        public uint GetSecondPart() => secondPart;
        public void SetSecondPart(uint value) { secondPart = value; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880697));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Writes the tag through TaggedKey, which returns true, then a separator, then each part
        /// after its own label, with the first part before the second.
        /// </summary>
        protected override bool AppendFields(StringBuilder sb)
        {
            if (base.AppendFields(sb)) sb.Append(ResourceStrings.GetString(-1659882291));
            sb.Append(ResourceStrings.GetString(-1659880681));
            sb.Append(GetFirstPart().ToString());
            sb.Append(ResourceStrings.GetString(-1659880646));
            sb.Append(GetSecondPart().ToString());
            return true;
        }
        public static bool operator !=(UintPairKey lhs, UintPairKey rhs) => !(lhs == rhs);
        public static bool operator ==(UintPairKey lhs, UintPairKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            // Order matters because the running hash is multiplied before each part is added, so
            // (1, 2) and (2, 1) hash differently. A uint hashes to its bits as an int, so a part
            // above int.MaxValue adds a negative number.
            int hash = base.GetHashCode();
            hash = hash * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(firstPart);
            hash = hash * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(secondPart);
            return hash;
        }
        public override bool Equals(object obj)
            => Equals(obj as UintPairKey);
        public sealed override bool Equals(TaggedKey other) => Equals((object)other);
        /// <summary>
        /// The parts are compared only after the equality type and the tag match. A null other
        /// stops at the base call.
        /// </summary>
        public bool Equals(UintPairKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) &&
                   EqualityComparer<uint>.Default.Equals(firstPart, other.firstPart) &&
                   EqualityComparer<uint>.Default.Equals(secondPart, other.secondPart);
        }
        public override UintPairKey Clone() => new UintPairKey(this);

        public void ReadParts(out uint firstPart, out uint secondPart)
        {
            firstPart = GetFirstPart();
            secondPart = GetSecondPart();
        }
    }

    public sealed partial class GuidMarkerKey : GuidKey, IEquatable<GuidMarkerKey>
    {
        /// <summary>
        /// A Guid leaf with no extra field; it behaves like GuidOnlyKey but never equals it,
        /// because its equality type differs.
        /// </summary>
        protected override Type GetEqualityType() => typeof(GuidMarkerKey);
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880824));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        protected override bool AppendFields(StringBuilder sb) => base.AppendFields(sb);
        public static bool operator !=(GuidMarkerKey lhs, GuidMarkerKey rhs) => !(lhs == rhs);
        public static bool operator ==(GuidMarkerKey lhs, GuidMarkerKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
            => Equals(obj as GuidMarkerKey);
        public sealed override bool Equals(GuidKey other) => Equals((object)other);
        public bool Equals(GuidMarkerKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other);
        }
        public override GuidMarkerKey Clone() => new GuidMarkerKey(this);

        public void ReadIdentifierPart(out Guid identifier)
        {
            identifier = GetIdentifier();
        }
    }

    /// <summary>
    /// A tagged leaf whose constructor fixes the tag to RouterMessageType.ConfigToken. It adds a
    /// ConfigRecord, which is compared with the default comparer for that type.
    /// </summary>
    public sealed class TokenTaggedKey : TaggedKey, IEquatable<TokenTaggedKey>
    {
        private ConfigRecord token;

        public TokenTaggedKey(ConfigRecord token) : base(RouterMessageType.ConfigToken)
        {
            this.token = token;
        }
        protected TokenTaggedKey(TokenTaggedKey other) : base(other)
        {
            token = other.token;
        }

        protected override Type GetEqualityType() => typeof(TokenTaggedKey);

        public ConfigRecord GetToken() => token;
        public void SetToken(ConfigRecord value) { token = value; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880954));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Uses the same field label resource as the payload, metadata and record leaves. The token
        /// is appended through Append(object), so it is written with its own ToString.
        /// </summary>
        protected override bool AppendFields(StringBuilder sb)
        {
            if (base.AppendFields(sb)) sb.Append(ResourceStrings.GetString(-1659882291));
            sb.Append(ResourceStrings.GetString(-1659880752));
            sb.Append(GetToken());
            return true;
        }
        public static bool operator !=(TokenTaggedKey lhs, TokenTaggedKey rhs) => !(lhs == rhs);
        public static bool operator ==(TokenTaggedKey lhs, TokenTaggedKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            hash = hash * -1521134295 + EqualityComparer<ConfigRecord>.Default.GetHashCode(token);
            return hash;
        }
        public override bool Equals(object obj)
            => Equals(obj as TokenTaggedKey);
        public sealed override bool Equals(TaggedKey other) => Equals((object)other);
        public bool Equals(TokenTaggedKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) &&
                   EqualityComparer<ConfigRecord>.Default.Equals(token, other.token);
        }
        public override TokenTaggedKey Clone() => new TokenTaggedKey(this);

        public void ReadToken(out ConfigRecord token)
        {
            token = GetToken();
        }
    }

    /// <summary>
    /// A Guid leaf that adds a Metadata value. Equality needs both the identifier and the metadata
    /// to match, and the metadata hash is mixed in after the identifier's.
    /// </summary>
    public sealed class GuidMetadataKey : GuidKey, IEquatable<GuidMetadataKey>
    {
        private Metadata metadata;

        public GuidMetadataKey(Guid identifier, Metadata metadata) : base(identifier)
        {
            this.metadata = metadata;
        }
        protected GuidMetadataKey(GuidMetadataKey other) : base(other)
        {
            metadata = other.metadata;
        }

        protected override Type GetEqualityType() => typeof(GuidMetadataKey);

        public Metadata GetMetadata() => metadata;
        public void SetMetadata(Metadata value) { metadata = value; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880779));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        protected override bool AppendFields(StringBuilder sb)
        {
            if (base.AppendFields(sb)) sb.Append(ResourceStrings.GetString(-1659882291));
            sb.Append(ResourceStrings.GetString(-1659880752));
            sb.Append(GetMetadata());
            return true;
        }
        public static bool operator !=(GuidMetadataKey lhs, GuidMetadataKey rhs) => !(lhs == rhs);
        public static bool operator ==(GuidMetadataKey lhs, GuidMetadataKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            hash = hash * -1521134295 + EqualityComparer<Metadata>.Default.GetHashCode(metadata);
            return hash;
        }
        public override bool Equals(object obj)
            => Equals(obj as GuidMetadataKey);
        public sealed override bool Equals(GuidKey other) => Equals((object)other);
        public bool Equals(GuidMetadataKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) &&
                   EqualityComparer<Metadata>.Default.Equals(metadata, other.metadata);
        }
        public override GuidMetadataKey Clone() => new GuidMetadataKey(this);

        public void ReadParts(out Guid identifier, out Metadata metadata)
        {
            identifier = GetIdentifier();
            metadata = GetMetadata();
        }
    }

    /// <summary>
    /// A Guid leaf that adds a ConfigHolder value. Apart from the field type, it follows
    /// GuidPayloadKey step for step, including the shared field label in its text.
    /// </summary>
    public sealed class GuidRecordKey : GuidKey, IEquatable<GuidRecordKey>
    {
        private ConfigHolder record;

        public GuidRecordKey(Guid identifier, ConfigHolder record) : base(identifier)
        {
            this.record = record;
        }
        protected GuidRecordKey(GuidRecordKey other) : base(other)
        {
            record = other.record;
        }

        protected override Type GetEqualityType() => typeof(GuidRecordKey);

        public ConfigHolder GetRecord() => record;
        public void SetRecord(ConfigHolder value) { record = value; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880834));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        protected override bool AppendFields(StringBuilder sb)
        {
            if (base.AppendFields(sb)) sb.Append(ResourceStrings.GetString(-1659882291));
            sb.Append(ResourceStrings.GetString(-1659880752));
            sb.Append(GetRecord());
            return true;
        }
        public static bool operator !=(GuidRecordKey lhs, GuidRecordKey rhs) => !(lhs == rhs);
        public static bool operator ==(GuidRecordKey lhs, GuidRecordKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            // A null record hashes as 0 through the default comparer, so the result is then just
            // the GuidKey hash times -1521134295.
            hash = hash * -1521134295 + EqualityComparer<ConfigHolder>.Default.GetHashCode(record);
            return hash;
        }
        public override bool Equals(object obj)
            => Equals(obj as GuidRecordKey);
        public sealed override bool Equals(GuidKey other) => Equals((object)other);
        public bool Equals(GuidRecordKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other) &&
                   EqualityComparer<ConfigHolder>.Default.Equals(record, other.record);
        }
        public override GuidRecordKey Clone() => new GuidRecordKey(this);

        public void ReadParts(out Guid identifier, out ConfigHolder record)
        {
            identifier = GetIdentifier();
            record = GetRecord();
        }
    }

    public abstract partial class MarkedKey : CacheKey, IEquatable<MarkedKey>
    {
        /// <summary>
        /// An intermediate level with no fields: it re-abstracts Clone and sets its own equality
        /// type, which each Guid leaf and EmptyKey replace with theirs. Its text and hash overrides
        /// pass straight through to CacheKey.
        /// </summary>
        public abstract override MarkedKey Clone();

        protected override Type GetEqualityType() => typeof(MarkedKey);
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder(ResourceStrings.GetString(-1659880849));
            stringBuilder.Append(ResourceStrings.GetString(-1659882185));
            if (AppendFields(stringBuilder)) stringBuilder.Append(' ');
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        protected override bool AppendFields(StringBuilder sb) => base.AppendFields(sb);
        public static bool operator !=(MarkedKey lhs, MarkedKey rhs) => !(lhs == rhs);
        public static bool operator ==(MarkedKey lhs, MarkedKey rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs is null) return false;
            return lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
            => Equals(obj as MarkedKey);
        /// <summary>
        /// Sealed so that CacheKey-typed comparisons of Guid keys and EmptyKey go to the
        /// most-derived Equals(object). The MarkedKey overload below stays virtual so GuidKey can
        /// override and seal it.
        /// </summary>
        public sealed override bool Equals(CacheKey other) => Equals((object)other);
        public virtual bool Equals(MarkedKey other)
        {
            if (ReferenceEquals(this, other)) return true;
            return base.Equals(other);
        }
    }
}
