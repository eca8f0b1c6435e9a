/*
 * Record pairing an IPAddress with its mask. The address can be replaced after construction, while
 * the mask is fixed once initialized.
 */
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;

public sealed record IpAddressPair
{
    private IPAddress address;
    private readonly IPAddress mask;

    public IpAddressPair(IPAddress address, IPAddress mask)
    {
        this.address = address;
        this.mask = mask;
    }

    public IPAddress GetAddress() => address;

    /// <summary>
    /// Record equality and hashing include this field, so changing it alters Equals and GetHashCode
    /// while the pair may sit in a hash set or dictionary.
    /// </summary>
    public void SetAddress(IPAddress value) => address = value;

    public IPAddress Mask
    {
        get => mask;
        init => mask = value;
    }

    /// <summary>
    /// Supplies the body of the record's ToString: a label, the address, a second label, then the
    /// mask.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException rather than overflowing the stack on deep
        // nesting.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(ResourceStrings.GetString(-1659881830));
        builder.Append(GetAddress());
        builder.Append(ResourceStrings.GetString(-1659881834));
        builder.Append(Mask);
        return true;
    }

    public void Deconstruct(out IPAddress address, out IPAddress mask)
    {
        address = GetAddress();
        mask = Mask;
    }
}
