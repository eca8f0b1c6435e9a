using grpc = global::Grpc.Core;

/// <summary>
/// The gRPC contract of the helper service (service AdapterService of adapter_proto.proto): one
/// unary method per handler, each answering a ReplyMessage. CacheKey implements it.
/// </summary>
public static partial class AdapterService
{
    static readonly string __ServiceName = "AdapterService";

    static grpc::Marshaller<T> __Marshaller<T>(global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
        return grpc::Marshallers.Create(message => global::Google.Protobuf.MessageExtensions.ToByteArray(message), parser.ParseFrom);
    }

    static readonly grpc::Marshaller<global::AdapterIPv4Message> __Marshaller_AdapterIPv4Message = __Marshaller(global::AdapterIPv4Message.Parser);
    static readonly grpc::Marshaller<global::StringListMessage> __Marshaller_StringListMessage = __Marshaller(global::StringListMessage.Parser);
    static readonly grpc::Marshaller<global::EmptyMessage> __Marshaller_EmptyMessage = __Marshaller(global::EmptyMessage.Parser);
    static readonly grpc::Marshaller<global::ReplyMessage> __Marshaller_ReplyMessage = __Marshaller(global::ReplyMessage.Parser);

    /// <summary>Adapter name, address, mask, DHCP: PingHandler2.Handle.</summary>
    public static readonly grpc::Method<global::AdapterIPv4Message, global::ReplyMessage> __Method_SetInterfaceIPv4 = new grpc::Method<global::AdapterIPv4Message, global::ReplyMessage>(grpc::MethodType.Unary, __ServiceName, "SetInterfaceIPv4", __Marshaller_AdapterIPv4Message, __Marshaller_ReplyMessage);

    /// <summary>Setting values (names), setting types (labels), file name (value): RepeatedFieldValidator.Validate.</summary>
    public static readonly grpc::Method<global::StringListMessage, global::ReplyMessage> __Method_SetXmlSettings = new grpc::Method<global::StringListMessage, global::ReplyMessage>(grpc::MethodType.Unary, __ServiceName, "SetXmlSettings", __Marshaller_StringListMessage, __Marshaller_ReplyMessage);

    /// <summary>ProcessRunner.RunCommand ("ipconfig /all").</summary>
    public static readonly grpc::Method<global::EmptyMessage, global::ReplyMessage> __Method_RunIpconfig = new grpc::Method<global::EmptyMessage, global::ReplyMessage>(grpc::MethodType.Unary, __ServiceName, "RunIpconfig", __Marshaller_EmptyMessage, __Marshaller_ReplyMessage);

    /// <summary>Service name (value): ServiceStarter.StartAndWait.</summary>
    public static readonly grpc::Method<global::StringListMessage, global::ReplyMessage> __Method_StartService = new grpc::Method<global::StringListMessage, global::ReplyMessage>(grpc::MethodType.Unary, __ServiceName, "StartService", __Marshaller_StringListMessage, __Marshaller_ReplyMessage);

    /// <summary>Log file path (value): a file sink added to LogSinkRegistry.</summary>
    public static readonly grpc::Method<global::StringListMessage, global::ReplyMessage> __Method_AddLogSink = new grpc::Method<global::StringListMessage, global::ReplyMessage>(grpc::MethodType.Unary, __ServiceName, "AddLogSink", __Marshaller_StringListMessage, __Marshaller_ReplyMessage);

    /// <summary>Log file path (value): that file sink removed from LogSinkRegistry.</summary>
    public static readonly grpc::Method<global::StringListMessage, global::ReplyMessage> __Method_RemoveLogSink = new grpc::Method<global::StringListMessage, global::ReplyMessage>(grpc::MethodType.Unary, __ServiceName, "RemoveLogSink", __Marshaller_StringListMessage, __Marshaller_ReplyMessage);

    /// <summary>Base class for server-side implementations of AdapterService</summary>
    [grpc::BindServiceMethod(typeof(AdapterService), "BindService")]
    public abstract partial class AdapterServiceBase
    {
        public virtual global::System.Threading.Tasks.Task<global::ReplyMessage> SetInterfaceIPv4(global::AdapterIPv4Message request, grpc::ServerCallContext context)
        {
            throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
        }

        public virtual global::System.Threading.Tasks.Task<global::ReplyMessage> SetXmlSettings(global::StringListMessage request, grpc::ServerCallContext context)
        {
            throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
        }

        public virtual global::System.Threading.Tasks.Task<global::ReplyMessage> RunIpconfig(global::EmptyMessage request, grpc::ServerCallContext context)
        {
            throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
        }

        public virtual global::System.Threading.Tasks.Task<global::ReplyMessage> StartService(global::StringListMessage request, grpc::ServerCallContext context)
        {
            throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
        }

        public virtual global::System.Threading.Tasks.Task<global::ReplyMessage> AddLogSink(global::StringListMessage request, grpc::ServerCallContext context)
        {
            throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
        }

        public virtual global::System.Threading.Tasks.Task<global::ReplyMessage> RemoveLogSink(global::StringListMessage request, grpc::ServerCallContext context)
        {
            throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
        }
    }

    /// <summary>Registers the service methods with the binder ASP.NET Core gRPC hands in.</summary>
    public static void BindService(grpc::ServiceBinderBase serviceBinder, AdapterServiceBase serviceImpl)
    {
        serviceBinder.AddMethod(__Method_SetInterfaceIPv4, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::AdapterIPv4Message, global::ReplyMessage>(serviceImpl.SetInterfaceIPv4));
        serviceBinder.AddMethod(__Method_SetXmlSettings, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::StringListMessage, global::ReplyMessage>(serviceImpl.SetXmlSettings));
        serviceBinder.AddMethod(__Method_RunIpconfig, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::EmptyMessage, global::ReplyMessage>(serviceImpl.RunIpconfig));
        serviceBinder.AddMethod(__Method_StartService, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::StringListMessage, global::ReplyMessage>(serviceImpl.StartService));
        serviceBinder.AddMethod(__Method_AddLogSink, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::StringListMessage, global::ReplyMessage>(serviceImpl.AddLogSink));
        serviceBinder.AddMethod(__Method_RemoveLogSink, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::StringListMessage, global::ReplyMessage>(serviceImpl.RemoveLogSink));
    }
}
