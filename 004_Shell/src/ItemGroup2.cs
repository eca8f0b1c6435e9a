using System.Collections.Generic;

/// <summary>
/// A named group with an associated list of strings.
/// </summary>
internal sealed class ItemGroup2
{
    /// <summary>
    /// Holds the value of <see cref="GetGroupName"/>
    /// </summary>
    private string groupName;
    /// <summary>
    /// Holds the value of <see cref="GetTags"/>
    /// </summary>
    private List<string> tags;
    /// <summary>
    /// Initializes a new instance of <see cref="ItemGroup2"/> with the specified name and an empty list.
    /// </summary>
    /// <param name="serviceID">The name of the group.</param>
    public ItemGroup2(string serviceID)
    {
        this.SetGroupName(serviceID);
        // A fresh list per instance, so groups built with this constructor never share a list.
        this.SetTags(new List<string>());
    }

    /// <summary>
    /// Initializes a new instance of <see cref="ItemGroup2"/> with the specified name and list.
    /// </summary>
    /// <param name="serviceID">The name of the group.</param>
    /// <param name="addressList">The list associated with the group.</param>
    public ItemGroup2(string serviceID, List<string> addressList)
    {
        this.SetGroupName(serviceID);
        // The caller's list is kept by reference, so later changes by the caller show through
        // GetTags, and a null list is stored as null.
        this.SetTags(addressList);
    }

    /// <summary>
    /// Gets the name of the group.
    /// </summary>
    public string GetGroupName()
    {
        return this.groupName;
    }

    /// <summary>
    /// Sets the name of the group.
    /// </summary>
    private void SetGroupName(string e)
    {
        this.groupName = e;
    }

    /// <summary>
    /// Gets the list associated with the group.
    /// </summary>
    public List<string> GetTags()
    {
        // The stored list itself is returned, so callers can change the group's contents through
        // it.
        return this.tags;
    }

    /// <summary>
    /// Sets the list associated with the group.
    /// </summary>
    private void SetTags(List<string> addressList)
    {
        this.tags = addressList;
    }
}
