// The copy constructors that Clone uses (the parts of the result records the source lacks).
public sealed partial class ArgumentParser
{
	public abstract partial class ParseResult
	{
		protected ParseResult() { }

		protected ParseResult(ParseResult original) { }

		public sealed partial class EmptyResult
		{
			public EmptyResult() { }

			private EmptyResult(EmptyResult original) : base(original) { }
		}

		public sealed partial class FailureResult
		{
			public FailureResult() { }

			private FailureResult(FailureResult original) : base(original) { }
		}
	}
}
