/// <summary>
/// Converts between LabeledStrings and TextTriplet both ways: ToDto passes the three properties to
/// the TextTriplet constructor, and ToData fills a new LabeledStrings from the triplet's three
/// accessor methods.
/// </summary>
internal static class ConfigMappingExtensions
{
    internal static TextTriplet ToDto(this LabeledStrings labeledStrings)
    {
        return new TextTriplet(labeledStrings.FirstValue, labeledStrings.SecondValue, labeledStrings.ThirdValue);
    }

    internal static LabeledStrings ToData(this TextTriplet textTriplet)
    {
        LabeledStrings labeledStrings = new LabeledStrings();
        labeledStrings.ThirdValue = textTriplet.ThirdValue();
        labeledStrings.FirstValue = textTriplet.FirstValue();
        labeledStrings.SecondValue = textTriplet.SecondValue();
        return labeledStrings;
    }
}
