/*
 * Protobuf message with one enum field, Status, numbered 1 and sent as a varint. Parsing reads tag
 * 8 into Status and keeps every other field in an unknown-field set, which writing emits after
 * Status. Success, the zero value, counts as unset: it is skipped when writing, sizing, merging
 * and hashing.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

/// <summary>
/// The copy constructor clones the unknown-field set instead of sharing it, so changes to the copy
/// do not reach the source.
/// </summary>
public sealed class StatusMessage3:pb::IMessage<StatusMessage3>,pb::IBufferMessage{private pb::UnknownFieldSet _unknownFields;private StatusCodes.ResultCode status_;[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public StatusMessage3(){}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public StatusMessage3(StatusMessage3 other):this(){
status_=other.status_;
_unknownFields=pb::UnknownFieldSet.Clone(other._unknownFields);}

/// <summary>
/// Descriptor fetches this type by index from the file descriptor's message list, so the index has
/// to match the message's position there; Equals compares Status and then the unknown fields.
/// </summary>
private static readonly pb::MessageParser<StatusMessage3> _parser=new pb::MessageParser<StatusMessage3>(()=> new StatusMessage3());[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public static pb::MessageParser<StatusMessage3> Parser{get{return _parser;}}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public static pbr::MessageDescriptor Descriptor{get{return ProtoReflection.GetFileDescriptor().MessageTypes[6];}}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] pbr::MessageDescriptor pb::IMessage.Descriptor{ get { return Descriptor; } }[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public StatusMessage3 Clone(){return new StatusMessage3(this);}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public StatusCodes.ResultCode Status{get{return status_;}set{status_=value;}}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public override bool Equals(object other){return Equals(other as StatusMessage3);}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public bool Equals(StatusMessage3 other){if(ReferenceEquals(other, null)){return false;}if(ReferenceEquals(other, this)){return true;}if(Status!=other.Status)return false;
// The static object.Equals returns true when both unknown-field sets are null and false when only
// one is.
return Equals(_unknownFields,other._unknownFields);}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public override int GetHashCode(){
int hash=1;
// A message holding Success and no unknown fields hashes to 1, the same as a fresh instance, which
// keeps it consistent with Equals.
if(Status!=StatusCodes.ResultCode.Success)hash^=Status.GetHashCode();
if(_unknownFields!=null){hash^=_unknownFields.GetHashCode();}return hash;}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public override string ToString(){return pb::JsonFormatter.ToDiagnosticString(this);}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public void WriteTo(pb::CodedOutputStream output){output.WriteRawMessage(this);}
/// <summary>
/// Internal implementation of writing the message to a serialization stream.
/// Users should never invoke this method directly.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output){
// Tag 8 is field 1 with wire type 0 (1 << 3 | 0); GenericError is written as bytes 08 01, and
// Success writes nothing.
if(Status!=StatusCodes.ResultCode.Success){output.WriteRawTag(8);output.WriteEnum((int) Status);}
if(_unknownFields!=null){_unknownFields.WriteTo(ref output);}}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public int CalculateSize(){int size=0;
// One tag byte plus the varint size of the value: GenericError gives 1 + 1 = 2, matching the bytes
// written above.
if(Status!=StatusCodes.ResultCode.Success)size+=1+pb::CodedOutputStream.ComputeEnumSize((int) Status);
if(_unknownFields!=null){size+=_unknownFields.CalculateSize();}return size;}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public void MergeFrom(StatusMessage3 other){if(other==null){return;}
// A Success in the other message cannot be told apart from an absent field, so it leaves this
// status unchanged.
if(other.Status!=StatusCodes.ResultCode.Success){Status=other.Status;}
_unknownFields=pb::UnknownFieldSet.MergeFrom(_unknownFields,other._unknownFields);}[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public void MergeFrom(pb::CodedInputStream input){input.ReadRawMessage(this);}
/// <summary>
/// Internal implementation of merging data from given parse context into this message.
/// Users should never invoke this method directly.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input){uint tag;
// ReadTag returns 0 at the end of the input, which ends the loop.
while((tag=input.ReadTag())!=0)
if((tag&7)==4){// Abort on any end group tag.
// Returning leaves the end-group tag to the enclosing reader; any tag other than 8 goes into the
// unknown-field set, and an enum number outside ResultCode is kept as a cast value.
return;}else{switch(tag){default:_unknownFields=pb::UnknownFieldSet.MergeFieldFrom(_unknownFields,ref input);break;case 8:{Status=(StatusCodes.ResultCode) input.ReadEnum();break;}}}}

/// <summary>
/// Success has the number 0, which is why every default check above compares against it.
/// </summary>
[global::System.Diagnostics.DebuggerNonUserCode] [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)] public static class StatusCodes
{public enum ResultCode {[pbr::OriginalName("SUCCESS")] Success = 0,[pbr::OriginalName("GENERIC_ERROR")] GenericError = 1,}}
}
