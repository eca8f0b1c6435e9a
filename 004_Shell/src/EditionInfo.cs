/// <summary>
/// Immutable pair of a display text and an activation status; ToString returns the text so lists
/// can show it directly.
/// </summary>
internal sealed class EditionInfo
{
    private string description;

    private Shell.ActivationStatus encapsulation;

    public EditionInfo(string description, Shell.ActivationStatus encapsulation)
    {
        this.description = description;
        this.encapsulation = encapsulation;
    }

    public string Description
    {
        get
        {
            return this.description;
        }
    }

    public Shell.ActivationStatus Encapsulation
    {
        get
        {
            return this.encapsulation;
        }
    }

    public override string ToString()
    {
        return this.description;
    }
}
