// Stand-in for FirstFloor.ModernUI.Presentation (ModernUI.WPF is not served): property-change base,
// navigation links and the appearance manager that swaps theme, accent colour and font size in the
// application's resources.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Presentation
{
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class Link : NotifyPropertyChanged
    {
        private string displayName;
        private Uri source;

        public string DisplayName
        {
            get => displayName;
            set { if (displayName != value) { displayName = value; OnPropertyChanged(nameof(DisplayName)); } }
        }

        public Uri Source
        {
            get => source;
            set { if (source != value) { source = value; OnPropertyChanged(nameof(Source)); } }
        }
    }

    public class LinkCollection : ObservableCollection<Link>
    {
    }

    public enum FontSize
    {
        Large,
        Small
    }

    /// <summary>
    /// Keeps the theme dictionary, the accent colour and the font size in Application.Current's
    /// resources, raising a change for each.
    /// </summary>
    public class AppearanceManager : NotifyPropertyChanged
    {
        public const string KeyAccentColor = "AccentColor";
        public const string KeyAccent = "Accent";
        public const string KeyDefaultFontSize = "DefaultFontSize";

        private static AppearanceManager current;
        private ResourceDictionary themeDictionary;
        private Color accentColor = Color.FromRgb(0x1B, 0xA1, 0xE2);
        private FontSize fontSize = FontSize.Large;

        public static AppearanceManager Current => current ??= new AppearanceManager();

        private static ResourceDictionary Resources => Application.Current?.Resources;

        public Uri ThemeSource
        {
            get => themeDictionary?.Source;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (value.Equals(ThemeSource)) return;
                var dictionaries = Resources?.MergedDictionaries;
                var loaded = new ResourceDictionary { Source = value };
                if (dictionaries != null)
                {
                    if (themeDictionary != null) dictionaries.Remove(themeDictionary);
                    dictionaries.Add(loaded);
                }
                themeDictionary = loaded;
                OnPropertyChanged(nameof(ThemeSource));
            }
        }

        public Color AccentColor
        {
            get => accentColor;
            set
            {
                accentColor = value;
                if (Resources != null)
                {
                    Resources[KeyAccentColor] = value;
                    Resources[KeyAccent] = new SolidColorBrush(value);
                }
                OnPropertyChanged(nameof(AccentColor));
            }
        }

        public FontSize FontSize
        {
            get => fontSize;
            set
            {
                if (fontSize == value) return;
                fontSize = value;
                if (Resources != null) Resources[KeyDefaultFontSize] = value == FontSize.Small ? 12D : 13D;
                OnPropertyChanged(nameof(FontSize));
            }
        }
    }
}
