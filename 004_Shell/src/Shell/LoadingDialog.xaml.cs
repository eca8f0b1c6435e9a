/*
 * Shows a modal status window for a remote device session. The constructor makes a view model the
 * data context and subscribes to its connection failures, and ShowWithOperation stores an async
 * action that runs on Loaded. The setters marshal updates onto the main window's dispatcher, and
 * closing the window unsubscribes from and disposes the view model.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Shell;

public sealed partial class LoadingDialog : Window {
  private Func<Task>? onLoadedAction;
  private readonly DeviceStatusViewModel viewModel;
  private EventHandler? primaryClicked;
  private EventHandler? secondaryClicked;
  internal LoadingDialog(string title, string message, RemoteDeviceSession session) {
    InitializeComponent();

    viewModel = new DeviceStatusViewModel(title, message, session);
    this.DataContext = viewModel;

    // The delegate is kept in a local so the Closed lambda removes the same instance that was
    // added.
    var handler = new EventHandler<DeviceStatusViewModel.ConnectionFailedEventArgs>(ViewModelConnectionFailed);
    viewModel.AddConnectionFailedHandler(handler);
    viewModel.Refresh();

    this.Loaded += OnLoadingDialogLoaded;
    this.Closed += (s, e) => {
      viewModel.RemoveConnectionFailedHandler(handler);
      viewModel.Dispose();
    };

    this.ResizeMode = ResizeMode.NoResize;
  }

  public void AddPrimaryClicked(EventHandler eventHandler) {
    primaryClicked += eventHandler;
  }

  public void RemovePrimaryClicked(EventHandler eventHandler) {
    primaryClicked -= eventHandler;
  }

  public void AddSecondaryClicked(EventHandler eventHandler) {
    secondaryClicked += eventHandler;
  }

  public void RemoveSecondaryClicked(EventHandler eventHandler) {
    secondaryClicked -= eventHandler;
  }

  private void ViewModelConnectionFailed(object? sender, DeviceStatusViewModel.ConnectionFailedEventArgs e) {
    SetTitleAndError(e.Title, e.GetDetails());
  }
  private async void OnLoadingDialogLoaded(object sender, RoutedEventArgs e) {
    if (onLoadedAction == null)
      return;
    await onLoadedAction.Invoke();
  }

  private void PrimaryButton_Click(object sender, RoutedEventArgs _) {
    // Copying the delegate to a local first means a concurrent Remove cannot null it between the
    // check and the call.
    var handler = primaryClicked;
    if (handler != null) {
      handler(this, EventArgs.Empty);
    }
  }

  private void SecondaryButton_Click(object sender, RoutedEventArgs _) {
    var handler = secondaryClicked;
    if (handler != null) {
      handler(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// The action must be stored before ShowDialog, which blocks until the window closes and raises
  /// Loaded during that call.
  /// </summary>
  public bool? ShowWithOperation(Func<Task> onLoadedAction) {
    this.onLoadedAction = onLoadedAction;
    return this.ShowDialog();
  }

  public void SetInfoMessage(string message) {
    // Invoke runs synchronously on the UI thread, so worker threads can call this and return only
    // after the update.
    AppBootstrapper.MainWindow.Dispatcher.Invoke(() => {
      viewModel.InformationMessage = message;
    });
  }

  public void SetTitleAndError(string title, string error) {
    AppBootstrapper.MainWindow.Dispatcher.Invoke(() => {
      viewModel.Title = title;
      viewModel.ErrorMessage = error;
      viewModel.IsLoadingStatus = false;

      // Setting Topmost on and then off brings the window to the front without pinning it there.
      Activate();
      Topmost = true;
      Topmost = false;
    });
  }

  public void CloseOnDispatcher() {
    AppBootstrapper.MainWindow.Dispatcher.Invoke(Close);
  }
}
