/// <summary>
/// Builds a text label from three bound values: a count, an active flag and a plan tier. The label
/// is returned only for an inactive Pro20 plan. Any other combination, a short array or a value of
/// the wrong type yields an empty string.
/// </summary>
internal sealed class PlanLabelConverter : System.Windows.Data.IMultiValueConverter
{
    public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (values.Length >= 3
            && values[0] is int count
            && values[1] is bool isActive
            && values[2] is Shell.PlanTier plan)
        {
            if (!isActive && plan == Shell.PlanTier.Pro20)
            {
                return StringDecoder.GetString(1375928701) + count.ToString() + StringDecoder.GetString(1375942423);
            }
        }
        return string.Empty;
    }

    public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new System.NotSupportedException();
    }
}

public sealed partial class ModeSelector : ILicenseService
{
    /// <summary>
    /// Fixed at Stopped, so IsStopped is always true and IsPaused and IsRunning are always false.
    /// </summary>
    public ModeKind CurrentMode => ModeKind.Stopped;

    public bool IsPaused => CurrentMode == ModeKind.Paused;

    public bool IsRunning => CurrentMode == ModeKind.Running;

    public bool IsStopped => CurrentMode == ModeKind.Stopped;
}
