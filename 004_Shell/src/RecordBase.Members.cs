// The constructors the decompiled records lack: the default ones, and the copy constructors
// their Clone methods call.
internal abstract partial class RecordBase
{
    protected RecordBase()
    {
    }

    protected RecordBase(RecordBase original)
    {
    }

    public sealed partial class SimpleRecord
    {
        public SimpleRecord()
        {
        }

        private SimpleRecord(SimpleRecord original) : base(original)
        {
        }
    }

    public sealed partial class MarkerRecord
    {
        public MarkerRecord()
        {
        }

        private MarkerRecord(MarkerRecord original) : base(original)
        {
        }
    }
}
