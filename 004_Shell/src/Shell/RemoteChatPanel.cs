/*
 * Hosts a remote device's chat log and lets it move into a separate pop-out window and back.
 * Saving and restoring, also reached through the lifecycle Stop and Start, keep the history text
 * and chat visibility on the device session and stop or start remote display viewing. TogglePopout
 * hides the main window while the pop-out is open, copies the docked panel's state into it and
 * links the two so sent messages and toggles reach the docked log. Docking again reverses this and
 * shows the main window.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LocalizationResources;
using Newtonsoft.Json;

namespace Shell
{
	internal sealed partial class RemoteChatPanel : global::System.Windows.Controls.UserControl, IServiceLifecycle
	{
		/// <summary>
		/// Null while docked and set only while a pop-out window is open, which is how TogglePopout
		/// picks its direction.
		/// </summary>
		private SplashWindow popout;

		public SplashWindow Popout
		{
			get
			{
				return popout;
			}
			private set
			{
				popout = value;
			}
		}

		public RemoteChatPanel(RemoteDeviceSession device)
		{
			InitializeComponent();
			ChatLog.SetDevice(device);
			ChatLog.chatLog.PopoutRequested = TogglePopout;
		}

		/// <summary>
		/// History text and whether the chat view is visible are stored on the device session so
		/// RestoreChatLog can rebuild the panel later.
		/// </summary>
		public void SaveChatLog()
		{
			ChatLog.chatLog.SaveState();
			RemoteDeviceSession device = ChatLog.Device;
			device.ChatLogArchive = ChatLog.chatView.historyBox.Text;
			ChatLog.Device.IsChatLogVisible = ChatLog.chatView.Visibility == Visibility.Visible;
			(ChatLog.chatLog.Device.RemoteFeatures.GetDisplay() as RemoteDisplay).StopViewing();
		}

		public void RestoreChatLog()
		{
			(ChatLog.chatLog.Device.RemoteFeatures.GetDisplay() as RemoteDisplay).StartViewing();
			ChatLog.chatLog.RestoreState();
			ChatLog.chatLog.Focus();
			ChatLog.chatView.historyBox.Text = ChatLog.Device.ChatLogArchive;
			if (ChatLog.Device.IsChatLogVisible)
			{
				// Reopens the chat view only if it was visible when saved.
				ChatLog.chatLog.OpenChatRequested.Invoke();
			}
		}

		void IServiceLifecycle.Stop()
		{
			SaveChatLog();
		}

		void IServiceLifecycle.Start()
		{
			RestoreChatLog();
		}

		public void ClearPopout()
		{
			Popout = null;
		}

		public void TogglePopout()
		{
			if (Popout == null)
			{
				AppBootstrapper.MainWindow.Hide();
				Popout = new SplashWindow
				{
					DataContext = ChatLog.Device
				};
				Popout.ContentPanel.SetDevice(ChatLog.Device);
				Popout.ContentPanel.chatLog.PopoutRequested = TogglePopout;
				Popout.ContentPanel.chatLog.Toolbar.Visibility = ChatLog.chatLog.Toolbar.Visibility;
				Popout.Show();
				// History is copied after Show, and the chat view is toggled open in the pop-out
				// only if it is visible in the docked panel.
				Popout.ContentPanel.chatView.historyBox.Text = ChatLog.chatView.historyBox.Text;
				if (ChatLog.chatView.Visibility == Visibility.Visible)
				{
					Popout.ContentPanel.Toggle();
				}
				// These subscriptions make messages sent and toggles in the pop-out also update
				// the docked panel; they are removed before closing so the closed window no longer
				// calls into it.
				Popout.ContentPanel.chatView.MessageSent += ChatLog.chatView.AppendMessage;
				Popout.ContentPanel.Toggled += ChatLog.Toggle;
				Popout.ContentPanel.chatLog.IsSyncingSelection = true;
				Popout.ContentPanel.chatLog.ScaleSelector.SelectedIndex = ChatLog.chatLog.ScaleSelector.SelectedIndex;
				Popout.ContentPanel.chatLog.IsSyncingSelection = false;
				Popout.ContentPanel.chatLog.PopoutIndicator.Visibility = Visibility.Visible;
				Popout.ContentPanel.chatLog.DockIndicator.Visibility = Visibility.Collapsed;
				Popout.ContentPanel.chatLog.ActionBar.PrimaryButton.IsEnabled = ChatLog.chatLog.ActionBar.PrimaryButton.IsEnabled;
				Popout.ContentPanel.chatLog.ActionBar.SecondaryButton.IsEnabled = ChatLog.chatLog.ActionBar.SecondaryButton.IsEnabled;
				Popout.ContentPanel.chatLog.ActionBar.ModeButton.Style = ChatLog.chatLog.ActionBar.ModeButton.Style;
			}
			else
			{
				ChatLog.chatLog.Toolbar.Visibility = Popout.ContentPanel.chatLog.Toolbar.Visibility;
				Popout.ContentPanel.Toggled -= ChatLog.Toggle;
				Popout.ContentPanel.chatView.MessageSent -= ChatLog.chatView.AppendMessage;
				Popout.Close();
				Popout = null;
				(ChatLog.Device.RemoteFeatures.GetDisplay() as RemoteDisplay).DeviceSettings = new EventHandlerRef(ChatLog.chatLog.OnDeviceSettingsChanged);
				AppBootstrapper.MainWindow.Show();
			}
		}

		public void ShowMessage(string message)
		{
			MessageText.Text = message;
			MessageHost.Visibility = Visibility.Visible;
		}

		public void HideMessage()
		{
			MessageHost.Visibility = Visibility.Collapsed;
		}
	}
}
