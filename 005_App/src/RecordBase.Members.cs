public abstract partial class RecordBase
{
    protected RecordBase()
    {
    }

    protected RecordBase(RecordBase original)
    {
    }

    public sealed partial class EmptyRecord
    {
        public EmptyRecord()
        {
        }

        private EmptyRecord(EmptyRecord original) : base(original)
        {
        }
    }
}
