using System;
using System.Collections.Generic;
using Google.Protobuf;
using Google.Protobuf.Reflection;

/// <summary>
/// The file descriptor of the client's protobuf messages. The hand-written messages fix their
/// indexes: 5 NameMessage, 6 StatusMessage3, 7 ContentMessage, 13 ServerListMessage,
/// 15 StatusMessage5, 16 ItemBatch, 19 StatusMessage; LabeledStrings, their item, takes index 0.
/// The other slots have no message in the repo and stay empty. A message's CLR type is joined here
/// once its file is in the build.
/// </summary>
internal static partial class ProtoReflection
{
    internal const int LabeledStringsIndex = 0;
    private const int MessageCount = 20;

    private static readonly Lazy<FileDescriptor> Descriptor = new Lazy<FileDescriptor>(Build);

    public static FileDescriptor GetFileDescriptor() => Descriptor.Value;

    private static FileDescriptor Build()
    {
        var file = new FileDescriptorProto { Name = "shell_messages.proto", Syntax = "proto3" };
        var clrTypes = new GeneratedClrTypeInfo[MessageCount];
        for (int i = 0; i < MessageCount; i++)
            file.MessageType.Add(new DescriptorProto { Name = "Message" + i });

        Define(file, LabeledStringsIndex, "LabeledStrings",
            Field("first_value", 1, FieldDescriptorProto.Types.Type.String),
            Field("second_value", 2, FieldDescriptorProto.Types.Type.String),
            Field("third_value", 3, FieldDescriptorProto.Types.Type.String));
        clrTypes[LabeledStringsIndex] = new GeneratedClrTypeInfo(typeof(LabeledStrings), LabeledStrings.Parser,
            new[] { "FirstValue", "SecondValue", "ThirdValue" }, null, null, null, null);

        Define(file, 5, "NameMessage", Field("name", 1, FieldDescriptorProto.Types.Type.String));
        clrTypes[5] = new GeneratedClrTypeInfo(typeof(NameMessage), NameMessage.Parser, new[] { "Name" }, null, null, null, null);

        Define(file, 6, "StatusMessage3", EnumField("status", 1, ".StatusMessage3.ResultCode"));
        file.MessageType[6].EnumType.Add(Enum("ResultCode", "SUCCESS", "GENERIC_ERROR"));
        clrTypes[6] = new GeneratedClrTypeInfo(typeof(StatusMessage3), StatusMessage3.Parser,
            new[] { "Status" }, null, new[] { typeof(StatusMessage3.StatusCodes.ResultCode) }, null, null);

        Define(file, 7, "ContentMessage", Field("content", 1, FieldDescriptorProto.Types.Type.String));

        Define(file, 13, "ServerListMessage",
            Field("label", 1, FieldDescriptorProto.Types.Type.String),
            RepeatedItems("servers", 2));
        clrTypes[13] = new GeneratedClrTypeInfo(typeof(ServerListMessage), ServerListMessage.Parser,
            new[] { "Label", "Servers" }, null, null, null, null);

        Define(file, 15, "StatusMessage5", EnumField("status", 1, ".StatusMessage5.ResultCode"));
        file.MessageType[15].EnumType.Add(Enum("ResultCode", "SUCCESS", "GENERIC_ERROR"));
        clrTypes[15] = new GeneratedClrTypeInfo(typeof(StatusMessage5), StatusMessage5.Parser,
            new[] { "Status" }, null, new[] { typeof(StatusMessage5.ResultCodes.ResultCode) }, null, null);

        Define(file, 16, "ItemBatch",
            Field("name", 1, FieldDescriptorProto.Types.Type.String),
            RepeatedItems("items", 2));
        clrTypes[16] = new GeneratedClrTypeInfo(typeof(ItemBatch), ItemBatch.Parser,
            new[] { "Name", "Items" }, null, null, null, null);

        Define(file, 19, "StatusMessage",
            EnumField("status", 1, ".StatusMessage.StatusCode"),
            Field("detail", 2, FieldDescriptorProto.Types.Type.String));
        file.MessageType[19].EnumType.Add(Enum("StatusCode", "SUCCESS", "GENERIC_ERROR", "FEATURE_DISABLED"));
        clrTypes[19] = new GeneratedClrTypeInfo(typeof(StatusMessage), StatusMessage.Parser,
            new[] { "Status", "Detail" }, null, new[] { typeof(StatusMessage.StatusValues.StatusCode) }, null, null);

        JoinBuiltMessages(clrTypes);
        return FileDescriptor.FromGeneratedCode(file.ToByteArray(), Array.Empty<FileDescriptor>(),
            new GeneratedClrTypeInfo(null, null, clrTypes));
    }

    /// <summary>Lets the files brought into the build later add their message's CLR type.</summary>
    static partial void JoinBuiltMessages(GeneratedClrTypeInfo[] clrTypes);

    private static void Define(FileDescriptorProto file, int index, string name, params FieldDescriptorProto[] fields)
    {
        file.MessageType[index].Name = name;
        file.MessageType[index].Field.Add(fields);
    }

    private static FieldDescriptorProto Field(string name, int number, FieldDescriptorProto.Types.Type type) => new FieldDescriptorProto
    {
        Name = name,
        Number = number,
        Type = type,
        Label = FieldDescriptorProto.Types.Label.Optional,
        JsonName = ToJsonName(name),
    };

    private static FieldDescriptorProto EnumField(string name, int number, string typeName)
    {
        FieldDescriptorProto field = Field(name, number, FieldDescriptorProto.Types.Type.Enum);
        field.TypeName = typeName;
        return field;
    }

    private static FieldDescriptorProto RepeatedItems(string name, int number)
    {
        FieldDescriptorProto field = Field(name, number, FieldDescriptorProto.Types.Type.Message);
        field.TypeName = ".LabeledStrings";
        field.Label = FieldDescriptorProto.Types.Label.Repeated;
        return field;
    }

    private static EnumDescriptorProto Enum(string name, params string[] values)
    {
        var proto = new EnumDescriptorProto { Name = name };
        for (int i = 0; i < values.Length; i++)
            proto.Value.Add(new EnumValueDescriptorProto { Name = values[i], Number = i });
        return proto;
    }

    private static string ToJsonName(string name)
    {
        string[] parts = name.Split('_');
        for (int i = 1; i < parts.Length; i++)
            parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1);
        return string.Concat(parts);
    }
}
