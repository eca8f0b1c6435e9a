/// <summary>
/// Immutable pair of a display text and a serial port encapsulation; ToString returns the text so
/// lists can show it directly.
/// </summary>
internal sealed class EditionInfo
{
    private string description;

    private App.AudioDevices.DataPortMode encapsulation;

    public EditionInfo(string description, App.AudioDevices.DataPortMode encapsulation)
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

    public App.AudioDevices.DataPortMode Encapsulation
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
