public sealed partial class ReplyMessage
{
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ReplyMessage()
    {
        OnConstruction();
    }

    partial void OnConstruction();

    /// <summary>Container for nested types declared in the ReplyMessage message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static partial class Types
    {
        public enum Status
        {
            [global::Google.Protobuf.Reflection.OriginalName("STATUS_UNSPECIFIED")] Unspecified = 0,
            [global::Google.Protobuf.Reflection.OriginalName("STATUS_SUCCESS")] Success = 1,
            [global::Google.Protobuf.Reflection.OriginalName("STATUS_ERROR")] Error = 2,
        }
    }
}
