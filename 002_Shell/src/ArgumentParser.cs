/*
 * Turns command-line input into one of three outcomes: a failure, an empty result, or a value
 * carrying a file path. ParseArguments checks that the first argument starts with a given prefix,
 * strips it, and hands the remainder to Docopt against the USAGE text; only args[0] is parsed, and
 * later elements appear only in log messages. The nested ParseResult types compare by their
 * reported result type, and ValueResult also compares its stored path, so callers can test
 * outcomes with == or Equals.
 */
using DocoptNet;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

public sealed partial class ArgumentParser
{
	/// <summary>
	/// Receives the error details; the returned failure results carry none.
	/// </summary>
	readonly ILogger<ArgumentParser> _logger;

	public ArgumentParser(ILogger<ArgumentParser> logger) => _logger = logger;

	/// <summary>
	/// Docopt reads the Usage and Options sections from this text, so changing its layout or
	/// wording changes what input parses.
	/// </summary>
	static readonly string USAGE =
	$"Save or restore settings.{Environment.NewLine}{Environment.NewLine}Usage:{Environment.NewLine}" +
	$"  {MsgBoxConstants.REGULAR_APP_NAME} <save|restore> <file>{Environment.NewLine}" +
	$"  {MsgBoxConstants.REGULAR_APP_NAME} -h | --help{Environment.NewLine}" +
	$"  {MsgBoxConstants.REGULAR_APP_NAME} --version{Environment.NewLine}{Environment.NewLine}" +
	$"Options:{Environment.NewLine}  -h --help   Show this help"+
	$"{Environment.NewLine}  --version  Show version{Environment.NewLine}{Environment.NewLine}";

	/// <summary>
	/// parses the command line arguments into a result.
	/// </summary>
	/// <param name="args"> a string array containing the command line arguments it is sent.</param>
	/// <param name="cascade"> the prefix the first argument has to start with.</param>
	/// <return> returns a failure result if the arguments can not be parsed, an empty result if nothing follows the prefix, otherwise the given file path.</return>
	public ParseResult ParseArguments(string[] args, string cascade)
	{
		// make the program take in laid out in the usage variable provided parameters and path.
		IDictionary<string, ValueObject> info;

		// Checked first so that args[0] is never read from an empty array.
		if (args.Length == 0)
			return new ParseResult.FailureResult();
		
		_logger.LogInformation("Attempting to do");

		if (!args[0].StartsWith(cascade))
		{
			_logger.LogError("Unexpected CLI arguments '{args}'.", string.Join(" ", args));
			return new ParseResult.FailureResult();
		}

		// Replace removes every occurrence of cascade, not only the leading one. The stripped text
		// is written back into the caller's array.
		args[0] = args[0].Replace(cascade, string.Empty).Trim();

		// Input that is only the prefix, or the prefix plus whitespace, gives an empty result
		// rather than a failure.
		if (string.IsNullOrWhiteSpace(args[0]))
			return new ParseResult.EmptyResult();

		try
		{
			info = new Docopt().Apply(USAGE, args[0].Replace("\"", " ").Split(' '), version: Assembly.GetExecutingAssembly().GetName().Version, help: true, exit: false);

			if (info == null)
				return new ParseResult.FailureResult();

			string path = string.Empty;

			if (info.TryGetValue("<file>", out ValueObject pathValue) && pathValue is not null)
				path = (string)pathValue.Value;

			return new ParseResult.ValueResult(path);
		}
		catch (Exception ex)
		{
			// By this point args[0] is already stripped, so the log shows the text after prefix
			// removal.
			_logger.LogError(ex, "Exception handling CLI arguments '{args}'.", string.Join(" ", args));
			return new ParseResult.FailureResult();
		}
	}

	public abstract partial class ParseResult : IEquatable<ParseResult>
	{
		/// <summary>
		/// Each subclass returns a new instance of its own type.
		/// </summary>
		public abstract ParseResult Clone();

		/// <summary>
		/// Equality and hashing key on this value, so each subclass overrides it with its own type.
		/// </summary>
		protected virtual Type GetResultType() => typeof(ParseResult);

		/// <summary>
		/// Builds a marker character, then braces around whatever AppendContents writes. The base
		/// writes nothing, giving "{ }" after the marker.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builderInstance = new StringBuilder("⒌");

			builderInstance.Append("{ ");

			if (AppendContents(builderInstance))
				builderInstance.Append(' ');

			builderInstance.Append('}');

			return builderInstance.ToString();
		}

		/// <summary>
		/// Returns whether anything was written, which decides whether a separator or trailing
		/// space is added.
		/// </summary>
		protected virtual bool AppendContents(StringBuilder builderInstance) => false;

		public static bool operator !=(ParseResult left, ParseResult right) => !(left == right);

		/// <summary>
		/// Same reference or both null gives true. A null left side with a non-null right gives
		/// false. Otherwise the virtual Equals decides.
		/// </summary>
		public static bool operator ==(ParseResult left, ParseResult right)
		{
			if ((object)left == right)
				return true;

			if (left is not null)
				return left.Equals(right);

			return false;
		}

		/// <summary>
		/// Hashes only the result type, matching Equals, which compares only that type.
		/// </summary>
		public override int GetHashCode() => EqualityComparer<Type>.Default.GetHashCode(this.GetResultType());

		public override bool Equals(object? result) => this.Equals(result as ParseResult);

		public virtual bool Equals(ParseResult? result)
		{
			if ((object)this == result)
				return true;

			if (result is not null)
				return this.GetResultType() == result.GetResultType();

			return false;
		}

		public sealed class ValueResult : ParseResult, IEquatable<ValueResult>
		{
			/// <summary>
			/// The parsed path. It may be an empty string.
			/// </summary>
			string field;

			public ValueResult(string field) => this.field = field;

			/// <summary>
			/// Used by Clone. The string reference is shared, which is harmless because strings are
			/// immutable.
			/// </summary>
			protected ValueResult(ValueResult original) : base(original) => this.field = original.field;

			protected sealed override Type GetResultType() => typeof(ValueResult);

			public string GetValue()
			{
				return this.field;
			}

			/// <summary>
			/// Changing the value changes equality and the hash code, so the value should not
			/// change while the object sits in a hashed collection.
			/// </summary>
			public void SetValue(string value)
			{
				this.field = value;
			}

			public override string ToString()
			{
				StringBuilder builderInstance = new StringBuilder("⒊");

				builderInstance.Append("{ ");

				if (AppendContents(builderInstance))
					builderInstance.Append(' ');

				builderInstance.Append('}');

				return builderInstance.ToString();
			}

			/// <summary>
			/// The base writes nothing, so no comma is added. A value of "a.txt" gives "⒊{ field =
			/// a.txt }". A null value appends nothing after "field = ".
			/// </summary>
			protected sealed override bool AppendContents(StringBuilder builderInstance)
			{
				if (base.AppendContents(builderInstance))
					builderInstance.Append(", ");

				builderInstance.Append("field = ");
				builderInstance.Append((object?)GetValue());

				return true;
			}

			public static bool operator !=(ValueResult left, ValueResult right) => !(left == right);

			public static bool operator ==(ValueResult left, ValueResult right)
			{
				if ((object)left == right)
					return true;

				if (left is not null)
					return left.Equals(right);

				return false;
			}

			/// <summary>
			/// Mixes the type hash with the field hash, so equal values produce equal hashes.
			/// </summary>
			public override int GetHashCode() => (base.GetHashCode() * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.field);

			public override bool Equals(object? result) => this.Equals(result as ValueResult);

			/// <summary>
			/// Goes through Equals(object) to Equals(ValueResult). A result of another kind casts
			/// to null there and compares false.
			/// </summary>
			public sealed override bool Equals(ParseResult? result) => ((object?)this).Equals((object?)result);

			/// <summary>
			/// Requires the same result type, then ordinal equality of field. Two null fields count
			/// as equal.
			/// </summary>
			public bool Equals(ValueResult? result)
			{
				if ((object)this == result)
					return true;

				if (result is not null && base.Equals((ParseResult?)result))
					return EqualityComparer<string>.Default.Equals(field, result.field);

				return false;
			}

			public override ValueResult Clone()
			{
				return new ValueResult(this);
			}

			/// <summary>
			/// Gives the same value as GetValue, through an out parameter.
			/// </summary>
			public void ReadValue(out string field)
			{
				field = this.GetValue();
			}
		}

		public sealed partial class EmptyResult : ParseResult, IEquatable<EmptyResult>
		{
			/// <summary>
			/// EmptyResult has no fields, so any two instances are equal and share a hash.
			/// </summary>
			protected override Type GetResultType() => typeof(EmptyResult);

			public override string ToString()
			{
				StringBuilder builderInstance = new StringBuilder("⒊");

				builderInstance.Append("{ ");

				if (AppendContents(builderInstance))
					builderInstance.Append(' ');

				builderInstance.Append('}');

				return builderInstance.ToString();
			}

			protected sealed override bool AppendContents(StringBuilder builderInstance)
			{
				return base.AppendContents(builderInstance);
			}

			public static bool operator !=(EmptyResult left, EmptyResult right) => !(left == right);

			public static bool operator ==(EmptyResult left, EmptyResult right)
			{
				if ((object)left == right)
					return true;

				if (left is not null)
					return left.Equals(right);

				return false;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public override bool Equals(object? result) => this.Equals(result as EmptyResult);

			public sealed override bool Equals(ParseResult? result) => ((object?)this).Equals((object?)result);

			/// <summary>
			/// Reduces to the base type comparison, which holds for any two EmptyResult instances.
			/// </summary>
			public bool Equals(EmptyResult? result)
			{
				if ((object)this == result)
					return true;

				return base.Equals(result);
			}

			public override EmptyResult Clone()
			{
				return new EmptyResult(this);
			}
		}

		public sealed partial class FailureResult : ParseResult, IEquatable<FailureResult>
		{
			/// <summary>
			/// Carries no details, like EmptyResult. The reason for a failure exists only in the
			/// log written by ParseArguments.
			/// </summary>
			protected override Type GetResultType() => typeof(FailureResult);

			public override string ToString()
			{
				StringBuilder builderInstance = new StringBuilder("⒊");

				builderInstance.Append("{ ");

				if (AppendContents(builderInstance))
					builderInstance.Append(' ');

				builderInstance.Append('}');

				return builderInstance.ToString();
			}

			protected sealed override bool AppendContents(StringBuilder builderInstance)
			{
				return base.AppendContents(builderInstance);
			}

			public static bool operator !=(FailureResult left, FailureResult right) => !(left == right);

			public static bool operator ==(FailureResult left, FailureResult right)
			{
				if ((object)left == right)
					return true;

				if (left is not null)
					return left.Equals(right);

				return false;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public override bool Equals(object? result) => this.Equals(result as FailureResult);

			public sealed override bool Equals(ParseResult? result) => ((object?)this).Equals((object?)result);

			/// <summary>
			/// Any two FailureResult instances are equal, since only the result type is compared.
			/// </summary>
			public bool Equals(FailureResult? result)
			{
				if ((object)this == result)
					return true;

				return base.Equals(result);
			}

			public override FailureResult Clone()
			{
				return new FailureResult(this);
			}
		}
	}
}
