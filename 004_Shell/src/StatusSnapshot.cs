internal readonly partial struct StatusSnapshot
{
    private readonly StatusSnapshot.PresenceState kind;
    private readonly bool isFlagged;

    public StatusSnapshot(StatusSnapshot.PresenceState kind, bool isFlagged)
    {
        this.kind = kind;
        this.isFlagged = isFlagged;
    }

    public StatusSnapshot.PresenceState Kind()
    {
        return kind;
    }

    public bool IsFlagged()
    {
        return isFlagged;
    }

    public bool IsPrimary()
    {
        return Kind() == StatusSnapshot.PresenceState.Primary;
    }
}
