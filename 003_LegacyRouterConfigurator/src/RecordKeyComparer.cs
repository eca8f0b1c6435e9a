using System.Collections.Generic;

/// <summary>
/// Provides functionality to allow for fragments to be definitively compared to one another
/// </summary>
internal sealed class RecordKeyComparer : IEqualityComparer<Fragment>
{
  // Tests for equality by comparing the Guid and the numeric code of the two compared objects
  public bool Equals(Fragment x, Fragment y)
  {
    // Two fragments are equal when both GetGuid() and GetCode() match. A null fragment on either side
    // throws.
    if (x.GetGuid() == y.GetGuid() && x.GetCode() == y.GetCode()) return true;
    return false;
  }

  // The algorithm for creating a Hash Code for the object is (GUID.GetHashCode()) XOR (numeric code.GetHashCode())
  public int GetHashCode(Fragment obj)
  {
    // The hash combines the same two values that Equals compares, so equal fragments always get
    // equal hashes.
    uint TempCode = obj.GetCode();
    return obj.GetGuid().GetHashCode() ^ TempCode.GetHashCode();
  }
}
