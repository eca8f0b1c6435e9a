/*
 * Declares the record types the shell works with, nearly all structs marked WireFormat whose
 * fields each carry a Length attribute numbered from 0 in declaration order without gaps. Structs
 * copy by value, but their string, array and list fields are references, so a copied record still
 * shares those objects with the one it came from. FileTransferEntry and ServiceRecord are classes
 * and so are shared rather than copied, ConfigRecord and MessageEventArgs3 carry no attributes,
 * and FixedBuffer and FixedArray are inline arrays rather than records. Several records repeat the
 * shape of others, which is noted where their indices agree or differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Shell;

[WireFormat]
internal partial struct SessionRecord
{
    /// <summary>
    /// SessionRecord numbers its fields 0 through 52. Its times mix DateTime (Created, Modified,
    /// LastSeen) with DateTimeOffset (ValidFrom, ValidTo, StartedAt, EndedAt, LastChanged), so only
    /// the second group keeps an offset from UTC. A zeroed record has null KeyData, ExtraData,
    /// Thumbnail and Seeds and DateTime.MinValue in each DateTime field.
    /// </summary>
    [Length(0)]
    public int Id;
    [Length(1)]
    public string Name;
    [Length(2)]
    public int Kind;
    [Length(3)]
    public int State;
    [Length(4)]
    public byte[] KeyData;
    [Length(5)]
    public byte[] ExtraData;
    [Length(6)]
    public int Width;
    [Length(7)]
    public int Height;
    [Length(8)]
    public int Depth;
    [Length(9)]
    public long Size;
    [Length(10)]
    public string Address;
    [Length(11)]
    public string Description;
    [Length(12)]
    public string Token;
    /// <summary>
    /// Version is a string kept beside the numeric MajorVersion, MinorVersion and BuildNumber at 38
    /// to 40; nothing in this struct keeps the string and the numbers in step.
    /// </summary>
    [Length(13)]
    public string Version;
    [Length(14)]
    public int Flags;
    /// <summary>
    /// A plain int cannot be null, so a record whose port was never set reads 0, where
    /// IDeviceRecord.Port would be null.
    /// </summary>
    [Length(15)]
    public int Port;
    [Length(16)]
    public int Options;
    [Length(17)]
    public int Count;
    [Length(18)]
    public int Limit;
    [Length(19)]
    public int Priority;
    [Length(20)]
    public int Timeout;
    [Length(21)]
    public DateTime Created;
    [Length(22)]
    public DateTime Modified;
    [Length(23)]
    public int Revision;
    [Length(24)]
    public byte[] Thumbnail;
    [Length(25)]
    public int GroupId;
    [Length(26)]
    public int OwnerId;
    [Length(27)]
    public bool IsEnabled;
    [Length(28)]
    public Shell.PlatformKind Platform;
    [Length(29)]
    public int Channel;
    [Length(30)]
    public string Comment;
    [Length(31)]
    public DateTimeOffset ValidFrom;
    [Length(32)]
    public DateTimeOffset ValidTo;
    [Length(33)]
    public bool IsShared;
    [Length(34)]
    public ServicePolicy Policy;
    [Length(35)]
    public DateTimeOffset StartedAt;
    [Length(36)]
    public DateTimeOffset EndedAt;
    [Length(37)]
    public string Location;
    [Length(38)]
    public int MajorVersion;
    [Length(39)]
    public int MinorVersion;
    [Length(40)]
    public int BuildNumber;
    /// <summary>
    /// Copying a SessionRecord copies only this list reference, so both copies add to and read the
    /// same list.
    /// </summary>
    [Length(41)]
    public List<DeviceSeed> Seeds;
    [Length(42)]
    public string Label;
    [Length(43)]
    public int Retries;
    [Length(44)]
    public int Interval;
    [Length(45)]
    public long Traffic;
    [Length(46)]
    public bool IsOnline;
    [Length(47)]
    public bool IsLocked;
    [Length(48)]
    public DateTime LastSeen;
    [Length(49)]
    public DateTimeOffset LastChanged;
    [Length(50)]
    public string Tag;
    [Length(51)]
    public string Note;
    [Length(52)]
    public string Extra;
}

/// <summary>
/// Id here is a string, as in AccountRecord, where most other records here use an int Id. ValidFrom
/// and ValidTo are independent DateTimeOffset values, and nothing in this struct orders them.
/// </summary>
[WireFormat]
internal struct PolicyRecord
{
    [Length(0)]
    public string Id;
    [Length(1)]
    public string Name;
    [Length(2)]
    public string Description;
    [Length(3)]
    public string Owner;
    [Length(4)]
    public DateTimeOffset ValidFrom;
    [Length(5)]
    public DateTimeOffset ValidTo;
    [Length(6)]
    public List<PolicyEntry> Entries;
}

/// <summary>
/// ScanResult and ScanGroup match field for field and index for index except at 3, where ScanResult
/// holds SyncRecords and ScanGroup holds Servers.
/// </summary>
[WireFormat]
internal struct ScanResult
{
    [Length(0)]
    public int Count;
    [Length(1)]
    public ScanInfo Info;
    [Length(2)]
    public List<Credentials2> Credentials;
    [Length(3)]
    public List<SyncRecord> SyncRecords;
    [Length(4)]
    public List<FileRecord> Files;
    [Length(5)]
    public List<ScanItem> Items;
    [Length(6)]
    public List<KeyValueItem> Entries;
}

/// <summary>
/// AuthenticationFailed is AuthResult's 0 value, so a default AuthOutcomeHolder, or one whose
/// Result was never set, reads as failed.
/// </summary>
[WireFormat]
internal struct AuthOutcomeHolder
{
    [Length(0)]
    public AuthResult Result;
}

[WireFormat]
internal struct TextValue2
{
    [Length(0)]
    public string Text;
}

/// <summary>
/// CountedItem and CountRecord have the same two fields at the same indices, Count at 0 and Mode at
/// 1.
/// </summary>
[WireFormat]
internal struct CountedItem
{
    [Length(0)]
    public int Count;
    [Length(1)]
    public ConfigMode Mode;
}

[WireFormat]
internal struct FileEntry4
{
    [Length(0)]
    public FileKind Kind;
    [Length(1)]
    public string Name;
    [Length(2)]
    public int Index;
    [Length(3)]
    public bool IsDirectory;
    [Length(4)]
    public byte[] Data;
    /// <summary>
    /// Size, Offset and Checksum are uint, so each holds 0 to 4,294,967,295. A long length above
    /// that fits only through a cast, and an unchecked cast keeps the low 32 bits, so 4,294,967,296
    /// becomes 0. Size is stored apart from Data, so it can differ from Data.Length.
    /// </summary>
    [Length(5)]
    public uint Size;
    [Length(6)]
    public uint Offset;
    [Length(7)]
    public uint Checksum;
    [Length(8)]
    public string Path;
    [Length(9)]
    public string Owner;
    [Length(10)]
    public string Version;
    [Length(11)]
    public string Description;
    [Length(12)]
    public Shell.PlatformKind Platform;
    [Length(13)]
    public bool IsHidden;
}

[WireFormat]
internal struct LogLine
{
    [Length(0)]
    public int Level;
    [Length(1)]
    public string Source;
    [Length(2)]
    public string Message;
}

/// <summary>
/// Counter4, IntHolder, IntHolder2 and ValueHolder each hold a single int named Value at index 0
/// and differ only in their type names.
/// </summary>
[WireFormat]
internal struct Counter4
{
    [Length(0)]
    public int Value;
}

/// <summary>
/// Length is a separate field, so its value and Data.Length can differ; a zeroed chunk has Data
/// null and Length 0.
/// </summary>
[WireFormat]
internal struct DataChunk
{
    [Length(0)]
    public FrameData Frame;
    [Length(1)]
    public byte[] Data;
    [Length(2)]
    public int Length;
}

/// <summary>
/// ByteRange2 bounds a range with Start and End, while Range4 uses Start and Length. A range of 5
/// elements starting at 10 is Start 10, Length 5 in Range4, but its End here depends on whether End
/// counts inclusively, which this struct does not fix.
/// </summary>
[WireFormat]
internal struct ByteRange2
{
    [Length(0)]
    public int Start;
    [Length(1)]
    public int End;
    [Length(2)]
    public string Label;
}

[WireFormat]
internal struct TaggedValue
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public string Tag;
    [Length(2)]
    public int Value;
    [Length(3)]
    public int Flags;
}

/// <summary>
/// ByteBuffer and BlockRecord have the same shape, Data at 0 and Length at 1, and in both Length is
/// kept apart from the array's own length.
/// </summary>
[WireFormat]
internal struct ByteBuffer
{
    [Length(0)]
    public byte[] Data;
    [Length(1)]
    public int Length;
}

/// <summary>
/// NamedBlob and NamedPayload put Data at 0 and Name at 1, while NamedBlob2 reverses this with Name
/// at 0 and Data at 1, so the three hold the same pair of fields but do not line up by index.
/// </summary>
[WireFormat]
internal struct NamedBlob
{
    [Length(0)]
    public byte[] Data;
    [Length(1)]
    public string Name;
}

[WireFormat]
internal struct JobRecord
{
    [Length(0)]
    public IndexedPayload Payload;
    [Length(1)]
    public int Count;
    [Length(2)]
    public List<KeyValueItem> Entries;
}

/// <summary>
/// ItemRecord is a struct, so an element read from Sessions is a copy: changing it does not change
/// the list until it is written back through the indexer, and assigning a field directly on
/// Sessions[i] does not compile.
/// </summary>
[WireFormat]
internal struct ProfileHolder
{
    [Length(0)]
    public List<ItemRecord> Sessions;
    [Length(1)]
    public ConnectionStatus Status;
}

[WireFormat]
internal struct ErrorInfo3
{
    [Length(0)]
    public int Code;
    [Length(1)]
    public string Message;
}

[WireFormat]
internal struct ClientInfo2
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public string Name;
    [Length(2)]
    public string Version;
    [Length(3)]
    public string Host;
}

/// <summary>
/// ServiceRecord is a class, so copying this holder leaves both copies pointing at one
/// ServiceRecord, and a default holder has Target null.
/// </summary>
[WireFormat]
internal struct ServiceHolder2
{
    [Length(0)]
    public ServiceRecord Target;
}

/// <summary>
/// FileTransferEntry is a class, so copies share one instance, unlike the struct records around it.
/// </summary>
[WireFormat]
internal sealed class FileTransferEntry
{
    [Length(0)]
    public string SourceDirectory;
    [Length(1)]
    public string FileName;
    [Length(2)]
    public string TargetDirectory;
    [Length(3)]
    public bool IsFolder;
}

[WireFormat]
internal struct TimedValue
{
    [Length(0)]
    public string Value;
    [Length(1)]
    public DateTime Timestamp;
}

[WireFormat]
internal struct VersionInfo
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public int Major;
    [Length(2)]
    public int Minor;
    [Length(3)]
    public int Build;
}

/// <summary>
/// Message is a public field rather than a property and starts null; ErrorHandler callbacks receive
/// it through their e argument.
/// </summary>
internal sealed class MessageEventArgs3 : EventArgs
{
    public string Message;
}

/// <summary>
/// Items is an untyped ArrayList, so each element is an object: value types are boxed when added,
/// must be cast back when read, and a cast to the wrong type throws InvalidCastException at run
/// time.
/// </summary>
[WireFormat]
internal struct ArrayHolder
{
    [Length(0)]
    public int Count;
    [Length(1)]
    public Endpoint2 Endpoint;
    [Length(2)]
    public ArrayList Items;
}

/// <summary>
/// Triple and TripleInt have the same shape, three ints First, Second and Third at indices 0 to 2.
/// </summary>
[WireFormat]
internal struct Triple
{
    [Length(0)]
    public int First;
    [Length(1)]
    public int Second;
    [Length(2)]
    public int Third;
}

[WireFormat]
internal struct TargetRef
{
    [Length(0)]
    public LayoutNode Node;
    [Length(1)]
    public int Index;
}

[WireFormat]
internal struct NameHolder
{
    [Length(0)]
    public string Name;
}

/// <summary>
/// Success is OperationResult's 0 value, so a default LoginHolder reads as Success with Service
/// null, which is the reverse of AuthOutcomeHolder, where 0 means failure.
/// </summary>
[WireFormat]
internal struct LoginHolder
{
    [Length(0)]
    public OperationResult Result;
    [Length(1)]
    public ServiceRecord Service;
}

[WireFormat]
internal struct Range4
{
    [Length(0)]
    public int Start;
    [Length(1)]
    public int Length;
}

[WireFormat]
internal struct SizedItem
{
    [Length(0)]
    public int Width;
    [Length(1)]
    public int Height;
    [Length(2)]
    public ConfigMode Mode;
}

[WireFormat]
internal struct IdHolder
{
    [Length(0)]
    public int Id;
}

[WireFormat]
internal struct ValueHolder
{
    [Length(0)]
    public int Value;
}

[WireFormat]
internal struct TextHolder2
{
    [Length(0)]
    public string Text;
}

[WireFormat]
internal struct PayloadRecord
{
    [Length(0)]
    public byte[] Data;
    [Length(1)]
    public int Length;
    [Length(2)]
    public Shell.PlatformKind Platform;
    [Length(3)]
    public string Name;
    [Length(4)]
    public PayloadKind Kind;
}

[WireFormat]
internal struct IndexedText
{
    [Length(0)]
    public int Index;
    [Length(1)]
    public string Text;
}

[WireFormat]
internal struct IndexedName
{
    [Length(0)]
    public int Index;
    [Length(1)]
    public string Name;
}

/// <summary>
/// ArchiveRecord and TransferRecord agree at every index except 5 and 6, where this struct holds
/// the Groups and SharedGroups lists and TransferRecord holds the Source and Target strings. Both
/// keep Width and Height beside Left, Top, Right and Bottom, and neither derives one set from the
/// other: Left 10 and Right 110 need not come with Width 100.
/// </summary>
[WireFormat]
internal struct ArchiveRecord
{
    [Length(0)]
    public uint Version;
    [Length(1)]
    public uint Build;
    [Length(2)]
    public long Size;
    [Length(3)]
    public byte[] KeyData;
    [Length(4)]
    public byte[] Signature;
    [Length(5)]
    public List<Group> Groups;
    [Length(6)]
    public List<Group> SharedGroups;
    [Length(7)]
    public int Width;
    [Length(8)]
    public int Height;
    [Length(9)]
    public int Depth;
    [Length(10)]
    public int Left;
    [Length(11)]
    public int Top;
    [Length(12)]
    public int Right;
    [Length(13)]
    public int Bottom;
    [Length(14)]
    public int Columns;
    [Length(15)]
    public int Rows;
    [Length(16)]
    public int Flags;
    [Length(17)]
    public byte[] Thumbnail;
    [Length(18)]
    public string Name;
    [Length(19)]
    public int Count;
    [Length(20)]
    public int Limit;
    [Length(21)]
    public string Description;
    [Length(22)]
    public int State;
    [Length(23)]
    public List<Cell> Cells;
    [Length(24)]
    public long Timestamp;
}

[WireFormat]
internal struct IntHolder
{
    [Length(0)]
    public int Value;
}

[WireFormat]
internal struct StringHolder
{
    [Length(0)]
    public string Value;
}

[WireFormat]
internal struct BindingHolder2
{
    [Length(0)]
    public BindingInfo Binding;
    [Length(1)]
    public List<BindingItem> Items;
}

[WireFormat]
internal struct TimestampedItem
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public DateTime Timestamp;
    [Length(2)]
    public StampKind Kind;
}

/// <summary>
/// InlineArray(74) lays out 74 consecutive T values inside the struct, with its one field as the
/// first element, so an instance is indexed 0 to 73 and converts to Span&lt;T&gt;. A struct with
/// this attribute must declare exactly one instance field. LayoutKind.Auto lets the runtime choose
/// the layout.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
[System.Runtime.CompilerServices.InlineArray(74)]
internal struct FixedBuffer<T>
{
    private T element;
}

[WireFormat]
internal struct LabelHolder2
{
    [Length(0)]
    public string Label;
}

[WireFormat]
internal struct StampRecord
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public bool IsFolder;
    /// <summary>
    /// Size and Modified are stored as separate values, so nothing here keeps them in step.
    /// </summary>
    [Length(2)]
    public long Size;
    [Length(3)]
    public DateTime Modified;
}

[WireFormat]
internal struct TransferRecord
{
    [Length(0)]
    public uint Version;
    [Length(1)]
    public uint Build;
    [Length(2)]
    public long Size;
    [Length(3)]
    public byte[] KeyData;
    [Length(4)]
    public byte[] Signature;
    [Length(5)]
    public string Source;
    [Length(6)]
    public string Target;
    [Length(7)]
    public int Width;
    [Length(8)]
    public int Height;
    [Length(9)]
    public int Depth;
    [Length(10)]
    public int Left;
    [Length(11)]
    public int Top;
    [Length(12)]
    public int Right;
    [Length(13)]
    public int Bottom;
    [Length(14)]
    public int Columns;
    [Length(15)]
    public int Rows;
    [Length(16)]
    public int Flags;
    [Length(17)]
    public byte[] Thumbnail;
    [Length(18)]
    public string Name;
    [Length(19)]
    public int Count;
    [Length(20)]
    public int Limit;
    [Length(21)]
    public string Description;
    [Length(22)]
    public int State;
    [Length(23)]
    public List<Cell> Cells;
    [Length(24)]
    public long Timestamp;
}

[WireFormat]
internal struct NamedPayload
{
    [Length(0)]
    public byte[] Data;
    [Length(1)]
    public string Name;
}

[WireFormat]
internal struct ListHolder2
{
    [Length(0)]
    public ArrayList Items;
}

[WireFormat]
internal struct NamedCount
{
    [Length(0)]
    public int Count;
    [Length(1)]
    public string Name;
}

/// <summary>
/// Size and Capacity are independent ints, and nothing here keeps Size at or below Capacity. Mode
/// and FallbackMode are both ConfigMode and are set separately.
/// </summary>
[WireFormat]
internal struct SlotRecord
{
    [Length(0)]
    public int Index;
    [Length(1)]
    public int Size;
    [Length(2)]
    public ConfigMode Mode;
    [Length(3)]
    public int Capacity;
    [Length(4)]
    public ConfigMode FallbackMode;
    [Length(5)]
    public ServicePolicy Policy;
}

[WireFormat]
internal partial struct DeviceRecord
{
    /// <summary>
    /// ActivationResult starts at 1, so a DeviceRecord whose Result was never set holds 0, which
    /// matches no member. A switch over the named cases falls through to default, and
    /// Enum.IsDefined returns false for it.
    /// </summary>
    [Length(0)]
    public ActivationResult Result;
    [Length(1)]
    public byte[] KeyData;
    [Length(2)]
    public string Name;
    [Length(3)]
    public uint Major;
    [Length(4)]
    public uint Minor;
    [Length(5)]
    public long Size;
    [Length(6)]
    public string Address;
    [Length(7)]
    public string Description;
    [Length(8)]
    public string Token;
    [Length(9)]
    public string Version;
    [Length(10)]
    public Shell.PlatformKind Platform;
    [Length(11)]
    public int Port;
    [Length(12)]
    public bool IsOnline;
    [Length(13)]
    public string Host;
    [Length(14)]
    public string Comment;
    [Length(15)]
    public Endpoint2 Endpoint;
    [Length(16)]
    public int Channel;
    [Length(17)]
    public bool IsShared;
    [Length(18)]
    public bool IsLocked;
}

[WireFormat]
internal struct PositionRecord
{
    [Length(0)]
    public int X;
    [Length(1)]
    public int Y;
    [Length(2)]
    public ConfigMode Mode;
}

[WireFormat]
internal struct ContentHolder
{
    [Length(0)]
    public ContentInfo Content;
    [Length(1)]
    public List<SessionState> Sessions;
    [Length(2)]
    public List<Notice> Notices;
}

[WireFormat]
internal struct BlobRecord
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public byte[] Data;
    [Length(2)]
    public byte[] KeyData;
    [Length(3)]
    public byte[] Signature;
    [Length(4)]
    public int Length;
}

[WireFormat]
internal struct ChunkHolder
{
    [Length(0)]
    public byte[] Data;
    [Length(1)]
    public ChunkKind Kind;
}

[WireFormat]
internal struct RectRecord
{
    [Length(0)]
    public int X;
    [Length(1)]
    public int Y;
    [Length(2)]
    public int Width;
    [Length(3)]
    public int Height;
    [Length(4)]
    public byte[] Data;
}

[WireFormat]
internal struct FlagHolder
{
    [Length(0)]
    public bool Value;
}

[WireFormat]
internal struct FrameRecord
{
    [Length(0)]
    public int X;
    [Length(1)]
    public int Y;
    [Length(2)]
    public int Width;
    [Length(3)]
    public int Height;
}

[WireFormat]
internal struct KeyValueItem
{
    [Length(0)]
    public int Key;
    [Length(1)]
    public int Value;
    [Length(2)]
    public string Text;
}

[WireFormat]
internal struct CountHolder
{
    [Length(0)]
    public int Count;
}

[WireFormat]
internal struct TextListRecord
{
    [Length(0)]
    public string Title;
    [Length(1)]
    public string Text;
    [Length(2)]
    public List<string> Lines;
}

[WireFormat]
internal struct ByteHolder
{
    [Length(0)]
    public byte[] Data;
}

[WireFormat]
internal struct TripleInt
{
    [Length(0)]
    public int First;
    [Length(1)]
    public int Second;
    [Length(2)]
    public int Third;
}

[WireFormat]
internal struct GroupRecord2
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public List<ContactInfo> Contacts;
}

[WireFormat]
internal struct LinkRecord
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public ScanInfo Info;
}

[WireFormat]
internal struct TimedRecord
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public TimedKind Kind;
    [Length(2)]
    public DateTimeOffset Time;
    [Length(3)]
    public List<string> Values;
}

[WireFormat]
internal struct ItemHolder3
{
    [Length(0)]
    public Header2 Header;
}

[WireFormat]
internal struct RowHolder
{
    [Length(0)]
    public List<VersionInfo> Versions;
    [Length(1)]
    public RowInfo Row;
}

[WireFormat]
internal struct StateHolder
{
    [Length(0)]
    public SessionHandle Session;
    [Length(1)]
    public List<TimestampedItem> Items;
}

[WireFormat]
internal struct LicenseRecord
{
    [Length(0)]
    public uint Version;
    [Length(1)]
    public int Seats;
    [Length(2)]
    public string Key;
    [Length(3)]
    public string Owner;
}

[WireFormat]
internal struct IntHolder2
{
    [Length(0)]
    public int Value;
}

[WireFormat]
internal struct KeyRecord
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public byte[] KeyData;
    [Length(2)]
    public byte[] Signature;
    [Length(3)]
    public byte[] Nonce;
    [Length(4)]
    public int KeySize;
    [Length(5)]
    public int BlockSize;
    [Length(6)]
    public string Algorithm;
    [Length(7)]
    public string Name;
}

[WireFormat]
internal struct IdValue
{
    [Length(0)]
    public int Id;
}

[WireFormat]
internal struct CodeValue
{
    [Length(0)]
    public int Code;
}

[WireFormat]
internal struct DeviceInfo4
{
    [Length(0)]
    public Endpoint2 Endpoint;
    [Length(1)]
    public uint Major;
    [Length(2)]
    public uint Minor;
    [Length(3)]
    public uint Build;
    [Length(4)]
    public int Width;
    [Length(5)]
    public int Height;
    [Length(6)]
    public string Name;
    [Length(7)]
    public string Description;
    [Length(8)]
    public string Version;
    [Length(9)]
    public int Port;
    [Length(10)]
    public long Size;
}

/// <summary>
/// Each channel is an int rather than a byte, so values outside 0 to 255 can be stored, and nothing
/// here clamps them.
/// </summary>
[WireFormat]
internal struct ColorRecord
{
    [Length(0)]
    public int Red;
    [Length(1)]
    public int Green;
    [Length(2)]
    public int Blue;
}

[WireFormat]
internal partial struct ModelRecord
{
    /// <summary>
    /// ModelRecord and DeviceRecord agree from index 3 (Major) through 10 (Platform). Below that
    /// the order differs, with Name at 0 here but at 2 in DeviceRecord, and at 11 ModelRecord has
    /// IsOnline where DeviceRecord has Port.
    /// </summary>
    [Length(0)]
    public string Name;
    [Length(1)]
    public int Index;
    [Length(2)]
    public byte[] KeyData;
    [Length(3)]
    public uint Major;
    [Length(4)]
    public uint Minor;
    [Length(5)]
    public long Size;
    [Length(6)]
    public string Address;
    [Length(7)]
    public string Description;
    [Length(8)]
    public string Token;
    [Length(9)]
    public string Version;
    [Length(10)]
    public Shell.PlatformKind Platform;
    [Length(11)]
    public bool IsOnline;
    [Length(12)]
    public DateTimeOffset ValidFrom;
    [Length(13)]
    public DateTimeOffset ValidTo;
}

[WireFormat]
internal struct NumberedName
{
    [Length(0)]
    public int Number;
    [Length(1)]
    public string Name;
    [Length(2)]
    public int Count;
}

[WireFormat]
internal struct AddressRecord
{
    [Length(0)]
    public string Line1;
    [Length(1)]
    public string Line2;
    [Length(2)]
    public string City;
    [Length(3)]
    public string Region;
    [Length(4)]
    public string PostalCode;
    [Length(5)]
    public string Country;
    [Length(6)]
    public string Phone;
}

[WireFormat]
internal struct CodeHolder
{
    [Length(0)]
    public int Code;
}

[WireFormat]
internal struct RegionRecord
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public int ParentId;
    [Length(2)]
    public int Level;
    [Length(3)]
    public string Code;
    [Length(4)]
    public string Name;
    [Length(5)]
    public string Description;
}

[WireFormat]
internal struct ItemListHolder
{
    [Length(0)]
    public int Count;
    [Length(1)]
    public List<Job> Jobs;
}

[WireFormat]
internal struct SpanRecord
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public int Kind;
    [Length(2)]
    public string Name;
    [Length(3)]
    public int Count;
    [Length(4)]
    public string Description;
    [Length(5)]
    public DateTime Start;
    [Length(6)]
    public DateTime End;
}

[WireFormat]
internal struct SettingsHolder
{
    [Length(0)]
    public SettingsInfo Settings;
    [Length(1)]
    public List<PolicyRecord> Policies;
    [Length(2)]
    public List<NamedCount> Counts;
}

[WireFormat]
internal struct EnabledFlag
{
    [Length(0)]
    public bool IsEnabled;
}

[WireFormat]
internal struct CodeName
{
    [Length(0)]
    public int Code;
    [Length(1)]
    public string Name;
}

[WireFormat]
internal struct SettingsRecord
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public bool IsEnabled;
    [Length(2)]
    public string Server;
    [Length(3)]
    public string User;
    [Length(4)]
    public string Domain;
    [Length(5)]
    public SettingsKind Kind;
    [Length(6)]
    public bool UseProxy;
    [Length(7)]
    public bool AutoConnect;
    [Length(8)]
    public bool IsDefault;
}

[WireFormat]
internal struct VersionRecord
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

[WireFormat]
internal struct SignedPayload
{
    [Length(0)]
    public byte[] Data;
    [Length(1)]
    public Credential Credential;
}

[WireFormat]
internal struct CountRecord
{
    [Length(0)]
    public int Count;
    [Length(1)]
    public ConfigMode Mode;
}

[WireFormat]
internal struct NameCount
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public int Count;
}

[WireFormat]
internal struct ProfileRecord
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public string Name;
    [Length(2)]
    public string User;
    [Length(3)]
    public string Domain;
    [Length(4)]
    public bool IsDefault;
    [Length(5)]
    public bool IsShared;
}

[WireFormat]
internal struct ScanGroup
{
    [Length(0)]
    public int Count;
    [Length(1)]
    public ScanInfo Info;
    [Length(2)]
    public List<Credentials2> Credentials;
    [Length(3)]
    public List<ServerConfig> Servers;
    [Length(4)]
    public List<FileRecord> Files;
    [Length(5)]
    public List<ScanItem> Items;
    [Length(6)]
    public List<KeyValueItem> Entries;
}

[WireFormat]
internal struct NameValuePair
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public string Value;
}

[WireFormat]
internal struct StatusHolder
{
    [Length(0)]
    public RetryPolicy Policy;
    [Length(1)]
    public int Status;
}

[WireFormat]
internal struct SizeRecord
{
    [Length(0)]
    public int Width;
    [Length(1)]
    public int Height;
    [Length(2)]
    public string Label;
}

[WireFormat]
internal partial struct OptionFlags
{
    /// <summary>
    /// Minimum and Maximum at 3 and 4 are independent ints, and nothing in this struct checks that
    /// Minimum is not above Maximum. The two history flags are likewise set separately.
    /// </summary>
    [Length(0)]
    public bool HasClientLocalQualityMetricsHistory;
    [Length(1)]
    public bool IsClientLocalQualityMetricsHistoryComplete;
    [Length(2)]
    public uint SupportedEncodingFlags;
    [Length(3)]
    public int Minimum;
    [Length(4)]
    public int Maximum;
}

/// <summary>
/// Items is an untyped ArrayList, as in ArrayHolder and ListHolder2, so its elements come back as
/// object and need a cast.
/// </summary>
[WireFormat]
internal struct NameList
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public ArrayList Items;
}

[WireFormat]
internal struct SourceHolder
{
    [Length(0)]
    public AuthOutcome Outcome;
}

[WireFormat]
internal struct PairInt
{
    [Length(0)]
    public int First;
    [Length(1)]
    public int Second;
}

[WireFormat]
internal struct CatalogRecord
{
    [Length(0)]
    public CatalogInfo Info;
    [Length(1)]
    public List<CatalogEntry> Entries;
    [Length(2)]
    public List<NamedCount> Counts;
}

[WireFormat]
internal struct NamedBlob2
{
    [Length(0)]
    public string Name;
    [Length(1)]
    public byte[] Data;
}

[WireFormat]
internal struct FileNameHolder
{
    [Length(0)]
    public string FileName;
}

/// <summary>
/// ConfigRecord is a class with no WireFormat or Length attributes. Its fields start as null and 0,
/// and every holder of a reference to it sees the same instance.
/// </summary>
internal sealed class ConfigRecord
{
    public string Name;
    public int Left;
    public int Top;
    public int Width;
    public int Height;
}

[WireFormat]
internal struct MlHolder
{
    [Length(0)]
    public List<RoutingRuleInfo> Rules;
}

[WireFormat]
internal struct SequenceRecord
{
    [Length(0)]
    public int Start;
    [Length(1)]
    public int Count;
    [Length(2)]
    public List<Region> Regions;
}

[WireFormat]
internal struct PositionHolder
{
    [Length(0)]
    public int Position;
}

[WireFormat]
internal struct BlockRecord
{
    [Length(0)]
    public byte[] Data;
    [Length(1)]
    public int Length;
}

[WireFormat]
internal struct FlagRecord
{
    [Length(0)]
    public bool Flag;
}

[WireFormat]
internal struct SessionInfo
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public string Name;
    [Length(2)]
    public int UserId;
    [Length(3)]
    public string User;
    [Length(4)]
    public DateTime Start;
    [Length(5)]
    public DateTime End;
}

[WireFormat]
internal struct NamedSize
{
    [Length(0)]
    public int Size;
    [Length(1)]
    public string Name;
}

[WireFormat]
internal struct AngHolder
{
    [Length(0)]
    public AuthResult2 Result;
}

[WireFormat]
internal struct PointRecord
{
    [Length(0)]
    public int X;
    [Length(1)]
    public int Y;
}

[WireFormat]
internal struct SizeHolder
{
    [Length(0)]
    public int Width;
    [Length(1)]
    public int Height;
}

/// <summary>
/// Works like FixedBuffer but with 4 elements, indexed 0 to 3; an index of 4 or more is out of
/// range.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
[System.Runtime.CompilerServices.InlineArray(4)]
internal struct FixedArray<T>
{
    private T element;
}

[WireFormat]
internal struct HolderRecord
{
    [Length(0)]
    public HolderValue Value;
}

[WireFormat]
internal struct ConnectionRecord
{
    [Length(0)]
    public int Id;
    [Length(1)]
    public int Port;
    [Length(2)]
    public int Timeout;
    [Length(3)]
    public string Host;
    [Length(4)]
    public string Name;
    [Length(5)]
    public string Description;
}

[WireFormat]
internal struct ZeHolder
{
    [Length(0)]
    public ApplyResult Result;
}

[WireFormat]
internal struct StringRecord
{
    [Length(0)]
    public string Value;
}

/// <summary>
/// Offset, Count and Length are stored apart from Data and KeyData. None of them is checked against
/// the arrays here, so Offset 8 with Count 16 describes bytes 8 to 23 whether or not Data holds
/// that many.
/// </summary>
[WireFormat]
internal struct TransferJob
{
    [Length(0)]
    public TransferKind Kind;
    [Length(1)]
    public byte[] Data;
    [Length(2)]
    public byte[] KeyData;
    [Length(3)]
    public int Length;
    [Length(4)]
    public string Name;
    [Length(5)]
    public int Offset;
    [Length(6)]
    public int Count;
    [Length(7)]
    public TransferOptions Options;
    [Length(8)]
    public TransferTarget Target;
    [Length(9)]
    public int Retries;
}

[WireFormat]
internal struct ChannelRecord
{
    [Length(0)]
    public TextInputAlignment Alignment;
    [Length(1)]
    public int Width;
    [Length(2)]
    public int Height;
    [Length(3)]
    public TextInputStyle Style;
    [Length(4)]
    public string Text;
}

/// <summary>
/// ServiceRecord is a sealed class marked WireFormat, so LoginHolder and ServiceHolder2 hold only a
/// reference to it, and a default value of either holder has null in that field.
/// </summary>
[WireFormat]
internal sealed class ServiceRecord
{
    [Length(0)]
    public KeyValueEntry Endpoint;
    [Length(1)]
    public string Manufacturer;
    [Length(2)]
    public int PortNumber;
    [Length(3)]
    public int DeviceType;
    [Length(4)]
    public UsbId UsbId;
}

[WireFormat]
internal struct PathPair
{
    [Length(0)]
    public string Source;
    [Length(1)]
    public string Target;
}

[WireFormat]
internal partial struct ItemRecord
{
    /// <summary>
    /// ItemRecord is the element type of ProfileHolder.Sessions. Active and IsDefault are separate
    /// flags, so a record can have both set or neither.
    /// </summary>
    [Length(0)]
    public int SessionID;
    [Length(1)]
    public string SessionName;
    [Length(2)]
    public string Username;
    [Length(3)]
    public bool Active;
    [Length(4)]
    public bool IsDefault;
}

[WireFormat]
internal struct BlockList
{
    [Length(0)]
    public List<BlockRecord> Blocks;
}

[WireFormat]
internal struct DocumentRecord
{
    [Length(0)]
    public LoginResponseCode Code;
    [Length(1)]
    public int Id;
    [Length(2)]
    public string Name;
    [Length(3)]
    public string Title;
    [Length(4)]
    public int Width;
    [Length(5)]
    public int Height;
    [Length(6)]
    public int Left;
    [Length(7)]
    public int Top;
    [Length(8)]
    public string Path;
    [Length(9)]
    public string Version;
    [Length(10)]
    public string Description;
    [Length(11)]
    public string Comment;
}

[WireFormat]
internal struct NameTriple
{
    [Length(0)]
    public string First;
    [Length(1)]
    public string Second;
    [Length(2)]
    public string Third;
}

[WireFormat]
internal struct AccountRecord
{
    [Length(0)]
    public string Id;
    [Length(1)]
    public bool IsActive;
    [Length(2)]
    public string Name;
    [Length(3)]
    public string DisplayName;
    [Length(4)]
    public string Company;
    [Length(5)]
    public string Department;
    [Length(6)]
    public string Phone;
    [Length(7)]
    public string Email;
    [Length(8)]
    public string Address;
    [Length(9)]
    public string City;
    [Length(10)]
    public string Country;
    /// <summary>
    /// State and PreviousState are both AccountState and are set separately; nothing in this struct
    /// copies State into PreviousState when it changes.
    /// </summary>
    [Length(11)]
    public AccountState State;
    [Length(12)]
    public AccountState PreviousState;
    [Length(13)]
    public List<DeviceSeed> Seeds;
    [Length(14)]
    public DateTime Created;
    [Length(15)]
    public bool IsVerified;
    [Length(16)]
    public bool IsLocked;
    [Length(17)]
    public bool IsAdmin;
    [Length(18)]
    public AccountKind Kind;
    [Length(19)]
    public DateTime LastLogin;
}
