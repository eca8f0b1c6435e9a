/*
 * Gathers packet byte counts and publishes per-second rates every four seconds. RecordTraffic
 * feeds each packet to the address and protocol statistics and adds its length to a sent or
 * received counter, all under one shared lock. A four-second timer schedules UpdateRates on the
 * worker. UpdateRates pushes the window totals into both statistics, sets TrafficSend and
 * TrafficReceive (which raises PropertyChanged), then zeroes everything for the next window.
 */
using System;
using System.ComponentModel;

internal sealed class TrafficMonitor : INotifyPropertyChanged, IDisposable
{
    private NetworkUsageMonitor addressMap;
    private ProtocolTrafficStats protocolMap;
    private long trafficSend;
    private long trafficReceive;
    private int sentBytes;
    private int receivedBytes;
    private System.Timers.Timer timer;
    private readonly IWorker worker;
    private bool disposed;
    private readonly object syncRoot = new object();

    public TrafficMonitor(IWorker worker)
    {
        AddressMap = new NetworkUsageMonitor(5, 4);
        ProtocolMap = new ProtocolTrafficStats(5, 4);
        this.worker = worker;
        // The 4000 ms interval is what the divide-by-4 in UpdateRates assumes. Changing one
        // requires changing the other.
        timer = new System.Timers.Timer(4000d) { AutoReset = true };
        timer.Elapsed += OnTimerElapsed;
        timer.Start();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public NetworkUsageMonitor AddressMap
    {
        get { return addressMap; }
        set { addressMap = value; }
    }

    public ProtocolTrafficStats ProtocolMap
    {
        get { return protocolMap; }
        set { protocolMap = value; }
    }

    public long TrafficSend
    {
        get { return trafficSend; }
        set
        {
            trafficSend = value;
            NotifyPropertyChanged(StringDecoder.GetString(1375971457));
        }
    }

    public long TrafficReceive
    {
        get { return trafficReceive; }
        set
        {
            trafficReceive = value;
            NotifyPropertyChanged(StringDecoder.GetString(1375971487));
        }
    }

    public void RecordTraffic(byte[] buffer, int offset, int count, TrafficDirection direction)
    {
        lock (syncRoot)
        {
            AddressMap.RecordPacket(buffer, offset, count, direction);
            ProtocolMap.RecordPacket(buffer, offset, count, direction);
            // Any direction other than Incoming counts as sent.
            if (direction != TrafficDirection.Incoming)
            {
                sentBytes += count;
            }
            else
            {
                receivedBytes += count;
            }
        }
    }

    private void OnTimerElapsed(object sender, EventArgs e)
    {
        // Hands the update to the worker instead of running it on the timer's thread.
        worker.Schedule(UpdateRates);
    }

    private void UpdateRates()
    {
        lock (syncRoot)
        {
            AddressMap.RefreshAddressMap(sentBytes, receivedBytes);
            ProtocolMap.RebuildProtocolList(sentBytes, receivedBytes);
            // For example, 8000 bytes received in a window gives 2000 bytes per second. Integer
            // division drops any remainder.
            TrafficReceive = receivedBytes / 4;
            TrafficSend = sentBytes / 4;
            sentBytes = 0;
            receivedBytes = 0;
            AddressMap.ResetUsage();
            ProtocolMap.Reset();
        }
    }

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void Dispose()
    {
        Dispose7(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only a call with disposing true releases the timer. The flag is set either way, so later
    /// calls do nothing.
    /// </summary>
    protected void Dispose7(bool disposing)
    {
        if (!disposed)
        {
            if (disposing && timer != null)
            {
                timer.Elapsed -= OnTimerElapsed;
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
        }
        disposed = true;
    }
}
