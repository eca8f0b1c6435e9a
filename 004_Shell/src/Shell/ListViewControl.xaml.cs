/*
 * Code-behind for a file-list pane whose behaviour depends on what its DataContext is: an
 * IFileBrowserViewModel or IFileBrowserNode for navigation and file commands, a
 * RemoteDeviceSession for device-only actions, and a FileExplorerViewModel for the local
 * selection. Keyboard gestures on the list, toolbar clicks and double-clicks go into the same
 * handlers, so each command runs the same guards whichever input starts it. Typed letters drive a
 * type-ahead search that selects the first matching item. Transfers go through a
 * FileTransferViewModel set from outside, and the direction is chosen by whether the bound pane is
 * remote.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrandingResources;
using LocalizationResources;
using ToolsResources;
using Serilog;
using Microsoft.Win32;
using System.Linq;
using System;

namespace Shell
{
    internal sealed partial class DeviceFilesView : UserControl
    {
        /// <summary>
        /// Stays null until SetTransferService is called, and Transfer_Click does nothing while it
        /// is null.
        /// </summary>
        FileTransferViewModel? _TransferService;

        #region Keyboard search engine
        /// <summary>
        /// Starts at construction time so the first key press is measured against it, and is
        /// updated after every key in ListView_KeyDown.
        /// </summary>
        int _LastKeyPressTicks = Environment.TickCount;
        /// <summary>
        /// Holds the type-ahead prefix built up from keys that arrive within 850 ms of each other.
        /// </summary>
        string _KeysPressed = string.Empty;
        #endregion

        public DeviceFilesView()
        {
            this.InitializeComponent();

            // Each gesture reuses the click handler or its wrapper with null arguments, so
            // keyboard and mouse get the same checks; F5 is bound to Up_Click, which calls
            // NavigateUp.
            SetupInputBindings();

            // Moves RefreshList from the view model that is left to the one that is being set, so
            // the list is re-sorted when its own folder changes.
            DataContextChanged += (s, e) =>
            {
                (e.OldValue as IFileBrowserViewModel)?.StopObservingFolderChanged(RefreshList);
                (e.NewValue as IFileBrowserViewModel)?.ObserveFolderChanged(RefreshList);
            };
        }

        void SetupInputBindings()
        {
            FileList.InputBindings.Add(new InputBinding(new RelayCommand2(_ => Rename()), new KeyGesture(Key.F2)));
            FileList.InputBindings.Add(new InputBinding(new RelayCommand2(_ => DeleteItem()), new KeyGesture(Key.Delete)));
            FileList.InputBindings.Add(new InputBinding(new RelayCommand2(_ => OpenSelectedItem()), new KeyGesture(Key.Enter)));
            FileList.InputBindings.Add(new InputBinding(new RelayCommand2(_ => Back_Click(null, null)), new KeyGesture(Key.Back)));
            FileList.InputBindings.Add(new InputBinding(new RelayCommand2(_ => Up_Click(null, null)), new KeyGesture(Key.F5)));
            FileList.InputBindings.Add(new InputBinding(new RelayCommand2(_ => CreateFolder()), new KeyGesture(Key.N, ModifierKeys.Control | ModifierKeys.Shift)));
        }

        public void SetPathText(string value)
        {
            PathText.Text = value;
        }

        public void SetTextAlignment(HorizontalAlignment value)
        {
            PathText.HorizontalAlignment = value;
        }

        public RemoteDeviceSession? Device { get; set; }

        public FileTransferViewModel? GetTransferService()
        {
            return _TransferService;
        }

        public void SetTransferService(FileTransferViewModel? value)
        {
            _TransferService = value;
        }

        void RefreshList()
        {
            // Re-sorts the list's items through ItemsSelectionHelper after a folder change on the
            // observed view model.
            ItemsSelectionHelper.Sort(FileList.Items, null, FileList, null);
        }

        private void ListView_KeyDown(object sender, KeyEventArgs e)
        {
            // A gap of more than 850 ms starts a new search: typing "d" then "o" 300 ms later
            // searches "do", but "o" after a one-second pause searches "o".
            if (Math.Abs(Environment.TickCount - _LastKeyPressTicks) > 850)
            {
                _KeysPressed = string.Empty;
            }

            // The converted character is appended even when no item matches, so later keys within
            // the window extend a prefix that may never match.
            char key = KeyCharConverter.KeyToChar(e.Key);

            _KeysPressed += key;

            // Matching ignores case and culture and checks DisplayName only; the first match in
            // FolderItems order wins.
            if (base.DataContext is IFileBrowserNode vm
                && vm.FolderItems.FirstOrDefault(f => f.DisplayName.StartsWith(_KeysPressed, StringComparison.InvariantCultureIgnoreCase)) is FileItem file)
            {
                FileList.SelectedItem = file;

                FileList.ScrollIntoView(file);

                (FileList.ItemContainerGenerator.ContainerFromItem(file) as ListViewItem)?.Focus();

                // Marked handled so the ListView's own key handling does not also act on the same
                // key; a key that picked nothing, such as Tab or Escape, goes on up the tree.
                e.Handled = true;
            }

            // Updated on every key, matched or not, so the 850 ms window is always measured from
            // the most recent key.
            _LastKeyPressTicks = Environment.TickCount;
        }

        void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            if (DataContext is not IFileBrowserNode vm)
            {
                return;
            }

            // The typed text is passed as-is only on Enter; any other key just edits the text.
            vm.NavigateTo(LocationCombo.Text);
        }

        private void ComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Pulls the bound value back into the text box, so text typed but not submitted with
            // Enter is thrown away when focus leaves.
            LocationCombo.GetBindingExpression(ComboBox.TextProperty)?.UpdateTarget();
        }

        void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a selection made from the open drop-down navigates; selection changes while it
            // is closed, such as those coming from the binding, are ignored.
            if (!LocationCombo.IsDropDownOpen)
            {
                return;
            }

            if (LocationCombo.SelectedValue == null)
            {
                return;
            }

            if (DataContext is not IFileBrowserNode vm)
            {
                return;
            }

            vm.NavigateTo(LocationCombo.SelectedValue.ToString()!);
        }

        private void Rename(object? sender, RoutedEventArgs? e)
        {
            FileItem? file = FileList.SelectedItem as FileItem;
            if (file == null)
            {
                return;
            }

            // Renaming needs exactly one selected item, so a multiple selection does nothing even
            // though SelectedItem is set.
            if (FileList.SelectedItems.Count > 1)
            {
                return;
            }

            string name = file.Name;
            // Items whose name equals either of the two decoded strings, or ends with the third,
            // cannot be renamed; Delete applies the same test.
            if (name == StringDecoder.GetString(1375939932)
                || name == StringDecoder.GetString(1375941733)
                || name.EndsWith(StringDecoder.GetString(1375950994)))
            {
                return;
            }

            var viewmodel = base.DataContext as IFileBrowserViewModel;
            if (viewmodel == null)
            {
                return;
            }

            if (!viewmodel.RenameCommand.CanExecute(null))
            {
                return;
            }

            // The dialog starts with the current name through the ref parameter and writes the
            // edited text back into it; RenameCommand runs only when the dialog returns true.
            if (TextInputDialog.PromptForInput(LocalizationResources_Global.Rename, LocalizationResources_DeviceConnection.InsertTheNewName, ref name, LocalizationResources_Global.Rename, string.Empty))
            {
                viewmodel.RenameCommand.Execute(name);
            }
        }

        private void Delete(object? sender, RoutedEventArgs? e)
        {
            IFileBrowserViewModel? vm = base.DataContext as IFileBrowserViewModel;
            if (vm == null)
            {
                return;
            }

            if (vm.SelectedFile == null)
            {
                return;
            }

            // Unlike Rename, the name check looks only at the view model's SelectedFile, even when
            // several files are selected.
            string name = vm.SelectedFile.Name;
            if (name == StringDecoder.GetString(1375939932)
                || name == StringDecoder.GetString(1375941733)
                || name.EndsWith(StringDecoder.GetString(1375950994)))
            {
                return;
            }

            if (vm.DeleteCommand.CanExecute(null))
            {
                string message;
                // The count picks the message: with one file the name is shown, while with three
                // files the plural text is formatted with 3.
                int count = vm.SelectedFiles.Count;
                if (count == 1)
                {
                    message = string.Format(LocalizationResources_DeviceConnection.DoYouWantToDeleteTheSelectedItem, name);
                }
                else
                {
                    message = string.Format(LocalizationResources_DeviceConnection.DoYouWantToDeleteTheSelectedItems, count);
                }

                // DeleteCommand runs only after the user answers Yes; the command takes no
                // argument and acts on the view model's own selection.
                if (MessageBoxHelper.ShowYesNo(message, LocalizationResources_Global.Warning, MessageKind.Warning, true, string.Empty, string.Empty) == MessageBoxResult.Yes)
                {
                    vm.DeleteCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Open the selected item using Enter
        /// </summary>
        void OpenSelectedItem()
        {
            IFileBrowserNode? vm = base.DataContext as IFileBrowserNode;
            if (vm == null)
            {
                return;
            }

            FileItem? file = vm.SelectedFile;
            if (file == null)
            {
                return;
            }

            // The null-conditional means a null SelectedFiles counts as a single selection and the
            // item is opened.
            if (vm.SelectedFiles?.Count > 1)
            {
                return;
            }

            Open(vm, file);
        }

        void Open(IFileBrowserNode vm, FileItem file)
        {
            // An item named with the first decoded string navigates back instead of opening a
            // folder.
            if (file.Name == StringDecoder.GetString(1375939932))
            {
                vm.NavigateBack();
                return;
            }

            // Items that are not folders are ignored here; nothing is launched.
            if (file.IsFolder)
            {
                // DisplayName is preferred, and Name is used only when DisplayName is null or
                // empty.
                string name = string.IsNullOrEmpty(file.DisplayName) ? file.Name : file.DisplayName;
                string left = vm.FullPath;
                // The decoded joining string is placed between the path and the name unless the
                // path is empty or already ends with it: "A" plus name "B" gives "A", joiner, "B",
                // while an empty path gives just "B".
                vm.NavigateTo(((left + ((!string.IsNullOrEmpty(vm.FullPath) && !vm.FullPath.EndsWith(StringDecoder.GetString(1375941733))) ? StringDecoder.GetString(1375941733) : string.Empty))) + (name));
            }
        }

        private void ListView_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            IFileBrowserNode? vm = base.DataContext as IFileBrowserNode;
            if (vm is null)
            {
                return;
            }

            // Only acts when the event's source is the ListViewItem itself; double-clicks on empty
            // list space or other elements do nothing.
            ListViewItem? item = e.Source as ListViewItem;
            if (item is null)
            {
                return;
            }

            FileItem? file = item.Content as FileItem;
            if (file is null)
            {
                return;
            }

            Open(vm, file);
        }

        private void Back_Click(object? sender, RoutedEventArgs? e)
        {
            (base.DataContext as IFileBrowserNode)?.NavigateBack();
        }

        private void Up_Click(object? sender, RoutedEventArgs? e)
        {
            (base.DataContext as IFileBrowserNode)?.NavigateUp();
        }

        /// <summary>
        /// Rename using F2
        /// </summary>
        void Rename()
        {
            Rename(null, null);
        }

        /// <summary>
        /// Create folder using Ctrl + Shift + N
        /// </summary>
        void CreateFolder()
        {
            NewFolder_Click(null, null);
        }

        /// <summary>
        /// Delete using the Delete key
        /// </summary>
        void DeleteItem()
        {
            Delete(null, null);
        }

        private void NewFolder_Click(object? sender, RoutedEventArgs? e)
        {
            IFileBrowserViewModel? vm = base.DataContext as IFileBrowserViewModel;
            if (vm is null)
            {
                return;
            }

            if (!vm.NewFolderCommand.CanExecute(null))
            {
                return;
            }

            // The dialog starts with an empty name, and NewFolderCommand receives whatever text
            // the user confirms.
            string name = string.Empty;
            if (TextInputDialog.PromptForInput(LocalizationResources_DeviceConnection.CreateFolder, LocalizationResources_DeviceConnection.InsertTheFolderName, ref name, LocalizationResources_Global.Create, string.Empty))
            {
                vm.NewFolderCommand.Execute(name);
            }
        }

        /// <summary>
        /// Hands the list's selection to its pane: the device's pane takes it through
        /// SetSelectedFilesFromList, the local pane as its SelectedFiles (the transfer reads both).
        /// </summary>
        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is RemoteDeviceSession session)
            {
                session.SetSelectedFilesFromList(FileList.SelectedItems);
            }
            else if (DataContext is FileExplorerViewModel local)
            {
                // Cast throws if any selected entry is not a FileItem; a new list is built on
                // every selection change.
                local.SelectedFiles = FileList.SelectedItems.Cast<FileItem>().ToList();
            }
        }

        /// <summary>Runs the one selected program on the device (the session checks the selection and the rights).</summary>
        private void Run_Click(object? sender, RoutedEventArgs? e)
        {
            (DataContext as RemoteDeviceSession)?.TryExecuteSelectedFile(string.Empty);
        }

        /// <summary>
        /// The device gathers its logs, sends them into a temporary folder, and they are moved into
        /// the user's folder.
        /// </summary>
        private async void ExportLogs_Click(object? sender, RoutedEventArgs? e)
        {
            // The transfer starts only when the device reports that gathering the logs succeeded.
            if (DataContext is RemoteDeviceSession session && await session.ExportDeviceLogsAsync())
            {
                // MoveExportedLogs waits for the transfer to finish and takes its result, so the
                // move follows the download.
                session.MoveExportedLogs(await session.StartDeviceLogTransfer());
            }
        }

        private void Transfer_Click(object? sender, RoutedEventArgs? e)
        {
            if (GetTransferService() is null)
            {
                return;
            }

            IFileBrowserViewModel? vm = base.DataContext as IFileBrowserViewModel;
            if (vm is null)
            {
                return;
            }

            // The bound pane's IsRemote flag picks the direction: a remote pane uses
            // TransferFromRight, a local one uses TransferFromLeft.
            if (vm.IsRemote)
            {
                // Files from the device are checked for size first, and if any are too large a
                // warning is shown and nothing is transferred.
                if (GetTransferService()!.HasOversizedFiles(vm.SelectedFiles))
                {
                    MessageBoxHelper.ShowMessageWithButtons(string.Format(LocalizationResources_DeviceConnection.CurrentRuntimeVersionSupportsDownloadOfFilesSmallerThan2GB, BrandingResources.AppResources.ProductWeb), AppBootstrapper.ErrorCaption, MessageKind.Warning, false, string.Empty);
                    return;
                }

                GetTransferService()!.TransferFromRight();
                return;
            }

            GetTransferService()!.TransferFromLeft();
        }
    }

}
