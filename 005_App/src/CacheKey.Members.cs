using System;

internal abstract partial class CacheKey
{
    protected CacheKey()
    {
    }

    protected CacheKey(CacheKey other)
    {
    }

    public abstract partial class MarkedKey
    {
        protected MarkedKey()
        {
        }

        protected MarkedKey(MarkedKey other) : base(other)
        {
        }
    }

    public sealed partial class EmptyKey
    {
        public EmptyKey()
        {
        }

        private EmptyKey(EmptyKey other) : base(other)
        {
        }
    }

    /// <summary>
    /// A request with no body, such as discovery.
    /// </summary>
    public sealed partial class SimpleTaggedKey
    {
        public SimpleTaggedKey(RouterMessageType tag) : base(tag)
        {
        }

        private SimpleTaggedKey(SimpleTaggedKey other) : base(other)
        {
        }
    }

    /// <summary>
    /// A request to one device with no body, such as reboot.
    /// </summary>
    public sealed partial class TypedTaggedKey
    {
        public TypedTaggedKey(RouterMessageType tag) : base(tag)
        {
        }

        private TypedTaggedKey(TypedTaggedKey other) : base(other)
        {
        }
    }

    public sealed partial class GuidOnlyKey
    {
        public GuidOnlyKey(Guid identifier) : base(identifier)
        {
        }

        private GuidOnlyKey(GuidOnlyKey other) : base(other)
        {
        }
    }

    public sealed partial class GuidMarkerKey
    {
        private GuidMarkerKey(GuidMarkerKey other) : base(other)
        {
        }
    }
}
