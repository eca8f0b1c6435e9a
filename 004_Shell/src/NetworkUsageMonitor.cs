/*
 * Collects byte counts per remote address from raw packets and turns them into a ranked, bindable
 * list. RecordPacket adds each packet's length to a dictionary entry keyed by the IP and MAC of
 * the other side. RefreshAddressMap sorts those entries by total bytes and rebuilds AddressMapList
 * with the top N entries, as per-second rates and as shares of the totals passed in. The counts
 * keep growing until ResetUsage clears the dictionary, and ResetUsage leaves AddressMapList as it
 * is.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

internal sealed class NetworkUsageMonitor : INotifyPropertyChanged
{
    private ObservableCollection<NetworkStatistics2> addressMapList = new();
    
    private int topN;
    
    private int refreshInterval;
    
    /// <summary>
    /// Item1 counts all bytes, Item2 grows only on received packets, Item3 only on sent ones, and
    /// Item4 and Item5 hold the IP and MAC text.
    /// </summary>
    private Dictionary<string, Tuple<int, int, int, string, string>> addressMap = new();
    
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="topn"></param>
    /// <param name="refreshInterval"></param>
    public NetworkUsageMonitor(int topn, int refreshInterval)
    {
        // Used in Take, so zero or a negative value yields an empty list on refresh.
        topN = topn;
        // Must be nonzero, since RefreshAddressMap divides the byte counts by it as integers.
        this.refreshInterval = refreshInterval;
    }

    /// <summary>
    /// Property: obtain AddressMapList
    /// </summary>
    public ObservableCollection<NetworkStatistics2> AddressMapList
    {
        get => addressMapList;
        set
        {
            addressMapList = value;
            OnPropertyChanged(StringDecoder.GetString(1375937120));
        }
    }

    /// <summary>
    /// on property changed
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// On Property Changed
    /// </summary>
    /// <param name="propertyName"></param>
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler? changeevent = PropertyChanged;
        // The handler is copied to a local first, so an unsubscribe between the null check and the
        // call cannot make the call fail with a null.
        changeevent?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    
    /// <summary>
    /// fill in the relation information to Dictionary
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="offset"></param>
    /// <param name="pktlength"></param>
    /// <param name="isSender"></param>
    public void RecordPacket(byte[] bytes, int offset, int pktlength, TrafficDirection isSender)
    {
        //get the network relation
        string ipaddress = string.Empty, macaddress = string.Empty, key = string.Empty;
        byte[] bytesMacAddress = null;
        // Packets for which IsShortFrame returns true all share one fixed key with empty IP and MAC, so
        // they are totalled as a single entry.
        if (!PacketParser.IsShortFrame(bytes, offset, pktlength))
        {
            // For sent packets the other side is the destination, and for received packets it is
            // the source.
            if (isSender == TrafficDirection.Send)
            {
                // Only IPv4 fills ipaddress; for other versions it stays empty and the key rests
                // on the MAC alone.
                if (PacketParser.GetIpVersion(bytes, offset, pktlength) == PacketParser.IpVersion.IPv4)
                    PacketParser.GetDestinationIp(bytes, offset, pktlength, out ipaddress);
                PacketParser.GetDestinationMac(bytes, offset, pktlength, out bytesMacAddress);
            }
            else
            {
                if (PacketParser.GetIpVersion(bytes, offset, pktlength) == PacketParser.IpVersion.IPv4)
                    PacketParser.GetSourceIp(bytes, offset, pktlength, out ipaddress);
                PacketParser.GetSourceMac(bytes, offset, pktlength, out bytesMacAddress);
            }
            
            macaddress = PacketParser.FormatMac(bytesMacAddress);

            // The same IP and MAC pair always builds the same key, so later packets add to the
            // same entry.
            key = ipaddress + StringDecoder.GetString(1375937149) + macaddress;
        }
        else
        {
            ipaddress = string.Empty;
            macaddress = string.Empty;
            key = StringDecoder.GetString(1375937027);
        }

        //check import dictionary
        if (addressMap != null && addressMap.ContainsKey(key))
        {
            //if already added, add it's accumulated value
            if (isSender == TrafficDirection.Send)
                addressMap[key] = new Tuple<int, int, int, string, string>(addressMap[key].Item1 + pktlength, addressMap[key].Item2, addressMap[key].Item3 + pktlength, ipaddress, macaddress);
            else
                addressMap[key] = new Tuple<int, int, int, string, string>(addressMap[key].Item1 + pktlength, addressMap[key].Item2 + pktlength, addressMap[key].Item3, ipaddress, macaddress);
        }
        else
        {
            // The first packet for a key starts its counters at that packet's length in Item1 and
            // in the counter for its direction.
            if (isSender == TrafficDirection.Send)
                addressMap.Add(key, new Tuple<int, int, int, string, string>(pktlength, 0, pktlength, ipaddress, macaddress));
            else
                addressMap.Add(key, new Tuple<int, int, int, string, string>(pktlength, pktlength, 0, ipaddress, macaddress));
        }
    }
    
    /// <summary>
    /// To prepare data have to display on listview
    /// </summary>
    public void RefreshAddressMap(int totalSentBytesPerSecond, int totalReceivedBytesPerSecond)
    {
        KeyValuePair<string, Tuple<int, int, int, string, string>> item = new KeyValuePair<string, Tuple<int, int, int, string, string>>();
        
        //clear the list
        AddressMapList.Clear();
        
        //sort the dictionary
        var firstnRecords = addressMap.OrderByDescending(x => x.Value.Item1).Take(topN);
        foreach (var record in firstnRecords)
        {
            item = record;
            float recievePercent = 0;
            float sendPercent = 0;
            // A zero total leaves the percentage at 0 instead of dividing by zero; for example 500
            // bytes against a total of 2000 gives 25.
            if (totalReceivedBytesPerSecond > 0)
                recievePercent = (item.Value.Item3 * 100f) / totalReceivedBytesPerSecond;
            if (totalSentBytesPerSecond > 0)
                sendPercent = (item.Value.Item2 * 100f) / totalSentBytesPerSecond;
            
            // Rates use integer division, so with refreshInterval 2 a total of 3001 bytes shows as
            // 1500.
            AddressMapList.Add(new NetworkStatistics2()
            {
                IPAddress = item.Value.Item4, MACAddress = item.Value.Item5, TotalBytesPerSecond = item.Value.Item1 / refreshInterval,
                SendBytesPerSecond = item.Value.Item2 / refreshInterval, SendPercentage = sendPercent,
                ReceiveBytesPerSecond = item.Value.Item3 / refreshInterval, ReceivePercentage = recievePercent
            });
        }
    }

    /// <summary>
    /// To clear the Dictionary
    /// </summary>
    public void ResetUsage()
    {
        // Only the counters are cleared; the displayed list changes on the next refresh.
        if (addressMap != null)
            addressMap.Clear();
    }
}
