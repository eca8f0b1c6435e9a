using System;
using System.Collections.Generic;
using Serilog;

/// <summary>
/// Table of <see cref="FrameSegment"/> entries keyed by their position.
/// It tracks whether the entries form a gapless range that ends with a flagged segment,
/// and when the data of the table expires.
/// </summary>
internal sealed class TransmissionWindow
{
    /// <summary>
    /// <i>Stores the value of <see cref="GetExpiryTicks"/></i>
    /// </summary>
    private long expiryTicks;
    /// <summary>
    /// <i>Stores the value of <see cref="GetSequenceNumber"/></i>
    /// </summary>
    private ushort sequenceNumber;
    /// <summary>
    /// <i>Stores the value of <see cref="IsComplete"/></i>
    /// </summary>
    private bool isComplete;
    /// <summary>
    /// <i>Stores the entries returned by <see cref="GetEntries"/>, keyed by <see cref="FrameSegment.GetWindow"/>.</i>
    /// </summary>
    private readonly SortedList<ushort, FrameSegment> entries;
    /// <summary>
    /// <i>The owner that is reset when an entry is received twice.</i>
    /// </summary>
    private ConnectionOwner owner;
    /// <summary>
    /// Initializes an instance of <see cref="TransmissionWindow"/> whose data expires in ten seconds.
    /// </summary>
    /// <param name="ipClient">The owner of the table.</param>
    /// <param name="localID">The sequence number of the table.</param>
    public TransmissionWindow(ConnectionOwner ipClient, ushort localID)
    {
        // The list is sorted by segment position, so Values[0] is always the lowest position and
        // Validate can walk the entries in order.
        this.entries = new SortedList<ushort, FrameSegment>();
        this.SetComplete(false);
        // The expiry is fixed at construction and never extended, so adding entries later does not
        // keep the table alive.
        this.SetExpiryTicks(DateTime.UtcNow.Add(TimeSpan.FromSeconds(10.0)).Ticks);
        this.SetSequenceNumber(localID);
        this.owner = ipClient;
    }

    /// <summary>
    /// Adds a new entry to the table.
    /// </summary>
    /// <param name="node">The entry to add.</param>
    public void AddEntry(FrameSegment node)
    {
        // In case if we received over-write request
        if (this.entries.ContainsKey(node.GetWindow()))
        {
            // A second segment at the same position means the table is being resent; the owner is
            // reset only while active, but the table is emptied in both cases.
            if (this.owner.IsActive())
            {
                Serilog.Log.Logger.Warning(StringDecoder.GetString(1375944423));
                this.owner.Reset(false);
            }
            // Clearing before the add below also keeps SortedList.Add from throwing on the
            // duplicate key.
            this.entries.Clear();
        }
        this.entries.Add(node.GetWindow(), node);
        // Completeness is recomputed after each add, so a later out-of-order segment can turn the
        // flag from false to true.
        this.SetComplete(this.Validate());
    }

    /// <summary>
    /// Gets the moment, in UTC ticks, at which the data of the table expires.
    /// </summary>
    public long GetExpiryTicks()
    {
        return this.expiryTicks;
    }

    /// <summary>
    /// Sets the moment, in UTC ticks, at which the data of the table expires.
    /// </summary>
    /// <param name="value">The expiry moment in ticks.</param>
    private void SetExpiryTicks(long value)
    {
        this.expiryTicks = value;
    }

    /// <summary>
    /// Gets the sequence number of the table.
    /// </summary>
    public ushort GetSequenceNumber()
    {
        return this.sequenceNumber;
    }

    /// <summary>
    /// Sets the sequence number of the table.
    /// </summary>
    /// <param name="value">The sequence number.</param>
    private void SetSequenceNumber(ushort value)
    {
        this.sequenceNumber = value;
    }

    /// <summary>
    /// Gets all entries, ordered by <see cref="FrameSegment.GetWindow"/>.
    /// </summary>
    public IList<FrameSegment> GetEntries()
    {
        // This is the list's live view, not a copy, so it reflects later adds and clears.
        return this.entries.Values;
    }

    /// <summary>
    /// Gets the sign if the data of the table has expired.
    /// </summary>
    public bool IsExpired()
    {
        // Strictly greater, so the table still counts as live at exactly the expiry tick.
        return DateTime.UtcNow.Ticks > this.GetExpiryTicks();
    }

    /// <summary>
    /// Gets the sign if the table is complete.
    /// </summary>
    public bool IsComplete()
    {
        return this.isComplete;
    }

    /// <summary>
    /// Sets the sign if the table is complete.
    /// </summary>
    private void SetComplete(bool flag)
    {
        this.isComplete = flag;
    }

    /// <summary>
    /// Validates the table for completeness: the entries must start at zero,
    /// follow each other without gaps and the last one must be flagged.
    /// </summary>
    private bool Validate()
    {
        if (this.entries.Count == 0)
        {
            // An empty table is never complete, even right after a clear.
            return false;
        }

        // Checks the first entry is 0
        if (this.entries.Values[0].GetWindow() != 0)
        {
            return false;
        }

        // The last entry must be flagged
        if (!this.entries.Values[this.entries.Count - 1].IsFlagged())
        {
            return false;
        }

        // Validate each entry starts where the previous one ends
        int expected = 0;
        // Each segment must begin where the previous one ends; for example positions 0 (length 4),
        // 4 (length 6), 10 give expected values 0, 4, 10 and pass, while 0 (length 4), 5 fails.
        foreach (KeyValuePair<ushort, FrameSegment> item in this.entries)
        {
            if (item.Value.GetWindow() != expected)
            {
                return false;
            }
            // The sum is computed as int, so position plus length does not wrap at the ushort
            // limit of 65535.
            expected = item.Value.GetWindow() + item.Value.GetLength();
        }
        return true;
    }
}
