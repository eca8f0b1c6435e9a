public sealed partial class DiscoveryCommandParser
{
    public abstract partial class ParseResult
    {
        protected ParseResult()
        {
        }

        protected ParseResult(ParseResult original)
        {
        }

        public sealed partial class EmptyResult
        {
            public EmptyResult()
            {
            }

            private EmptyResult(EmptyResult original) : base(original)
            {
            }
        }

        public sealed partial class ErrorResult
        {
            public ErrorResult()
            {
            }

            private ErrorResult(ErrorResult original) : base(original)
            {
            }
        }
    }
}
