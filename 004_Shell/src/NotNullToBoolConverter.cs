/// <summary>
/// Converts a value to <c>true</c> when it is not null.
/// </summary>
[System.Windows.Data.ValueConversionAttribute(typeof(object), typeof(bool))]
internal sealed class NotNullToBoolConverter : System.Windows.Data.IValueConverter
{
    #region IValueConverter implementation

    /// <summary>
    /// Converts a value.
    /// </summary>
    /// <param name="value">The value produced by the binding source.</param>
    /// <param name="targetType">The type of the binding target property.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value.If the method returns null, the valid null value is used.
    /// </returns>
    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        // Boxes the result of the null test, so the binding gets a bool true or false and never
        // null.
        return value != null;
    }

    /// <summary>
    /// Converts a value.
    /// </summary>
    /// <param name="value">The value that is produced by the binding target.</param>
    /// <param name="targetType">The type to convert to.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A converted value.If the method returns null, the valid null value is used.
    /// </returns>
    /// <exception cref="System.NotSupportedException"></exception>
    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
        // One-way converter; binding back to the source always throws.
        throw new System.NotSupportedException();
    }

    #endregion
}
