/*
 * Turns the first command-line argument, a protocol URL, into a session-id command and reports
 * failures as typed result objects. Parse checks that the argument starts with the protocol
 * prefix, strips that prefix, and hands the rest to Docopt, which matches it against UsageText.
 * The outcome is one of three ParseResult subclasses: EmptyResult when nothing follows the prefix,
 * ErrorResult for any rejected input, and CommandResult carrying the session id. The result
 * classes compare by their runtime type, plus the session id in the case of CommandResult.
 */
using DocoptNet;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

public sealed partial class DiscoveryCommandParser
{
    /// <summary>
    /// Built once in the constructor from the branding resource followed by "://", and then used
    /// both to test the argument and to strip it.
    /// </summary>
    private readonly string _protocolPrefix;
    private readonly ILogger<DiscoveryCommandParser> _logger;

    public DiscoveryCommandParser(ILogger<DiscoveryCommandParser> logger)
    {
        _protocolPrefix = $"{BrandingResources.AppResources.DeviceDiscoveryAppletProtocol}://";
        _logger = logger;
    }

    /// <summary>
    /// Usage grammar for Docopt. The parsed dictionary is keyed by the positional name <SessionId>,
    /// which Parse reads back below.
    /// </summary>
    private static readonly string UsageText = $"""
DeviceDiscovery

Usage:
  DeviceDiscovery <SessionId> [options]

Options:
""";
    /// <summary>
    /// Only commandLineArgs[0] is examined, and any further elements are ignored. Every failure
    /// path returns an ErrorResult instead of throwing, so callers only need to check which
    /// subclass came back.
    /// </summary>
    public ParseResult Parse(string[] commandLineArgs)
    {
        // An empty array is rejected here, before any indexing of element zero.
        if(commandLineArgs.Length == 0)
        {
            return new ParseResult.ErrorResult();
        }

        _logger.LogInformation("Analyze command arguments: {args}");

        // The prefix must sit at the very start of the argument, so a URL with leading whitespace
        // is rejected.
        if (!commandLineArgs[0].StartsWith(_protocolPrefix))
        {
            _logger.LogError("Invalid command line arguments: {args}", string.Join(" ", commandLineArgs));
            return new ParseResult.ErrorResult();
        }

        // This writes back into the caller's array, so the caller sees the stripped value
        // afterwards. Replace removes every occurrence of the prefix, not just the leading one,
        // and Trim then drops surrounding whitespace.
        commandLineArgs[0] = commandLineArgs[0].Replace(_protocolPrefix, string.Empty).Trim();
        // A URL that is only the prefix, or the prefix plus whitespace, counts as empty rather
        // than as an error.
        if (string.IsNullOrWhiteSpace(commandLineArgs[0]))
        {
            return new ParseResult.EmptyResult();
        }

        try
        {
            // Backslashes become spaces before splitting, so the remainder "abc\def" becomes the
            // two tokens "abc" and "def", while "abc" alone becomes one token that Docopt binds to
            // <SessionId>. Any exception thrown by Apply is handled by the catch below.
            IDictionary<string, ValueObject?> arguments = new Docopt().Apply(UsageText, commandLineArgs[0].Replace("\\", " ").Split(' '), version: Assembly.GetExecutingAssembly().GetName().Version);
            if (arguments is null)
            {
                return new ParseResult.ErrorResult();
            }

            string sessionId = string.Empty;
            // If the key is missing or its value is null, the session id stays an empty string and
            // a CommandResult is still returned.
            if (arguments.TryGetValue("<SessionId>", out ValueObject? value) && value is not null)
            {
                // If the value is not a string, this cast throws, and the catch turns that into an
                // ErrorResult.
                sessionId = (string)value.Value;
            }

            return new ParseResult.CommandResult(sessionId);
        }
        catch (Exception exception)
        {
            // The logged arguments already have the prefix stripped, because element zero was
            // overwritten above.
            _logger.LogError(exception, "Invalid command line arguments: {args}", string.Join(" ", commandLineArgs));
            return new ParseResult.ErrorResult();
        }
    }

    public abstract partial class ParseResult : IEquatable<ParseResult>
    {
        /// <summary>
        /// Base of the three parse outcomes. Equality is driven by GetRuntimeType, so two instances
        /// of the same subclass with no fields of their own compare equal.
        /// </summary>
        public abstract ParseResult Clone();
        /// <summary>
        /// Each subclass overrides this to return its own type, which keeps objects of different
        /// subclasses from ever being equal in Equals.
        /// </summary>
        protected virtual Type GetRuntimeType() => typeof(ParseResult);
        /// <summary>
        /// Produces "Commands { }" when AppendFields adds nothing; if a field is written, a space
        /// is added before the closing brace.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder("Commands { ");
            stringBuilder.Append(""
                );
            if (AppendFields(stringBuilder))
            {
                stringBuilder.Append(' ');
            }

            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns whether anything was written, so that an override can decide whether it needs a
        /// separator before its own fields.
        /// </summary>
        protected virtual bool AppendFields(StringBuilder builder)
        {
            return false;
        }

        public static bool operator !=(ParseResult? left, ParseResult? right)
        {
            return !(left == right);
        }

        /// <summary>
        /// The reference check covers two nulls as well as the same instance. A null left operand
        /// with a non-null right one gives false; otherwise the comparison goes to the virtual
        /// Equals.
        /// </summary>
        public static bool operator ==(ParseResult? left, ParseResult? right)
        {
            if ((object?)left == right)
            {
                return true;
            }

            if ((object?)left is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Hashes only the runtime type, which matches Equals: objects that compare equal always
        /// share a type and therefore a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return EqualityComparer<Type>.Default.GetHashCode(GetRuntimeType());
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as ParseResult);
        }

        /// <summary>
        /// Identical references and null are settled first; after that, equality depends only on
        /// both objects reporting the same runtime type.
        /// </summary>
        public virtual bool Equals(ParseResult? other)
        {
            if ((object?)this == other)
            {
                return true;
            }

            if ((object?)other is null)
            {
                return false;
            }
    
            return GetRuntimeType() == other.GetRuntimeType();
        }

        public sealed partial class EmptyResult : ParseResult, IEquatable<EmptyResult>
        {
            /// <summary>
            /// Every EmptyResult equals every other EmptyResult, since no field is added to the
            /// type comparison.
            /// </summary>
            protected override Type GetRuntimeType() => typeof(EmptyResult);
            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder("EmptyCommand { ");
                stringBuilder.Append(""
                    );
                if (AppendFields(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }

                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool AppendFields(StringBuilder builder)
            {
                return base.AppendFields(builder);
            }

            public static bool operator !=(EmptyResult? left, EmptyResult? right)
            {
                return !(left == right);
            }

            public static bool operator ==(EmptyResult? left, EmptyResult? right)
            {
                if ((object?)left == right)
                {
                    return true;
                }

                if ((object?)left is null)
                {
                    return false;
                }

                return left.Equals(right);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override bool Equals(object? obj)
            {
                return Equals(obj as EmptyResult);
            }

            /// <summary>
            /// Dispatches through object.Equals to the Equals(object) override, which casts the
            /// argument to EmptyResult, so any other subclass compares as unequal.
            /// </summary>
            public sealed override bool Equals(ParseResult? other)
            {
                return ((object)this).Equals((object?)other);
            }

            /// <summary>
            /// Calls the base type comparison non-virtually, which avoids looping back through the
            /// sealed override.
            /// </summary>
            public bool Equals(EmptyResult? other)
            {
                if ((object?)this == other)
                {
                    return true;
                }

                return base.Equals(other);
            }

            public override EmptyResult Clone() => new EmptyResult(this);
        }

        public sealed partial class ErrorResult : ParseResult, IEquatable<ErrorResult>
        {
            /// <summary>
            /// Like EmptyResult, all ErrorResult instances are equal to one another, and ToString
            /// gives "InvalidCommand { }".
            /// </summary>
            protected override Type GetRuntimeType() => typeof(ErrorResult);
            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder("InvalidCommand { ");
                stringBuilder.Append(""
                    );
                if (AppendFields(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }

                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            protected override bool AppendFields(StringBuilder builder)
            {
                return base.AppendFields(builder);
            }

            public static bool operator !=(ErrorResult? left, ErrorResult? right)
            {
                return !(left == right);
            }

            public static bool operator ==(ErrorResult? left, ErrorResult? right)
            {
                if ((object?)left == right)
                {
                    return true;
                }

                if ((object?)left is null)
                {
                    return false;
                }

                return left.Equals(right);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override bool Equals(object? obj)
            {
                return Equals(obj as ErrorResult);
            }

            public sealed override bool Equals(ParseResult? other)
            {
                return ((object)this).Equals((object?)other);
            }

            public bool Equals(ErrorResult? other)
            {
                if ((object?)this == other)
                {
                    return true;
                }

                return base.Equals(other);
            }

            public override ErrorResult Clone() => new ErrorResult(this);
        }

        public sealed class CommandResult : ParseResult, IEquatable<CommandResult>
        {
            private string _sessionId;
            public CommandResult(string sessionId)
            {
                _sessionId = sessionId;
            }

            /// <summary>
            /// Copy constructor used by Clone. It copies the session id reference, and strings are
            /// immutable.
            /// </summary>
            protected CommandResult(CommandResult original) :
    base(original)
            {
                _sessionId = original._sessionId;
            }

            protected override Type GetRuntimeType() => typeof(CommandResult);
            public string GetSessionId()
            {
                return _sessionId;
            }

            /// <summary>
            /// Equality and the hash both depend on this id, so change it only while the object is
            /// not a key in a hash-based collection.
            /// </summary>
            public void SetSessionId(string value)
            {
                _sessionId = value;
            }

            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder("StartCommand { ");
                stringBuilder.Append(""
                    );
                if (AppendFields(stringBuilder))
                {
                    stringBuilder.Append(' ');
                }

                stringBuilder.Append('}');
                return stringBuilder.ToString();
            }

            /// <summary>
            /// For the id "abc", the base adds nothing and no comma is written, so ToString yields
            /// "StartCommand { SessionId = abc }". A null id appends nothing after "= ".
            /// </summary>
            protected override bool AppendFields(StringBuilder builder)
            {
                if (base.AppendFields(builder))
                {
                    builder.Append(", ");
                }

                builder.Append("SessionId = ");
                builder.Append((object?)_sessionId);
                return true;
            }

            public static bool operator !=(CommandResult? left, CommandResult? right)
            {
                return !(left == right);
            }

            public static bool operator ==(CommandResult? left, CommandResult? right)
            {
                if ((object?)left == right)
                {
                    return true;
                }

                if ((object?)left is null)
                {
                    return false;
                }

                return left.Equals(right);
            }

            public override int GetHashCode()
            {
                // Mixes the type hash with the session id hash, so CommandResults with different
                // ids usually land in different buckets. The default string comparer hashes a null
                // id without throwing.
                return base.GetHashCode() * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_sessionId);
            }

            public override bool Equals(object? obj)
            {
                return Equals(obj as CommandResult);
            }

            public sealed override bool Equals(ParseResult? other)
            {
                return ((object)this).Equals((object?)other);
            }

            /// <summary>
            /// The base call confirms that other is a non-null CommandResult, which is what makes
            /// the null-forgiving access safe. The ids are then compared ordinally, and two null
            /// ids count as equal.
            /// </summary>
            public bool Equals(CommandResult? other)
            {
                if ((object?)this == other)
                {
                    return true;
                }

                if (base.Equals(other))
                {
                    return EqualityComparer<string>.Default.Equals(_sessionId, other!._sessionId);
                }

                return false;
            }

            public override CommandResult Clone() => new CommandResult(this);
            /// <summary>
            /// Lets callers take out the id with a positional pattern such as CommandResult(var
            /// id).
            /// </summary>
            public void Deconstruct(out string value)
            {
                value = GetSessionId();
            }
        }

    }
}
