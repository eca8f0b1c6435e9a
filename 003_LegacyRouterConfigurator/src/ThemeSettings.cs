using FirstFloor.ModernUI.Presentation;
using LocalizationResources;
using System;
using System.Linq;
using System.Windows.Media;

internal sealed partial class ThemeSettings : NotifyPropertyChanged
{
  private Color _selectedAccentColor;
  private Link _selectedTheme;
  private string _fontSize;

  private Color[] accentColors = new[] {
          Color.FromRgb(0x00, 0x89, 0xCF), // blue
          Color.FromRgb(0xE3, 0x97, 0x36), // orange
          Color.FromRgb(0xA4, 0xC4, 0x00), // lime
          Color.FromRgb(0x60, 0xA9, 0x17), // green
          Color.FromRgb(0x00, 0x8A, 0x00), // emerald
          Color.FromRgb(0x00, 0xAB, 0xA9), // teal
          Color.FromRgb(0x1B, 0xA1, 0xE2), // cyan
          Color.FromRgb(0x00, 0x50, 0xEF), // cobalt
          Color.FromRgb(0x6A, 0x00, 0xFF), // indigo
          Color.FromRgb(0xAA, 0x00, 0xFF), // violet
          Color.FromRgb(0xF4, 0x72, 0xD0), // pink
          Color.FromRgb(0xDA, 0x00, 0x7B), // magenta
          Color.FromRgb(0xD8, 0x00, 0x73), // crimson
          Color.FromRgb(0xA2, 0x00, 0x25), // red
          Color.FromRgb(0xE5, 0x14, 0x00), // orange_red
          Color.FromRgb(0xFA, 0x68, 0x00), // orange
          Color.FromRgb(0xF0, 0xA3, 0x0A), // amber
          Color.FromRgb(0xE3, 0xC8, 0x00), // yellow
          Color.FromRgb(0x82, 0x5A, 0x2C),  // brown
          Color.FromRgb(0x6D, 0x87, 0x64), // olive
          Color.FromRgb(0x64, 0x76, 0x87), // steel
          Color.FromRgb(0x76, 0x60, 0x8A), // mauve
          Color.FromRgb(0x87, 0x79, 0x4E) // taupe
      };

  private LinkCollection _themes = new LinkCollection();

  public ThemeSettings()
  {
    // the default theme
    var defaultTheme = UriResources.Themes + "/" + AppResources.DefaultLegacyRouterConfiguratorTheme;

    // add the default themes
    _themes.Add(new Link { DisplayName = "dark", Source = new Uri(defaultTheme, UriKind.Relative) });

    // select the default theme
    SelectedTheme = _themes.First();

    // Any font size other than Large maps to the small label.
    SelectedFontSize = AppearanceManager.Current.FontSize == FontSize.Large ? LargeString : SmallString;

    // The saved accent has to be applied before SynchronizeValues, which reads the accent back
    // from AppearanceManager.
    InitializeConfiguration();

    // initialize some defaults
    SynchronizeValues();

    // synchronize state when AppearanceManager gets changed externally
    AppearanceManager.Current.PropertyChanged += OnThemeChanged;
  }

  /// <summary>
  /// Initialize the configuration
  /// </summary>
  private void InitializeConfiguration()
  {
    // Restore the accent
    string color = Notifier.GetInstance().GetSetting(UIDescriptions.AccentColorPathwayKey, string.Empty);
    // An empty or whitespace value means nothing was saved, and the current accent is kept.
    if (!string.IsNullOrWhiteSpace(color))
    {
      try
      {
        // An unparsable saved colour is logged and ignored, and the current accent stays in place.
        AppearanceManager.Current.AccentColor = (Color)ColorConverter.ConvertFromString(color);
      }
      catch
      {
        string ErrorMessage = UIDescriptions.AccentColorPathwayError + color;
        Log.LogError(ErrorMessage);
        return;
      }
    }
  }

  /// <summary>
  /// Synchronize local properties with their current values from AppearanceManager 
  /// </summary>
  private void SynchronizeValues()
  {
    // If the current theme source matches no listed theme, this yields null. The SelectedTheme
    // setter then reads value.Source and throws.
    SelectedTheme = Themes.FirstOrDefault(l => l.Source.Equals(AppearanceManager.Current.ThemeSource));
    SelectedAccentColor = AppearanceManager.Current.AccentColor;
  }

  /// <summary>
  /// Handle the theme changed event from theme manager
  /// </summary>
  private void OnThemeChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
  {
    // Only theme and accent changes trigger a resync. Font size changes made elsewhere are not
    // reflected back into this class.
    if (e.PropertyName == UIDescriptions.AppearenceManagerThemeSourceLink || e.PropertyName == UIDescriptions.AppearenceManagerAccentColorLink)
    {
      SynchronizeValues();
    }
  }

  public LinkCollection Themes
  {
    get { return _themes; }
  }

  /// <summary>
  /// Gets the available font sizes.
  /// </summary>
  public string[] FontSizes
  {
    // A new array is returned on each get. Selection compares by string value against these
    // labels.
    get { return new[] { SmallString, LargeString }; }
  }

  /// <summary>
  /// Gets the available accent colors
  /// </summary>
  public Color[] AccentColors
  {
    get { return accentColors; }
  }

  /// <summary>
  /// Gets/sets the selected theme
  /// </summary>
  public Link SelectedTheme
  {
    get { return _selectedTheme; }
    set
    {
      if (_selectedTheme != value)
      {
        _selectedTheme = value;
        base.OnPropertyChanged(UIDescriptions.ThemeManagerSelectedTheme);

        // The theme is pushed to AppearanceManager only when the selection actually changes.
        AppearanceManager.Current.ThemeSource = value.Source;
      }
    }
  }

  /// <summary>
  /// Gets/sets the selected font size
  /// </summary>
  public string SelectedFontSize
  {
    get { return _fontSize; }
    set
    {
      if (_fontSize != value)
      {
        _fontSize = value;
        base.OnPropertyChanged(UIDescriptions.ThemeManagerSelectedFontSize);

        AppearanceManager.Current.FontSize = value == LargeString ? FontSize.Large : FontSize.Small;
      }
    }
  }

  /// <summary>
  /// Gets/sets the selected accent color
  /// </summary>
  public Color SelectedAccentColor
  {
    get { return _selectedAccentColor; }
    set
    {
      if (_selectedAccentColor != value)
      {
        _selectedAccentColor = value;
        base.OnPropertyChanged(UIDescriptions.ThemeManagerSelectedAccentColor);

        // and update the accent color
        AppearanceManager.Current.AccentColor = value;
        // The accent is stored as prefix + R + G + B in the configured byte format. For example,
        // with a "#" prefix and two-digit hex, (0x00,0x89,0xCF) becomes "#0089CF".
        byte byteValue = value.R;
        string ColorString = UIDescriptions.AccentColorRegularPrefix + byteValue.ToString(UIDescriptions.AccentColorHexByteValueFormat);
        byteValue = value.G;
        ColorString = ColorString + byteValue.ToString(UIDescriptions.AccentColorHexByteValueFormat);
        byteValue = value.B;
        ColorString = ColorString + byteValue.ToString(UIDescriptions.AccentColorHexByteValueFormat); //Format the Hex String
        // The value is saved under the same key that InitializeConfiguration reads at startup.
        Notifier.GetInstance().SetSetting(UIDescriptions.AccentColorPathwayKey, ColorString); //Save the value
      }
    }
  }
}
