/// <summary>
/// Immutable holder of three strings, set once in the constructor and exposed through accessor
/// methods.
/// </summary>
internal sealed class TextTriplet
{
    private readonly string firstValue;
    private readonly string secondValue;
    private readonly string thirdValue;

    public TextTriplet(string e, string t, string x)
    {
        firstValue = e;
        secondValue = t;
        thirdValue = x;
    }

    public string FirstValue()
    {
        return firstValue;
    }

    public string SecondValue()
    {
        return secondValue;
    }

    public string ThirdValue()
    {
        return thirdValue;
    }
}
