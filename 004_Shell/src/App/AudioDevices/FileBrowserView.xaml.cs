/*
 * Code-behind for a WPF file-list pane that turns keyboard shortcuts, mouse double-clicks, button
 * clicks, type-ahead keys and path-box input into calls on the FileManagerViewModel held in
 * DataContext. Most handlers check the view model and its command's CanExecute first. They then
 * ask the user through a dialog where needed, and only then call Execute. On Loaded, the
 * DataContext type decides how re-sorting is hooked up: a DeviceSession re-sorts the list when its
 * state becomes Connected, and a LocalFileManagerViewModel is given a sort callback. Copy runs
 * CopyCommand on this pane and then PasteCommand on its PartnerControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LocalizationResources;

namespace App.AudioDevices
{
    /// <summary>
    /// Логика взаимодействия для FileBrowserView.xaml
    /// </summary>
    internal sealed partial class FileBrowserView : UserControl
    {
        /// <summary>
        /// Backing field for Device; the handlers read DataContext and never this field.
        /// </summary>
        private DeviceSession _device;
        /// <summary>
        /// Tick count of the last type-ahead key, used to decide whether a new key extends the
        /// search text or starts it over.
        /// </summary>
        private int timestamp = Environment.TickCount;
        /// <summary>
        /// Search text built from type-ahead keys; it is matched as a prefix of DisplayName.
        /// </summary>
        private string _currentName = string.Empty;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public FileBrowserView()
        {
            this.InitializeComponent();

            // Needs InitializeComponent to have run first, because it adds bindings to the
            // FileList element it creates.
            InitKeyBindings();
        }

        /// <summary>
        /// Each shortcut reuses a click handler and passes null sender and args, which those
        /// handlers never read: F2 renames, Delete deletes, Enter opens, Backspace goes to the
        /// parent, F5 refreshes and Ctrl+Shift+N creates a folder.
        /// </summary>
        private void InitKeyBindings()
        {
            this.FileList.InputBindings.Add(new InputBinding(
                new RelayCommand(x => btnRename_Click(null, null)), new KeyGesture(Key.F2)));
            this.FileList.InputBindings.Add(new InputBinding(
                new RelayCommand(x => btnDelete_Click(null, null)), new KeyGesture(Key.Delete)));
            this.FileList.InputBindings.Add(new InputBinding(
                new RelayCommand(x => OpenSelectedItem()), new KeyGesture(Key.Enter)));
            this.FileList.InputBindings.Add(new InputBinding(
                new RelayCommand(x => btnBackFolder_Click(null, null)), new KeyGesture(Key.Back)));
            this.FileList.InputBindings.Add(new InputBinding(
                new RelayCommand(x => btnRefresh_Click(null, null)), new KeyGesture(Key.F5)));
            this.FileList.InputBindings.Add(new InputBinding(
                new RelayCommand(x => btnNewFolder_Click(null, null)), new KeyGesture(Key.N, ModifierKeys.Control | ModifierKeys.Shift)));
        }

        public void SetStatusText(string text)
        {
            this.StatusText.Text = text;
        }

        public void SetStatusAlignment(HorizontalAlignment alignment)
        {
            this.StatusText.HorizontalAlignment = alignment;
        }

        public DeviceSession Device
        {
            get
            {
                return this._device;
            }
            set
            {
                this._device = value;
            }
        }

        /// <summary>
        /// Обработка события загрузки
        /// </summary>
        /// <param name="sender">Объект отправитель</param>
        /// <param name="e">Аргументы события</param>
        private void FileBrowserView_Loaded(object sender, RoutedEventArgs e)
        {
            // The two DataContext kinds are tried in order, and the return means a DeviceSession
            // is never given a SortCallback.
            var session = base.DataContext as DeviceSession;

            if (session != null)
            {
                session.StateChangedCallback = OnSessionStateChanged;
                return;
            }

            LocalFileManagerViewModel localViewModel = base.DataContext as LocalFileManagerViewModel;

            if (localViewModel != null)
            {
                localViewModel.SortCallback = () =>
                {
                    ListViewSortHelper.Sort(this.FileList.Items, null, this.FileList, null);
                };
            }
        }

        /// <summary>
        /// Re-sorts only when the state is Connected; other states and the args value are ignored.
        /// </summary>
        private void OnSessionStateChanged(SessionState state, object args)
        {
            if (state == SessionState.Connected)
            {
                ListViewSortHelper.Sort(this.FileList.Items, null, this.FileList, null);
            }
        }

        #region Handle Type-Ahead

        private void lvw_KeyDown(object sender, KeyEventArgs e)
        {
            // Gap in milliseconds since the previous key. For example, keys a then b 300 ms apart
            // build "ab". A key after a one-second pause starts a new search with just its own
            // character.
            if (Math.Abs(Environment.TickCount - this.timestamp) > 850)
            {
                this._currentName = string.Empty;
            }

            char c = KeyHelper.ToChar(e.Key);

            // Appends the key's character to the search text.
            this._currentName = string.Concat(this._currentName.AsSpan(), new ReadOnlySpan<char>(in c));

            if (DataContext is FileManagerViewModel viewModel)
            {
                // Selects the first item in FolderItems order whose name starts with the search
                // text; if none match, the selection stays as it was.
                if (viewModel.FolderItems.FirstOrDefault(this.StartsWith) is { } pressedItem)
                {
                    this.FileList.SelectedItem = pressedItem;
                    this.FileList.ScrollIntoView(pressedItem);

                    ((ListBoxItem)this.FileList.ItemContainerGenerator.ContainerFromItem(pressedItem))?.Focus();

                    // Only a key that picked an item is marked handled, so Tab, Escape and other
                    // keys still reach focus navigation and the window.
                    e.Handled = true;
                }
            }

            // Updated whether or not an item matched, so the 850 ms window always counts from the
            // last key pressed.
            this.timestamp = Environment.TickCount;
        }

        private bool StartsWith(FileItem obj)
        {
            string str = obj.DisplayName;
            // Invariant culture, case-insensitive prefix test, so "ab" matches "ABC.wav".
            return str.StartsWith(this._currentName, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion Handle Type-Ahead

        #region Handle Path

        private void PathComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                FileManagerViewModel viewModel = base.DataContext as FileManagerViewModel;
                // Navigates to whatever text was typed; other keys leave the text for the binding
                // to handle.
                viewModel.OpenPath(this.PathComboBox.Text);
            }
        }

        private void PathComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            BindingExpression be = this.PathComboBox.GetBindingExpression(ComboBox.TextProperty);
            // Pushes the bound source value back into the box, so text typed but not confirmed
            // with Enter is dropped when focus leaves.
            be.UpdateTarget();
        }

        private void PathComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes that happen while the drop-down is closed do not navigate; only a
            // pick from the open list does.
            if (!this.PathComboBox.IsDropDownOpen)
            {
                return;
            }

            if (this.PathComboBox.SelectedValue == null)
            {
                return;
            }

            (base.DataContext as FileManagerViewModel).OpenPath(this.PathComboBox.SelectedValue.ToString());
        }

        #endregion Handle Path

        #region Handle Commands

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.FileList.SelectedItem is FileItem selectedItem))
            {
                return;
            }

            // Rename works on exactly one item; a multi-selection does nothing.
            if (this.FileList.SelectedItems.Count > 1)
            {
                return;
            }

            var name = selectedItem.Name;
            // Items whose name equals either lookup string, or ends with the third, cannot be
            // renamed; Delete uses the same rule.
            if (name == StringLookup.GetString(-949354817) || name == StringLookup.GetString(-949381464) || name.EndsWith(StringLookup.GetString(-949365394)))
            {
                return;
            }

            if (!(base.DataContext is FileManagerViewModel viewModel))
            {
                return;
            }

            if (!viewModel.RenameCommand.CanExecute(null))
            {
                return;
            }

            // The current name goes in by ref, and the text the user entered comes back in the
            // same variable. The rename runs only when the dialog returns true.
            if (InputDialog.ShowInputDialog(LocalizationResources_Global.Rename, LocalizationResources_DeviceConnection.InsertTheNewName, ref name, LocalizationResources_Global.Rename, string.Empty))
            {
                viewModel.RenameCommand.Execute(name);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            FileManagerViewModel viewModel = base.DataContext as FileManagerViewModel;

            // The name check applies to SelectedFile only, while the count below comes from the
            // whole SelectedFiles list.
            if (viewModel.SelectedFile is not { } selectedFile)
            {
                return;
            }

            var name = selectedFile.Name;
            if (name == StringLookup.GetString(-949354817) || name == StringLookup.GetString(-949381464) ||
                name.EndsWith(StringLookup.GetString(-949365394)))
            {
                return;
            }

            if (!viewModel.DeleteCommand.CanExecute(null))
            {
                return;
            }

            string msg;
            int count = viewModel.SelectedFiles.Count;
            // One item gets a message naming it, and several get a message with the count.
            if (count == 1)
            {
                msg = string.Format(LocalizationResources_DeviceConnection.DoYouWantToDeleteTheSelectedItem, name);
            }
            else
            {
                msg = string.Format(LocalizationResources_DeviceConnection.DoYouWantToDeleteTheSelectedItems, count);
            }

            // DeleteCommand runs only on a Yes answer.
            if (DialogService.ShowQuestion(msg, LocalizationResources_Global.Warning, DialogButtons.Standard, true, string.Empty, string.Empty) == MessageBoxResult.Yes)
            {
                viewModel.DeleteCommand.Execute(null);
            }
        }

        private void lvw_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(base.DataContext is FileManagerViewModel viewModel))
            {
                return;
            }

            // e.Source must be a ListViewItem, so double-clicks on headers or empty space do
            // nothing.
            if (!(e.Source is ListViewItem item))
            {
                return;
            }

            FileItem fileSystemObject = item.Content as FileItem;

            if (fileSystemObject is null)
            {
                return;
            }

            OpenFolderIfSelected(viewModel, fileSystemObject);
        }

        private void OpenSelectedItem()
        {
            if (!(base.DataContext is FileManagerViewModel viewModel))
            {
                return;
            }

            if (viewModel.SelectedFile is not { } selectedFile)
            {
                return;
            }

            // Enter opens only a single selection; a selection of more than one is ignored.
            if (viewModel.SelectedFiles?.Count > 1)
            {
                return;
            }

            OpenFolderIfSelected(viewModel, selectedFile);
        }

        private void OpenFolderIfSelected(FileManagerViewModel viewModel, FileItem fileSystemObject)
        {
            // An entry named with the string from GetString(-949354817) opens the parent instead
            // of being treated as a folder name.
            if (fileSystemObject.Name == StringLookup.GetString(-949354817))
            {
                viewModel.OpenParentFolder();
            }
            else if (fileSystemObject.IsFolder())
            {
                // Builds the child path as FullPath, then the string from GetString(-949381464)
                // only when FullPath is non-empty and does not already end with it, then the
                // folder name. An empty FullPath gives just the name, and the joining string is
                // never doubled. Non-folder items do nothing.
                viewModel.OpenPath(viewModel.FullPath
                                   + (string.IsNullOrEmpty(viewModel.FullPath)
                                      || viewModel.FullPath.EndsWith(StringLookup.GetString(-949381464))
                                          ? string.Empty
                                          : StringLookup.GetString(-949381464)) + fileSystemObject.Name);
            }
        }

        private void btnBackFolder_Click(object sender, RoutedEventArgs e)
        {
            if (!(base.DataContext is FileManagerViewModel viewModel))
            {
                return;
            }

            viewModel.OpenParentFolder();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (!(base.DataContext is FileManagerViewModel viewModel))
            {
                return;
            }

            viewModel.Refresh();
        }

        private void btnNewFolder_Click(object sender, RoutedEventArgs e)
        {
            if (!(base.DataContext is FileManagerViewModel viewModel))
            {
                return;
            }

            if (!viewModel.NewFolderCommand.CanExecute(null))
            {
                return;
            }

            string str = string.Empty;

            // Starts from an empty name, and creates the folder only if the dialog returns true.
            if (InputDialog.ShowInputDialog(LocalizationResources_DeviceConnection.CreateFolder, LocalizationResources_DeviceConnection.InsertTheFolderName, ref str, LocalizationResources_Global.Create, string.Empty))
            {
                viewModel.NewFolderCommand.Execute(str);
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            FileManagerViewModel viewModel = base.DataContext as FileManagerViewModel;
            FileManagerViewModel partner = viewModel.PartnerControl;

            // The size check runs only when the partner pane is local, and only when this pane is
            // a DeviceSession whose RuntimeVersion is below LargeFileSupport.
            if ((object)partner is LocalFileManagerViewModel)
            {
                if ((object)viewModel is DeviceSession session
                    && session.RuntimeVersion < RuntimeVersions.LargeFileSupport
                    && MyHugeFileSizeInListFiles(viewModel.SelectedFiles))
                {
                    // Shows the 2 GB limit message and cancels the whole copy, even when other
                    // selected files are small.
                    DialogService.ShowMessage(string.Format(LocalizationResources_DeviceConnection.CurrentRuntimeVersionSupportsDownloadOfFilesSmallerThan2GB, BrandingResources.AppResources.ProductWeb), ClientApplication.TitlePrefix, DialogButtons.Standard, false, string.Empty);
                    return;
                }
            }

            if (!viewModel.CopyCommand.CanExecute(null))
            {
                return;
            }

            // Copy fills this pane's side and then the partner pastes, so the pair moves the
            // selection into the other pane. A paste that cannot run is silently skipped after the
            // copy.
            viewModel.CopyCommand.Execute(null);

            if (partner.PasteCommand.CanExecute(null))
            {
                partner.PasteCommand.Execute(null);
            }
        }

        private static bool MyHugeFileSizeInListFiles(List<FileItem> listFiles)
        {
            // Folders are skipped. A file counts when its size is above int.MaxValue
            // (2,147,483,647), so a 3,000,000,000-byte file blocks the copy and a
            // 2,000,000,000-byte one does not.
            return listFiles.Any(file => !file.IsFolder() && file.GetSize() > int.MaxValue);
        }

        #endregion Handle Commands
    }
}
