using pb = global::Google.Protobuf;

public sealed partial class EmptyMessage
{
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public EmptyMessage()
    {
        OnConstruction();
    }

    partial void OnConstruction();
}
