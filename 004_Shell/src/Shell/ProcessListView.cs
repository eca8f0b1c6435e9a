/*
 * Shows a remote device session's processes in a grid, with a view model fed by the session's
 * process manager. Polling with an interval of 8000 is started and stopped through
 * IServiceLifecycle, so the host decides when refreshing runs. On first load the grid is sorted by
 * memory ascending, and the kill button asks for confirmation before running the selected
 * process's kill command.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LocalizationResources;

namespace Shell {
    internal sealed partial class ProcessListView : UserControl, IServiceLifecycle {
        /// <summary>
        /// Loaded can fire again each time the control re-enters the visual tree; this flag applies
        /// the default sort once, so a sort the user chose later is not reset.
        /// </summary>
        private bool _sortInitialized;

        private readonly RemoteDeviceSession _session;

        private readonly IItemProvider _processProvider;

        private readonly ProcessListViewModel _viewModel;

        public ProcessListView(RemoteDeviceSession session) {
            _session = session;
            _processProvider = session.ProcessManager;
            InitializeComponent();

            _viewModel = new ProcessListViewModel(_session, _processProvider);
            DataContext = _viewModel;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            if (!_sortInitialized) {
                _sortInitialized = true;
                ProcessGrid.Items.SortDescriptions.Clear();
                // MemoryBytes must name a property of the row items for this sort to have any
                // effect.
                ProcessGrid.Items.SortDescriptions.Add(new SortDescription("MemoryBytes",
                    ListSortDirection.Ascending));
                ProcessGrid.Items.Refresh();
            }
        }

        private void KillButton_Click(object sender, RoutedEventArgs e) {
            ProcessViewModel? process = ProcessGrid.SelectedItem as ProcessViewModel;
            // With no row selected, or a selection of another type, the click does nothing.
            if (process is null) return;

            if (MessageBoxHelper.ShowYesNo(
                    string.Format(LocalizationResources_DeviceConnection.DoYouWantToEnd,
                        process.Name),
                    LocalizationResources_DeviceConnection.EndProcessQuestion, MessageKind.Question,
                    true, string.Empty, string.Empty) == MessageBoxResult.Yes) process.KillCommand.Execute(null);
        }

        public void StartPolling() {
            _viewModel.StartRefreshing(8000);
        }

        public void StopPolling() {
            _viewModel.StopRefreshing();
        }

        void IServiceLifecycle.Start() {
            StartPolling();
        }

        void IServiceLifecycle.Stop() {
            StopPolling();
        }
    }
}
