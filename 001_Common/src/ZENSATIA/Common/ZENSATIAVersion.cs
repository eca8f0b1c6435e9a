/*
 * Models a four-part version number (major, minor, revision, build) built from separate parts, a
 * dotted string, a ClientVersion or one packed long. Each part fills four decimal digits of the
 * long, so ToNumber and the long constructor reverse each other while every part stays within 0 to
 * 9999. Equals and GetHashCode compare fields, while the ordering operators compare packed
 * numbers.
 */
namespace ZENSATIA.Common;

using System;
using System.Diagnostics.CodeAnalysis;

public class ZENSATIAVersion : IEquatable<ZENSATIAVersion>
{
    /// <summary>
    /// Packing base: each part is one base-10000 digit, so Major is weighted by 10000 cubed.
    /// </summary>
    private const long MULTIPLIER = 10000;

    public ZENSATIAVersion(int major, int minor, int revision, int build)
    {
        this.Major = major;
        this.Minor = minor;
        this.Revision = revision;
        this.Build = build;
    }

    /// <summary>
    /// Unpacks by repeated division and remainder; 1000200030004 gives build 4, revision 3, minor 2
    /// and major 1.
    /// </summary>
    public ZENSATIAVersion(long version)
    {
        this.Build = (int)(version % MULTIPLIER);
        this.Revision = (int)(version / MULTIPLIER % MULTIPLIER);
        this.Minor = (int)(version / MULTIPLIER / MULTIPLIER % MULTIPLIER);
        this.Major = (int)(version / MULTIPLIER / MULTIPLIER / MULTIPLIER % MULTIPLIER);
    }

    /// <summary>
    /// ClientVersion supplies no revision here, so Revision keeps its default of zero.
    /// </summary>
    public ZENSATIAVersion(ClientVersion clientVersion)
    {
        this.Major = clientVersion.GetMajor();
        this.Minor = clientVersion.GetMinor();
        this.Build = clientVersion.GetBuild();
    }

    public int Major { get; set; }

    public int Minor { get; set; }

    public int Revision { get; set; }

    public int Build { get; set; }

    /// <summary>
    /// Missing trailing parts become zero and parts after the fourth are ignored; a non-numeric
    /// part makes int.Parse throw.
    /// </summary>
    public static ZENSATIAVersion Parse(string version)
    {
        var parts = version.Split('.');
        return parts.Length switch
        {
            0 => new ZENSATIAVersion(0, 0, 0, 0),
            1 => new ZENSATIAVersion(int.Parse(parts[0]), 0, 0, 0),
            2 => new ZENSATIAVersion(int.Parse(parts[0]), int.Parse(parts[1]), 0, 0),
            3 => new ZENSATIAVersion(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), 0),
            _ => new ZENSATIAVersion(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]))
        };
    }

    public long ToNumber() => this.Major * MULTIPLIER * MULTIPLIER * MULTIPLIER + this.Minor * MULTIPLIER * MULTIPLIER + this.Revision * MULTIPLIER + this.Build;

    /// <summary>
    /// Requires the exact same runtime type, so a subclass instance never equals a base instance.
    /// </summary>
    public override bool Equals(object? obj) => obj != null && this.GetType() == obj.GetType() && this.Equals((ZENSATIAVersion)obj);

    public override int GetHashCode()
    {
        int hashCode = 268354707;
        hashCode = (hashCode + this.Major) * -1521134295;
        hashCode = (hashCode + this.Minor) * -1521134295;
        hashCode = (hashCode + this.Revision) * -1521134295;
        hashCode = hashCode + this.Build;
        return hashCode;
    }

    /// <summary>
    /// A null other yields false, since comparing a null int? with an int is false.
    /// </summary>
    public bool Equals(ZENSATIAVersion? other) => other?.Major == this.Major && other.Minor == this.Minor && other.Revision == this.Revision && other.Build == this.Build;

    public static bool operator ==(ZENSATIAVersion? v1, ZENSATIAVersion? v2)
    {
        if (v1 is null && v2 is null)
        {
            return true;
        }

        if (v1 is null || v2 is null)
        {
            return false;
        }

        return v1.ToNumber() == v2.ToNumber();
    }

    public static bool operator !=(ZENSATIAVersion v1, ZENSATIAVersion v2) => !(v1 == v2);

    /// <summary>
    /// Ordering compares packed numbers, so both operands must be non-null.
    /// </summary>
    public static bool operator <(ZENSATIAVersion v1, ZENSATIAVersion v2) => v1.ToNumber() < v2.ToNumber();

    public static bool operator >(ZENSATIAVersion v1, ZENSATIAVersion v2) => v1.ToNumber() > v2.ToNumber();

    public static bool operator <=(ZENSATIAVersion v1, ZENSATIAVersion v2) => v1.ToNumber() <= v2.ToNumber();

    public static bool operator >=(ZENSATIAVersion v1, ZENSATIAVersion v2) => v1.ToNumber() >= v2.ToNumber();

    public override string ToString() => this.Major.ToString() + "." + this.Minor.ToString() + "." + this.Revision.ToString() + "." + this.Build.ToString();
}
