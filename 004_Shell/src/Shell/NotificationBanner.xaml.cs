/*
 * Shows a message banner that hides itself two seconds later and binds its XAML to its own
 * properties. ShowMessage sets the text and makes the banner visible. Each setter raises
 * PropertyChanged only when the value actually changes. A one-shot timer wrapped in a task then
 * turns visibility off again.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;

// ReSharper disable once CheckNamespace

namespace Shell;

public sealed partial class NotificationBanner : UserControl, INotifyPropertyChanged
{
  private bool isNotificationVisible;
  private string textMessage;

  public NotificationBanner()
  {
    // This is set before InitializeComponent so that the XAML bindings resolve against this
    // control's own properties.
    DataContext = this;
    InitializeComponent();
  }

  public bool IsNotificationVisible
  {
    get => isNotificationVisible;
    set
    {
      if (isNotificationVisible == value) return;
      isNotificationVisible = value;
      RaisePropertyChanged(nameof(IsNotificationVisible));
    }
  }

  public string TextMessage
  {
    get => textMessage;
    set
    {
      if (textMessage == value) return;
      textMessage = value;
      RaisePropertyChanged(nameof(TextMessage));
    }
  }

  public void ShowMessage(string message)
  {
    TextMessage = message;
    IsNotificationVisible = true;

    Delay(2000).ContinueWith(_ => IsNotificationVisible = false);
  }

  private Task Delay(int milliseconds)
  {
    var completion = new TaskCompletionSource<object>();
    Timer? timer = null;
    timer = new Timer(_ =>
      {
        completion.SetResult(null);
        timer?.Dispose();
      }
    );
    // The timer is created with no due time and only started here, after the variable is assigned,
    // so the callback can dispose it.
    timer.Change(milliseconds, Timeout.Infinite);
    return completion.Task;
  }

  public event PropertyChangedEventHandler? PropertyChanged;

  protected void RaisePropertyChanged(string propertyName)
  {
    PropertyChangedEventHandler? handler = PropertyChanged;
    if (handler == null)
      return;
    handler(this, new PropertyChangedEventArgs(propertyName));
  }
}
