using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Google.Protobuf;
using Google.Protobuf.Reflection;

internal sealed class LocalConnectionFilter : ILocalConnectionAware
{
    private bool isLocalConnection;

    public bool IsLocalConnection
    {
        get => isLocalConnection;
        set => isLocalConnection = value;
    }

    public bool OnConnectionEvent(ChannelEvent channelEvent, object state) => false;
}

internal sealed class PeriodicPoller : IDisposable
{
    private VersionedPayload payload;
    private Action<VersionedPayload> callback;
    private bool disposed;
    private System.Timers.Timer timer = new System.Timers.Timer();

    public PeriodicPoller(VersionedPayload payload, Action<VersionedPayload> callback)
    {
        this.payload = payload;
        this.callback = callback;
        timer.AutoReset = true;
        timer.Elapsed += OnElapsed;
        timer.Interval = TimeSpan.FromSeconds((long)payload.GetVersion()).TotalMilliseconds;
        timer.Start();
    }

    public byte[] GetData() => payload.GetData();

    private void OnElapsed(object sender, System.Timers.ElapsedEventArgs args)
    {
        callback?.Invoke(payload);
    }

    protected void Dispose4(bool disposing)
    {
        if (disposed)
            return;
        if (disposing)
        {
            timer.Stop();
            timer.Dispose();
        }

        disposed = true;
    }

    public void Dispose()
    {
        Dispose4(true);
    }
}

internal abstract class ItemDescriptorBase
{
    protected readonly IDeviceRecord entry;
    protected readonly IServiceNode context;
    public abstract bool Validate();
    public abstract void Apply();
    protected ItemDescriptorBase(IDeviceRecord entry, IServiceNode context)
    {
        this.entry = entry;
        this.context = context;
    }

    public string GetName() => entry.Name;

    public virtual string GetDetails() => string.Empty;

    protected static string Quote(string value) => StringDecoder.GetString(1375931748) + value?.Trim().Trim('"') + StringDecoder.GetString(1375931748);

    protected static string TrimOrEmpty(string value) => value?.Trim() ?? string.Empty;
}

internal sealed class TransferCounters
{
    private uint firstCounter;
    private uint secondCounter;
    private long totalBytes;
    private int retryCount;

    public uint GetFirstCounter() => firstCounter;

    public void SetFirstCounter(uint value) => firstCounter = value;

    public uint GetSecondCounter() => secondCounter;

    public void SetSecondCounter(uint value) => secondCounter = value;

    public long GetTotalBytes() => totalBytes;

    public void SetTotalBytes(long value) => totalBytes = value;

    public int GetRetryCount() => retryCount;

    public void SetRetryCount(int value) => retryCount = value;
}

internal sealed class SingleInstanceGuard : IResourceHandle, IDisposable
{
    private EventHandler changed;
    private readonly IWindowProvider windowProvider;
    private CancellationTokenSource cancellation;
    private EventWaitHandle signal;
    private string currentName;

    public SingleInstanceGuard(IWindowProvider windowProvider) => this.windowProvider = windowProvider;

    public bool TryAcquire(string name)
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(StringDecoder.GetString(1375974798));

        if (currentName == name)
            return true;

        if (EventWaitHandle.TryOpenExisting(name, out signal))
        {
            signal.Set();
            return false;
        }

        currentName = name;
        cancellation = new CancellationTokenSource();
        signal = new EventWaitHandle(false, EventResetMode.AutoReset, name);
        Task.Factory.StartNew(new Action(() =>
        {
            CancellationToken token = default;
            try
            {
                while (true)
                {
                    WaitHandle[] waitHandles = { signal, null };
                    token = cancellation.Token;
                    waitHandles[1] = token.WaitHandle;
                    WaitHandle.WaitAny(waitHandles);
                    token = cancellation.Token;
                    if (token.IsCancellationRequested)
                    {
                        signal?.Close();
                        cancellation.Dispose();
                        cancellation = null;
                        return;
                    }

                    windowProvider.GetMainWindow().Dispatcher.Invoke(new Action(windowProvider.OnConnectionStateChanged));
                    windowProvider.GetMainWindow().Dispatcher.BeginInvoke(new Action(RaiseChanged), Array.Empty<object>());
                }
            }
            catch
            {
            }
        }), TaskCreationOptions.LongRunning);
        return true;
    }

    public void Release()
    {
        cancellation?.Cancel();
        currentName = string.Empty;
    }

    public void Dispose() => Release();

    public void AddChanged(EventHandler handler)
    {
        EventHandler current = changed;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref changed, combined, previous);
        } while (current != previous);
    }

    public void RemoveChanged(EventHandler handler)
    {
        EventHandler current = changed;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref changed, remaining, previous);
        } while (current != previous);
    }

    private void RaiseChanged()
    {
        changed?.Invoke(this, EventArgs.Empty);
    }
}

public sealed class ContentMessage : IMessage<ContentMessage>, IMessage, IEquatable<ContentMessage>, IDeepCloneable<ContentMessage>, IBufferMessage
{
    private UnknownFieldSet _unknownFields;
    private string content = string.Empty;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ContentMessage()
    {
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ContentMessage(ContentMessage other)
        : this()
    {
        content = other.content;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    private static readonly MessageParser<ContentMessage> parser = new MessageParser<ContentMessage>(MessageFactory.Instance.Create);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageParser<ContentMessage> Parser => parser;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public static MessageDescriptor MessageDescriptor => ProtoReflection.GetFileDescriptor().MessageTypes[7];

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    MessageDescriptor IMessage.Descriptor => MessageDescriptor;

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public ContentMessage Clone() => new ContentMessage(this);

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public string Content
    {
        get => content;
        set => content = ProtoPreconditions.CheckNotNull(value, StringDecoder.GetString(1375937116));
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
        return Equals(other as ContentMessage);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public bool Equals(ContentMessage other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(other, this))
        {
            return true;
        }

        if (Content != other.Content)
        {
            return false;
        }

        return Equals(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
        int num = 1;
        if (Content.Length != 0)
        {
            num ^= Content.GetHashCode();
        }

        if (_unknownFields != null)
        {
            num ^= _unknownFields.GetHashCode();
        }

        return num;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Content.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(Content);
        }

        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
        int num = 0;
        if (Content.Length != 0)
        {
            num += 1 + CodedOutputStream.ComputeStringSize(Content);
        }

        if (_unknownFields != null)
        {
            num += _unknownFields.CalculateSize();
        }

        return num;
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(ContentMessage other)
    {
        if (other == null)
        {
            return;
        }

        if (other.Content.Length != 0)
        {
            Content = other.Content;
        }

        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            if ((tag & 7) == 4)
            {
                return;
            }

            if (tag != 10)
            {
                _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            }
            else
            {
                Content = input.ReadString();
            }
        }
    }

    [Serializable]
    private sealed class MessageFactory
    {
        public static readonly MessageFactory Instance = new MessageFactory();

        internal ContentMessage Create() => new ContentMessage();
    }
}

internal sealed class ConnectingState : HandlerBase
{
    public ConnectingState(SerialPortConnection owner) : base(owner) { }

    public override void OnBegin()
    {
        Owner.ExecuteOnUIThread();
    }

    public override void OnStep()
    {
        Owner.ExecuteOnUIThread();
        Owner.ApplyLocalConfiguration();
        Owner.CurrentState = new StateTransition(Owner);
    }
}

internal sealed class AsyncOperationResult : IAsyncResult
{
    private object asyncState;
    private WaitHandle asyncWaitHandle;
    private bool completedSynchronously;
    private bool isCompleted;

    public object AsyncState => asyncState;

    public void SetState(object state) => asyncState = state;

    public WaitHandle AsyncWaitHandle => asyncWaitHandle;

    public void SetWaitHandle(WaitHandle waitHandle) => asyncWaitHandle = waitHandle;

    public bool CompletedSynchronously => completedSynchronously;

    public void SetCompletedSynchronously(bool value) => completedSynchronously = value;

    public bool IsCompleted => isCompleted;

    public void SetCompleted(bool value) => isCompleted = value;
}

[ValueConversion(typeof(bool), typeof(BitmapImage))]
internal sealed class BoolToImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Func<string, BitmapImage> load = CacheHolder.cachedLoader;
        if (load == null)
        {
            load = path => new BitmapImage(new Uri(path, UriKind.Relative));
            CacheHolder.cachedLoader = load;
        }

        if ((bool)value)
        {
            return load(StringDecoder.GetString(1375965813));
        }

        return load(StringDecoder.GetString(1375966137));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotImplementedException();

    [Serializable]
    private sealed class CacheHolder
    {
        public static Func<string, BitmapImage> cachedLoader;

        public static readonly CacheHolder Instance = new CacheHolder();
    }
}
