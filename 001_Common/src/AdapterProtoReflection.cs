using pbr = global::Google.Protobuf.Reflection;
using FieldType = global::Google.Protobuf.Reflection.FieldDescriptorProto.Types.Type;
using FieldLabel = global::Google.Protobuf.Reflection.FieldDescriptorProto.Types.Label;

/// <summary>
/// Holder for reflection information of adapter_proto.proto, the contract of the helper service.
/// The .proto is not in the repo, so the file is described here in code. Its messages 0, 1, 11
/// and 15 are the ones the service uses; the others are not known and stand as empty messages
/// ("Message2" …), so the indexes the messages read their descriptors by hold.
/// </summary>
public static partial class AdapterProtoReflection
{
    private static readonly pbr::FileDescriptor descriptor;

    /// <summary>File descriptor for adapter_proto.proto</summary>
    public static pbr::FileDescriptor Descriptor
    {
        get { return descriptor; }
    }

    public static pbr::FileDescriptor GetDescriptor()
    {
        return descriptor;
    }

    static AdapterProtoReflection()
    {
        var file = new pbr::FileDescriptorProto { Name = "adapter_proto.proto", Syntax = "proto3" };
        var types = new pbr::GeneratedClrTypeInfo[16];
        for (int i = 0; i < types.Length; i++)
        {
            file.MessageType.Add(new pbr::DescriptorProto { Name = "Message" + i });
        }

        file.MessageType[0].Name = "EmptyMessage";
        types[0] = new pbr::GeneratedClrTypeInfo(typeof(global::EmptyMessage), global::EmptyMessage.Parser, null, null, null, null, null);

        file.MessageType[1] = Message("AdapterIPv4Message", Field("name", 1, FieldType.String), Field("address", 2, FieldType.String), Field("mask", 3, FieldType.String), Field("dhcp", 4, FieldType.Bool));
        types[1] = new pbr::GeneratedClrTypeInfo(typeof(global::AdapterIPv4Message), global::AdapterIPv4Message.Parser, new[] { "Name", "Address", "Mask", "Dhcp" }, null, null, null, null);

        file.MessageType[11] = Message("StringListMessage", Field("names", 1, FieldType.String, FieldLabel.Repeated), Field("labels", 2, FieldType.String, FieldLabel.Repeated), Field("value", 3, FieldType.String));
        types[11] = new pbr::GeneratedClrTypeInfo(typeof(global::StringListMessage), global::StringListMessage.Parser, new[] { "Names", "Labels", "Value" }, null, null, null, null);

        var status = Field("status", 1, FieldType.Enum);
        status.TypeName = ".ReplyMessage.Status";
        file.MessageType[15] = Message("ReplyMessage", status);
        file.MessageType[15].EnumType.Add(new pbr::EnumDescriptorProto
        {
            Name = "Status",
            Value =
            {
                new pbr::EnumValueDescriptorProto { Name = "STATUS_UNSPECIFIED", Number = 0 },
                new pbr::EnumValueDescriptorProto { Name = "STATUS_SUCCESS", Number = 1 },
                new pbr::EnumValueDescriptorProto { Name = "STATUS_ERROR", Number = 2 },
            },
        });
        types[15] = new pbr::GeneratedClrTypeInfo(typeof(global::ReplyMessage), global::ReplyMessage.Parser, new[] { "Status" }, null, new[] { typeof(global::ReplyMessage.Types.Status) }, null, null);

        descriptor = pbr::FileDescriptor.FromGeneratedCode(global::Google.Protobuf.MessageExtensions.ToByteArray(file), new pbr::FileDescriptor[] { }, new pbr::GeneratedClrTypeInfo(null, null, types));
    }

    private static pbr::DescriptorProto Message(string name, params pbr::FieldDescriptorProto[] fields)
    {
        var message = new pbr::DescriptorProto { Name = name };
        message.Field.Add(fields);
        return message;
    }

    private static pbr::FieldDescriptorProto Field(string name, int number, FieldType type, FieldLabel label = FieldLabel.Optional)
    {
        return new pbr::FieldDescriptorProto { Name = name, Number = number, Type = type, Label = label };
    }
}
