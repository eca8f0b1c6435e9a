/*
 * Finds the SettingID of every IP-enabled network adapter through a WMI query and builds one
 * fixed, named group of adapter identifiers. Both lists are filled once, in the constructor, and
 * are never refreshed, so adapters that change later are not seen. MatchesKnownAdapter first
 * accepts a name that is itself one of the live IDs. Otherwise it accepts a group name whose
 * identifiers overlap the live IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

internal sealed class AdapterMatcher
{
    /// <summary>
    /// SettingID strings of the adapters found when the object was built. MatchesKnownAdapter reads
    /// it on every call.
    /// </summary>
    private List<string> nicsIds;
    /// <summary>
    /// Named groups whose tags are adapter IDs. Only FillUsedAdapters adds to it.
    /// </summary>
    private List<ItemGroup2> keyAdapters = new List<ItemGroup2>();
    public AdapterMatcher()
    {
        // The WMI query runs synchronously in the constructor, so creating this object blocks
        // until the adapter list is read.
        FillNICsIds();
        FillUsedAdapters();
    }
    /// <summary>
    /// Example: a name equal to a live SettingID returns true at once. "Private_Bridge" returns
    /// true only if at least one of its listed IDs is also live. Any other name returns false.
    /// </summary>
    public bool MatchesKnownAdapter(string adapterName)
    {
        // If the adapter is included in the sniffed adapters then is a sniffed adapter
        if (nicsIds.Contains(adapterName))
        {
            // List.Contains uses the default string equality, so this direct check is
            // case-sensitive, unlike the group check below.
            return true;
        }

        // Look for a key configured adapter matching the adapter name
        ItemGroup2 adapterInfo = keyAdapters.Find(x => x.GetGroupName() == adapterName);

        // If the key configured adapter is found and the adapter IDs intersect the sniffed adapters then is a sniffed adapter
        return adapterInfo != null && nicsIds.Intersect(adapterInfo.GetTags(), StringComparer.InvariantCultureIgnoreCase).Any();
    }
    private void FillNICsIds()
    {
        // The WQL filter IPEnabled = TRUE drops adapters without an IP binding, so their IDs can
        // never match.
        ManagementObjectCollection nics = new ManagementObjectSearcher("select * from Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE").Get();
        nicsIds = new List<string>();
        foreach (System.Management.ManagementObject managementObject in nics)
        {
            // The SettingID property is read by name and turned into a string.
            nicsIds.Add(managementObject["SettingID"].ToString());
        }
    }
    private void FillUsedAdapters()
    {
        // A single group is registered. MatchesKnownAdapter compares its IDs to the live ones
        // ignoring case, so letter case in this list does not matter.
        keyAdapters.Add(new ItemGroup2("Private_Bridge", new List<string> {"{8A4DDB38-D590-480A-BAEB-8E3BC618F7CF}",
                                                                            "{B51DBF90-BC71-4BF3-B8AC-2CE559902C55}",
                                                                            "{FC7C34FE-78D0-4DB3-A50E-23E5847AF90F}",
                                                                            "{AE7214A9-34C4-45E2-9B5F-146121EC4AA3}",
                                                                            "{E1BAAF1A-D1CE-4F3D-B512-5FC4159F889A}",
                                                                            "{B36EBF99-22D5-4885-818B-09DC96FB3956}",
                                                                            "{29FC5654-F4B7-4406-88B6-1F8D8C243D24}",
                                                                            "{5DF76336-3B72-4A87-A9B9-91239C961969}",
                                                                            "{F32BC23F-2F9A-4C0C-8F6F-A3F05E1FB67B}",
                                                                            "{F1F9E72C-5967-49C6-8522-B30FE602BC15}",
                                                                            "{745EB050-02F4-4EE4-BE64-0D6EBFC58634}",
                                                                            "{2450949A-9C4B-4CCF-8FD9-3A66FDF7E01F}",
                                                                            "{1E73210E-4315-4938-A0C9-3658C7C26616}",
                                                                            "{27AC64B8-5004-4933-9046-7B1B808A9544}",
                                                                            "{9F0D84E8-BFFB-4615-A66B-CFD70C7D25F3}",
                                                                            "{B1157C8E-A576-441E-9770-25337784CE66}",
                                                                            "{55D323F9-D3E4-493C-911E-3CB0F6DB9303}",
                                                                            "{0D0E9B9F-CE0E-40C0-8653-9C0336BFB7F1}",
                                                                            "{04C601D2-9BD3-49C8-BB5E-5D8A951CF80A}",
                                                                            "{486F4159-F5CE-4707-83B7-40EB72591206}",
                                                                            "{28A88DF7-376F-46EA-900C-89554AF5ECD5}",
                                                                            "{95DD093A-7C67-4FD3-8A40-023D2C04515E}",
                                                                            "{D78E825F-10D3-49BB-AD28-AEC91B3F8FD9}",
                                                                            "{4EFC5136-0CBB-4416-8CA0-5BABCE4DC3FD}",
                                                                            "{89944DF3-DEBC-4EB5-B736-30753469F48A}",
                                                                            "{8D6E2904-E286-48A4-952B-3F0985FC870E}"}));
    }
}
