/*
 * Hosts the system information panel for one remote session and turns that session's memory
 * polling on only while the view is visible.
 */
using System.Windows;
using System.Windows.Controls;

// ReSharper disable once CheckNamespace

namespace Shell;

internal sealed partial class SystemInfoView : UserControl
{
  private readonly RemoteDeviceSession session;

  public SystemInfoView(RemoteDeviceSession remoteSession)
  {
    InitializeComponent();
    DataContext = new SystemInfoViewModel(remoteSession, new DeviceViewModel(remoteSession.DeviceInfo, remoteSession.ServerProtocol));
    session = remoteSession;
    IsVisibleChanged += (_, e) => session.EnableMemoryPolling = (bool)e.NewValue;
  }
}
