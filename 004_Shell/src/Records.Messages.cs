/*
 * Plain data structs for messages. Each struct except Profile2 carries the MessageRecord
 * attribute, and each of its fields carries a Length attribute whose argument counts up from 0 in
 * declaration order, so the argument gives a field's position within its struct. The structs have
 * no constructors, methods or validation, so any combination of values can be stored. A default
 * instance has zero numbers, false flags, DateTime.MinValue or DateTimeOffset.MinValue times, and
 * null strings, arrays and lists. Being value types they are copied on assignment, yet array and
 * list fields in a copy still refer to the same objects as the original.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The widest record here, with 44 fields numbered 0 to 43; a new field would take 44, and reusing
/// a number would give two fields the same position.
/// </summary>
[MessageRecord]
internal struct SyncRecord
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public string Name;
    [Length(2)]
    public int Version;
    [Length(3)]
    public int Revision;
    [Length(4)]
    public byte[] Hash;
    [Length(5)]
    public byte[] Signature;
    [Length(6)]
    public int Flags;
    [Length(7)]
    public int Status;
    [Length(8)]
    public int Priority;
    [Length(9)]
    public int Retries;
    [Length(10)]
    public string Title;
    [Length(11)]
    public string Description;
    [Length(12)]
    public string Owner;
    [Length(13)]
    public string Location;
    [Length(14)]
    public int Width;
    [Length(15)]
    public int Height;
    [Length(16)]
    public int Depth;
    [Length(17)]
    public int Offset;
    [Length(18)]
    public int Length;
    [Length(19)]
    public int Capacity;
    [Length(20)]
    public int Position;
    /// <summary>
    /// CreatedAt and UpdatedAt are DateTime, which keeps no offset, while the later time fields are
    /// DateTimeOffset, so comparing the two kinds needs a conversion.
    /// </summary>
    [Length(21)]
    public DateTime CreatedAt;
    [Length(22)]
    public DateTime UpdatedAt;
    [Length(23)]
    public int Sequence;
    [Length(24)]
    public byte[] Payload;
    [Length(25)]
    public int Checksum;
    [Length(26)]
    public int Mode;
    [Length(27)]
    public bool IsLocked;
    [Length(28)]
    public Shell.ProfileKind Profile;
    [Length(29)]
    public int Category;
    [Length(30)]
    public string Label;
    [Length(31)]
    public DateTimeOffset StartTime;
    [Length(32)]
    public DateTimeOffset EndTime;
    [Length(33)]
    public bool IsActive;
    [Length(34)]
    public ServicePolicy Scope;
    [Length(35)]
    public DateTimeOffset ExpiresAt;
    [Length(36)]
    public DateTimeOffset RenewedAt;
    [Length(37)]
    public string Token;
    [Length(38)]
    public int Count;
    [Length(39)]
    public int Limit;
    [Length(40)]
    public int Total;
    /// <summary>
    /// Items is null in a default instance, so code enumerating it must handle null as well as an
    /// empty list.
    /// </summary>
    [Length(41)]
    public List<DeviceSeed> Items;
    /// <summary>
    /// Size is long while Length, Capacity and Position are int, so only Size can hold values above
    /// 2,147,483,647.
    /// </summary>
    [Length(42)]
    public long Size;
    [Length(43)]
    public DateTimeOffset ModifiedAt;
}

/// <summary>
/// UserId is an int, so an unset record reports user 0 with a null name, email and display name.
/// </summary>
[MessageRecord]
internal struct AccountInfo
{
    [Length(0)]
    public int UserId;
    [Length(1)]
    public string UserName;
    [Length(2)]
    public string Email;
    [Length(3)]
    public string DisplayName;
}

/// <summary>
/// A single byte array; copying the struct copies only the reference, so writes into Data show in
/// every copy.
/// </summary>
[MessageRecord]
internal struct PayloadBlob
{
    [Length(0)]
    public byte[] Data;
}

/// <summary>
/// Entries is null until assigned, so an unset state has a session handle but no list to enumerate.
/// </summary>
[MessageRecord]
internal struct SessionState2
{
    [Length(0)]
    public SessionHandle Session;
    [Length(1)]
    public List<FileNameHolder> Entries;
}

[MessageRecord]
internal struct ProfileLink
{
    [Length(0)]
    public ConfigOperation Profile;
    [Length(1)]
    public string Key;
}

/// <summary>
/// Attempts and Timeout are plain ints with no range check, so zero or negative values are stored
/// as given.
/// </summary>
[MessageRecord]
internal struct SyncTask
{
    [Length(0)]
    public AnnotationTarget Request;
    [Length(1)]
    public int Attempts;
    [Length(2)]
    public int Timeout;
}

/// <summary>
/// A null Content and an empty Content are different states; Attributes is uint, so it ranges from
/// 0 to 4,294,967,295 and can't be negative.
/// </summary>
[MessageRecord]
internal struct FileEntry2
{
    [Length(0)]
    public string FileName;
    [Length(1)]
    public byte[] Content;
    [Length(2)]
    public string MimeType;
    [Length(3)]
    public int Version;
    [Length(4)]
    public int Revision;
    [Length(5)]
    public uint Attributes;
}

[MessageRecord]
internal struct ConnectionInfo
{
    [Length(0)]
    public Endpoint2 Endpoint;
    [Length(1)]
    public bool IsSecure;
}

/// <summary>
/// Seven bool fields default to false, so a zero-initialised instance has IsEnabled, UseCache,
/// AllowRetry and the other flags off, with a null Key and Port 0.
/// </summary>
[MessageRecord]
internal struct ClientOptions
{
    [Length(0)]
    public byte[] Key;
    [Length(1)]
    public int Port;
    [Length(2)]
    public string Host;
    [Length(3)]
    public bool IsEnabled;
    [Length(4)]
    public bool IsVerbose;
    [Length(5)]
    public bool UseCache;
    [Length(6)]
    public ServicePolicy Policy;
    [Length(7)]
    public bool IsReadOnly;
    [Length(8)]
    public bool AllowRetry;
    [Length(9)]
    public bool ShowProgress;
    [Length(10)]
    public bool Compress;
    /// <summary>
    /// Defaults to DateTime.MinValue, which is earlier than any current time.
    /// </summary>
    [Length(11)]
    public DateTime ExpiresAt;
}

/// <summary>
/// Same one-array shape as PayloadBlob, Blob2 and Chunk2, but a separate type, so values don't
/// convert between them.
/// </summary>
[MessageRecord]
internal struct Token3
{
    [Length(0)]
    public byte[] Data;
}

/// <summary>
/// Body is a string rather than bytes, Url is unchecked, and Retries and Timeout default to 0.
/// </summary>
[MessageRecord]
internal struct Request
{
    [Length(0)]
    public HttpVerb Method;
    [Length(1)]
    public int Retries;
    [Length(2)]
    public int Timeout;
    [Length(3)]
    public string Url;
    [Length(4)]
    public string Body;
    [Length(5)]
    public bool IsAsync;
}

/// <summary>
/// Count is stored apart from Items, so nothing keeps it equal to Items.Count.
/// </summary>
[MessageRecord]
internal struct Batch2
{
    [Length(0)]
    public CountRecord Owner;
    [Length(1)]
    public int Count;
    [Length(2)]
    public List<KeyValueItem> Items;
}

/// <summary>
/// Result defaults to LoginResponseCode.GenericError because that member is 0, so a record filled
/// in without setting Result reads as an error.
/// </summary>
[MessageRecord]
internal struct Credential3
{
    [Length(0)]
    public LoginResponseCode Result;
    [Length(1)]
    public byte[] Salt;
    [Length(2)]
    public byte[] Hash;
    [Length(3)]
    public string UserName;
    [Length(4)]
    public string Password;
    [Length(5)]
    public string Token;
    [Length(6)]
    public int Version;
    [Length(7)]
    public Shell.ProfileKind Profile;
    /// <summary>
    /// Attempts and Limit are independent ints; nothing here compares them, so Attempts can exceed
    /// Limit.
    /// </summary>
    [Length(8)]
    public int Attempts;
    [Length(9)]
    public int Limit;
    [Length(10)]
    public int Timeout;
    [Length(11)]
    public int Retries;
    [Length(12)]
    public string Domain;
    [Length(13)]
    public string Realm;
    [Length(14)]
    public string Issuer;
    [Length(15)]
    public bool IsVerified;
    [Length(16)]
    public bool IsLocked;
    [Length(17)]
    public bool IsExpired;
    [Length(18)]
    public bool IsEnabled;
    [Length(19)]
    public byte[] Signature;
    [Length(20)]
    public byte[] Key;
}

[MessageRecord]
internal struct Counter3
{
    [Length(0)]
    public int Value;
}

/// <summary>
/// Members is null and Id is 0 until assigned.
/// </summary>
[MessageRecord]
internal struct Group2
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public List<GroupMember> Members;
}

[MessageRecord]
internal struct Label3
{
    [Length(0)]
    public string Text;
}

/// <summary>
/// Nothing ties Start, End and Step together: Start may exceed End and Step may be 0, while
/// IsInclusive defaults to false.
/// </summary>
[MessageRecord]
internal struct Range
{
    [Length(0)]
    public int Start;
    [Length(1)]
    public int End;
    [Length(2)]
    public int Step;
    [Length(3)]
    public string Name;
    [Length(4)]
    public Endpoint2 Min;
    [Length(5)]
    public Endpoint2 Max;
    [Length(6)]
    public bool IsInclusive;
}

/// <summary>
/// Holds Major, Minor and Build only; Version22 adds a Label, and the two types don't convert into
/// each other.
/// </summary>
[MessageRecord]
internal struct Version2
{
    [Length(0)]
    public int Major;
    [Length(1)]
    public int Minor;
    [Length(2)]
    public int Build;
}

[MessageRecord]
internal struct Blob2
{
    [Length(0)]
    public byte[] Data;
}

/// <summary>
/// Length and Type are stored as given with no check against any content, and Flags defaults to 0.
/// </summary>
[MessageRecord]
internal struct Header
{
    [Length(0)]
    public int Version;
    [Length(1)]
    public string Name;
    [Length(2)]
    public int Length;
    [Length(3)]
    public string Type;
    [Length(4)]
    public int Flags;
}

[MessageRecord]
internal struct Tag
{
    [Length(0)]
    public string Value;
}

/// <summary>
/// Id is a string here, unlike the int Ids elsewhere, so a missing Id is null rather than 0.
/// </summary>
[MessageRecord]
internal struct Subscription
{
    [Length(0)]
    public string Id;
    [Length(1)]
    public int Level;
    [Length(2)]
    public SubscriptionTarget Target;
    [Length(3)]
    public string Label;
    [Length(4)]
    public SubscriptionSource Source;
    [Length(5)]
    public SubscriptionFilter Filter;
    [Length(6)]
    public DateTimeOffset Created;
    [Length(7)]
    public DateTimeOffset Updated;
}

[MessageRecord]
internal struct Link2
{
    [Length(0)]
    public LinkSource Source;
    [Length(1)]
    public string Key;
    [Length(2)]
    public string Value;
}

/// <summary>
/// Data and Names are separate fields, so nothing keeps the number of names in step with the bytes.
/// </summary>
[MessageRecord]
internal struct Bundle
{
    [Length(0)]
    public byte[] Data;
    [Length(1)]
    public List<string> Names;
}

[MessageRecord]
internal struct Pair2
{
    [Length(0)]
    public int Index;
    [Length(1)]
    public string Value;
}

[MessageRecord]
internal struct Slot
{
    [Length(0)]
    public ModelRecord Owner;
    [Length(1)]
    public int Index;
}

/// <summary>
/// ChunkSize and Mask are uint while Size and Timestamp are long; nothing here rules out a
/// ChunkSize of 0.
/// </summary>
[MessageRecord]
internal struct Metadata2
{
    [Length(0)]
    public Endpoint2 Owner;
    [Length(1)]
    public uint ChunkSize;
    [Length(2)]
    public uint Mask;
    [Length(3)]
    public long Size;
    [Length(4)]
    public int Count;
    [Length(5)]
    public int Limit;
    [Length(6)]
    public string Title;
    [Length(7)]
    public string Description;
    [Length(8)]
    public string Author;
    [Length(9)]
    public int Version;
    [Length(10)]
    public long Timestamp;
}

/// <summary>
/// A single int; Marker5 has the same shape under another name, so values can't be assigned across
/// without copying the field.
/// </summary>
[MessageRecord]
internal struct Marker4
{
    [Length(0)]
    public int Index;
}

[MessageRecord]
internal struct Ticket
{
    [Length(0)]
    public int Number;
}

/// <summary>
/// A default Entry has Kind equal to the EntryKind value 0 and CreatedAt at DateTime.MinValue.
/// </summary>
[MessageRecord]
internal struct Entry
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public string Name;
    [Length(2)]
    public string Path;
    [Length(3)]
    public EntryKind Kind;
    [Length(4)]
    public DateTime CreatedAt;
}

/// <summary>
/// Content bytes plus descriptive strings; Title, Format and the other fields are not checked
/// against Content.
/// </summary>
[MessageRecord]
internal struct Document
{
    [Length(0)]
    public byte[] Content;
    [Length(1)]
    public string Title;
    [Length(2)]
    public string Format;
    [Length(3)]
    public DocumentStyle Style;
    [Length(4)]
    public DocumentSource Source;
}

[MessageRecord]
internal struct Cursor2
{
    [Length(0)]
    public int Position;
}

/// <summary>
/// Four strings, each null by default; nothing checks the format of Email or Phone.
/// </summary>
[MessageRecord]
internal struct Identity
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public string Email;
    [Length(2)]
    public string Phone;
    [Length(3)]
    public string Address;
}

/// <summary>
/// Index defaults to 0, so by Index alone an unset Selection can't be told apart from a choice of
/// the first item.
/// </summary>
[MessageRecord]
internal struct Selection
{
    [Length(0)]
    public int Index;
    [Length(1)]
    public SelectionChoice Choice;
}

/// <summary>
/// The only struct here without MessageRecord or Length attributes, so its fields carry no position
/// numbers.
/// </summary>
internal struct Profile2
{
    public string FirstName;
    public string LastName;
    public int Rank;
    public int Score;
    public string City;
    public string Region;
    public string Country;
    public string PostalCode;
}

/// <summary>
/// IsRead defaults to false; Payload bytes and the Body string are separate fields, so a message
/// can carry both or neither.
/// </summary>
[MessageRecord]
internal struct Message2
{
    [Length(0)]
    public byte[] Payload;
    [Length(1)]
    public DateTimeOffset SentAt;
    [Length(2)]
    public string Subject;
    [Length(3)]
    public string Sender;
    [Length(4)]
    public string Recipient;
    [Length(5)]
    public bool IsRead;
    [Length(6)]
    public string Body;
}

/// <summary>
/// Offset and Length are ints with no check that they fall inside Body or any other array; for
/// example Offset 10 with Length 5 beside a 12-byte Body is storable.
/// </summary>
[MessageRecord]
internal struct Package
{
    [Length(0)]
    public int Version;
    [Length(1)]
    public byte[] Header;
    [Length(2)]
    public byte[] Body;
    [Length(3)]
    public byte[] Signature;
    [Length(4)]
    public int Offset;
    [Length(5)]
    public int Length;
    [Length(6)]
    public string Name;
    [Length(7)]
    public string Path;
}

/// <summary>
/// Width, Height, Depth, Columns and Rows are ints that default to 0, and Mode holds the ConfigMode
/// value 0 unless set.
/// </summary>
[MessageRecord]
internal struct Config
{
    [Length(0)]
    public int Width;
    [Length(1)]
    public int Height;
    [Length(2)]
    public int Depth;
    [Length(3)]
    public int Columns;
    [Length(4)]
    public int Rows;
    [Length(5)]
    public ConfigMode Mode;
    [Length(6)]
    public string Label;
}

/// <summary>
/// Eighteen fields numbered 0 to 17; the layout and timing values are all plain ints, so Opacity
/// and Scale carry no built-in range.
/// </summary>
[MessageRecord]
internal struct UserSettings
{
    [Length(0)]
    public ConfigOperation Owner;
    [Length(1)]
    public string Name;
    [Length(2)]
    public int Columns;
    [Length(3)]
    public int Rows;
    [Length(4)]
    public int Padding;
    [Length(5)]
    public int Margin;
    [Length(6)]
    public int Spacing;
    [Length(7)]
    public int Opacity;
    [Length(8)]
    public int Scale;
    [Length(9)]
    public int Timeout;
    [Length(10)]
    public int Retries;
    [Length(11)]
    public int Delay;
    [Length(12)]
    public int Level;
    [Length(13)]
    public int Priority;
    [Length(14)]
    public string Title;
    [Length(15)]
    public string Subtitle;
    [Length(16)]
    public string Footer;
    [Length(17)]
    public string Caption;
}

[MessageRecord]
internal struct Chunk2
{
    [Length(0)]
    public byte[] Data;
}

/// <summary>
/// Roles is a List&lt;string&gt; that is null until assigned, and ExpiresAt defaults to
/// DateTimeOffset.MinValue.
/// </summary>
[MessageRecord]
internal struct Session
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public SelectionChoice Owner;
    [Length(2)]
    public DateTimeOffset ExpiresAt;
    [Length(3)]
    public List<string> Roles;
}

/// <summary>
/// Holds one nested field; if SurfaceState is a struct it is copied with the wrapper, and if it is
/// a class only its reference is.
/// </summary>
[MessageRecord]
internal struct Wrapper2
{
    [Length(0)]
    public SurfaceState Inner;
}

/// <summary>
/// Low and High are separate unsigned fields, each ranging from 0 to 4,294,967,295; Hash and
/// Algorithm are independent, so nothing ties the bytes to the named algorithm.
/// </summary>
[MessageRecord]
internal struct SignatureRecord
{
    [Length(0)]
    public uint Low;
    [Length(1)]
    public uint High;
    [Length(2)]
    public byte[] Hash;
    [Length(3)]
    public string Algorithm;
    [Length(4)]
    public int Version;
    [Length(5)]
    public int Revision;
    [Length(6)]
    public string Title;
    [Length(7)]
    public string Description;
    [Length(8)]
    public string Author;
    [Length(9)]
    public string Publisher;
    [Length(10)]
    public string Category;
    [Length(11)]
    public string Keywords;
    [Length(12)]
    public string Notes;
}

/// <summary>
/// Header and Payload are separate arrays, and Width, Height, Depth and Offset are ints with no
/// range checks.
/// </summary>
[MessageRecord]
internal struct Frame4
{
    [Length(0)]
    public CommandKind Owner;
    [Length(1)]
    public ConnectionKind Kind;
    [Length(2)]
    public int Id;
    [Length(3)]
    public byte[] Header;
    [Length(4)]
    public byte[] Payload;
    [Length(5)]
    public int Width;
    [Length(6)]
    public int Height;
    [Length(7)]
    public int Depth;
    [Length(8)]
    public int Offset;
    [Length(9)]
    public string Name;
    [Length(10)]
    public string Path;
}

[MessageRecord]
internal struct Marker5
{
    [Length(0)]
    public int Ordinal;
}

/// <summary>
/// Three uint parts and an int Sign at positions 0 to 3; Sign is the only signed field, so only it
/// can hold negatives.
/// </summary>
[MessageRecord]
internal struct Stamp
{
    [Length(0)]
    public uint Low;
    [Length(1)]
    public uint Mid;
    [Length(2)]
    public uint High;
    [Length(3)]
    public int Sign;
}

/// <summary>
/// Nothing checks that Start is not after End, so a reversed window is stored as given.
/// </summary>
[MessageRecord]
internal struct Window2
{
    [Length(0)]
    public DateTimeOffset Start;
    [Length(1)]
    public DateTimeOffset End;
}

/// <summary>
/// IsVisible and IsSelected default to false, so a default item reads as neither visible nor
/// selected.
/// </summary>
[MessageRecord]
internal struct Item2
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public ItemOwner Owner;
    [Length(2)]
    public bool IsVisible;
    [Length(3)]
    public bool IsSelected;
    [Length(4)]
    public string Title;
    [Length(5)]
    public int Rank;
}

/// <summary>
/// Length is kept apart from Data, so nothing keeps it equal to Data.Length; for example Length 8
/// beside a 4-byte array is storable.
/// </summary>
[MessageRecord]
internal struct Buffer3
{
    [Length(0)]
    public byte[] Data;
    [Length(1)]
    public int Length;
    [Length(2)]
    public string Name;
}

/// <summary>
/// Same single-string shape as Label3 and Tag, but a distinct type.
/// </summary>
[MessageRecord]
internal struct Label22
{
    [Length(0)]
    public string Text;
}

/// <summary>
/// Holds Start and End only, with no ordering check, and is unrelated to Range beyond those two
/// field names.
/// </summary>
[MessageRecord]
internal struct Range2
{
    [Length(0)]
    public int Start;
    [Length(1)]
    public int End;
}

/// <summary>
/// ArrayList holds object references, so value-type items are boxed, and each read needs a cast
/// that throws InvalidCastException when the item has another type.
/// </summary>
[MessageRecord]
internal struct ListHolder
{
    [Length(0)]
    public ArrayList Items;
}

/// <summary>
/// IsEnabled, IsDebug and IsRequired default to false and Limit to 0.
/// </summary>
[MessageRecord]
internal struct Options2
{
    [Length(0)]
    public int Limit;
    [Length(1)]
    public string Name;
    [Length(2)]
    public bool IsEnabled;
    [Length(3)]
    public bool IsDebug;
    [Length(4)]
    public bool IsRequired;
    [Length(5)]
    public ServicePolicy Policy;
}

/// <summary>
/// Length is stored apart from Data, as in Buffer3, so nothing keeps the two equal.
/// </summary>
[MessageRecord]
internal struct Envelope2
{
    [Length(0)]
    public EnvelopeOwner Owner;
    [Length(1)]
    public byte[] Data;
    [Length(2)]
    public int Length;
}

/// <summary>
/// Attempts, Limit and IsLocked are independent, so nothing here sets IsLocked when Attempts
/// reaches Limit.
/// </summary>
[MessageRecord]
internal struct Credentials2
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public string Name;
    [Length(2)]
    public int Attempts;
    [Length(3)]
    public int Limit;
    [Length(4)]
    public bool IsLocked;
    [Length(5)]
    public ServicePolicy Policy;
}

/// <summary>
/// Eighteen fields numbered 0 to 17, mostly strings that are null by default; IsDefault sits at
/// position 1, between FirstName and the address lines.
/// </summary>
[MessageRecord]
internal struct ContactInfo2
{
    [Length(0)]
    public string FirstName;
    [Length(1)]
    public bool IsDefault;
    [Length(2)]
    public string Line1;
    [Length(3)]
    public string Line2;
    [Length(4)]
    public string City;
    [Length(5)]
    public string Region;
    [Length(6)]
    public string PostalCode;
    [Length(7)]
    public string Country;
    [Length(8)]
    public string Phone;
    [Length(9)]
    public string Mobile;
    [Length(10)]
    public string Email;
    [Length(11)]
    public string Website;
    [Length(12)]
    public string Fax;
    [Length(13)]
    public string Company;
    [Length(14)]
    public string Department;
    [Length(15)]
    public string Title;
    [Length(16)]
    public int Priority;
    [Length(17)]
    public int Score;
}

/// <summary>
/// Unlike the single-array records, this one pairs Data with an Endpoint2 owner.
/// </summary>
[MessageRecord]
internal struct Chunk22
{
    [Length(0)]
    public byte[] Data;
    [Length(1)]
    public Endpoint2 Owner;
}

[MessageRecord]
internal struct Version22
{
    [Length(0)]
    public int Major;
    [Length(1)]
    public int Minor;
    [Length(2)]
    public int Build;
    [Length(3)]
    public string Label;
}

[MessageRecord]
internal struct Holder2
{
    [Length(0)]
    public ItemHolder2 Owner;
}

/// <summary>
/// Ticks is long while Low and High are uint; the struct stores them independently and derives
/// nothing from them.
/// </summary>
[MessageRecord]
internal struct Stamp2
{
    [Length(0)]
    public uint Low;
    [Length(1)]
    public uint High;
    [Length(2)]
    public long Ticks;
    [Length(3)]
    public int Flags;
}

[MessageRecord]
internal struct Counter22
{
    [Length(0)]
    public int Value;
}

/// <summary>
/// The Keys list and the Data bytes are independent, and Keys is null by default.
/// </summary>
[MessageRecord]
internal struct Bundle2
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public List<KeyEntry> Keys;
    [Length(2)]
    public byte[] Data;
}

[MessageRecord]
internal struct Pair22
{
    [Length(0)]
    public OwnerRef Owner;
    [Length(1)]
    public ServiceRecord Target;
}

/// <summary>
/// Flags is uint, unlike the int Flags in Header and SyncRecord, so the same bits read differently;
/// with only the top bit set it reads 2,147,483,648 here but -2,147,483,648 as int.
/// </summary>
[MessageRecord]
internal struct Stamp3
{
    [Length(0)]
    public uint Flags;
    [Length(1)]
    public int Index;
    [Length(2)]
    public string Name;
}

[MessageRecord]
internal struct Wrapper22
{
    [Length(0)]
    public PackageInner Inner;
}

/// <summary>
/// Owner is the Document struct held by value, so copying a Pair3 copies the Document's fields too,
/// while its Content array stays shared.
/// </summary>
[MessageRecord]
internal struct Pair3
{
    [Length(0)]
    public Document Owner;
    [Length(1)]
    public ProfileOwner Target;
}

/// <summary>
/// A single bool; a default Flag2 holds false.
/// </summary>
[MessageRecord]
internal struct Flag2
{
    [Length(0)]
    public bool Value;
}

/// <summary>
/// Offset, Length and Data are independent, so an Offset past the end of Data is storable; Flags is
/// uint.
/// </summary>
[MessageRecord]
internal struct Header2
{
    [Length(0)]
    public byte[] Data;
    [Length(1)]
    public int Length;
    [Length(2)]
    public string Name;
    [Length(3)]
    public string Path;
    [Length(4)]
    public int Version;
    [Length(5)]
    public uint Flags;
    [Length(6)]
    public int Offset;
}

/// <summary>
/// Nineteen fields numbered 0 to 18; Width and Height are uint, so they can't be negative, while
/// Count and Rank are int.
/// </summary>
[MessageRecord]
internal struct Record22
{
    [Length(0)]
    public ActivationResult Owner;
    [Length(1)]
    public byte[] Data;
    [Length(2)]
    public string Name;
    [Length(3)]
    public uint Flags;
    [Length(4)]
    public uint Width;
    [Length(5)]
    public uint Height;
    [Length(6)]
    public string Title;
    [Length(7)]
    public string Author;
    [Length(8)]
    public string Source;
    [Length(9)]
    public string Target;
    [Length(10)]
    public Shell.ProfileKind Profile;
    [Length(11)]
    public int Count;
    [Length(12)]
    public bool IsDefault;
    [Length(13)]
    public string Label;
    [Length(14)]
    public string Description;
    [Length(15)]
    public Endpoint2 Limit;
    [Length(16)]
    public int Rank;
    [Length(17)]
    public bool IsLocked;
    [Length(18)]
    public bool IsHidden;
}
