/// <summary>A cipher over byte ranges: Transform encrypts, InverseTransform decrypts.</summary>
internal interface IKeyTransform
{
    byte[] Transform(byte[] src, int offset, int length);

    byte[] InverseTransform(byte[] src, int offset, int length);
}
