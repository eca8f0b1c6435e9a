/// <summary>The window's answer to a certificate error on the relay link.</summary>
internal enum HandlerResult
{
    Ignore,
    AcceptCertificate,
    RejectCertificate,
}
