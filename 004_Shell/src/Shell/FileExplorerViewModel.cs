using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Serilog;

namespace Shell;

// use for remote file transfer
internal sealed partial class FileExplorerViewModel : INotifyPropertyChanged, IFileBrowserNode
    {
        /// <summary>
        /// Assigned through the Device setter so the handler for the previous session is detached
        /// before the new one is attached.
        /// </summary>
        private RemoteDeviceSession _device;
        /// <summary>
        /// Static, so the recent-path list is shared by every instance of this view model.
        /// </summary>
        private static ObservableCollection<string> _recentPaths;
        public VoidHandler Context;
        private readonly AliasMap aliasMap = new AliasMap();

        /// <summary>
        /// The empty path shows the root list of drives and common folders.
        /// </summary>
        public FileExplorerViewModel()
        {
            folderItems = new ObservableCollection<FileItem>();
            NavigateTo(String.Empty);
        }

        #region property changed
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Each assignment raises change notifications for the capability flags that depend on the
        /// session's DeviceInfo.
        /// </summary>
        public RemoteDeviceSession Device
        {
            set
            {
                // Detach first, or the old session would keep raising CanTransferFiles on this
                // instance.
                if (_device != null)
                    _device.PropertyChanged -= OnDevicePropertyChanged;
                _device = value;
                RaisePropertyChanged("Device");
                RaisePropertyChanged("CanSend");
                RaisePropertyChanged("CanReceive");
                RaisePropertyChanged("CanExecute");
                if (_device != null)
                    _device.PropertyChanged += OnDevicePropertyChanged;
            }
            get { return _device; }
        }

        /// <summary>
        /// The device's FullPath is one input to CanTransferFiles, so that flag is refreshed
        /// whenever it changes.
        /// </summary>
        void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FullPath")
                RaisePropertyChanged("CanTransferFiles");
        }

        public bool IsExecuteRemoteProgramButtonVisible { get { return false; } }
        public bool IsExecuteRemoteProgramButtonEnabled { get { return false; } }
        public bool CanExecuteSelectedFile { get { return false; } }

        public IFileBrowserNode PartnerControl { get; set; }

        private bool isTransferingFiles;
        public bool IsTransferingFiles
        {
            get { return isTransferingFiles; }
            set
            {
                isTransferingFiles = value;
                RaisePropertyChanged("IsTransferingFiles");
                RaisePropertyChanged("CanTransferFiles");
            }
        }

        /// <summary>
        /// Gives false while a device is attached but has a blank FullPath, when nothing is
        /// selected, when ".." is selected, or while a transfer is running. With no device
        /// attached, only the selection and transfer checks apply.
        /// </summary>
        public bool CanTransferFiles
        {
            get
            {
                if (Device != null && string.IsNullOrWhiteSpace(Device.FullPath))
                        return false;

                if (SelectedFiles == null || SelectedFiles.Count == 0)
                        return false;

                // don't allow drag and drop on parent folder
                if (SelectedFiles != null)
                    foreach (FileItem item in SelectedFiles)
                        if (item.Name == "..")
                            return false;


                return !IsTransferingFiles;
            }
        }

        public ObservableCollection<string> RecentPaths
        {
            get {
                // Created on first access and kept for the life of the process.
                _recentPaths ??= [];
                return _recentPaths; }
        }

        // Local filesystem provides write access, remote transfers read from this
        public bool CanSend
        {
            get {
                if (Device != null)
                    return Device.DeviceInfo.IsRemoteAccessFileWrite;
                else
                    return false; }
        }

        // Local filesystem provides read access, remote transfers write to this
        public bool CanReceive
        {
            get {
                if (Device != null)
                    return Device.DeviceInfo.IsRemoteAccessFileRead;
                else
                    return false; }
        }

        public bool CanWrite { get { return true; } }

        public bool CanRead { get { return true; } }

        public bool CanExecute
        {
            get
            {
                if (Device != null)
                    return Device.DeviceInfo.IsRemoteAccessSystem;
                else
                    return false;
            }
        }

        public bool IsRemote { get { return false; } }

        private string fullPath;
        /// <summary>
        /// Setting a new value navigates to it, unless NavigateTo is already running and is itself
        /// assigning the resolved path.
        /// </summary>
        public string FullPath
        {
            get { return fullPath; }
            // Equal values are ignored, so assigning the current path raises no event. Use
            // NavigateUp to reload the same folder.
            set
            {
                if (value != fullPath)
                {
                    if (!changePathCanceled)
                        NavigateTo(value);
                    else
                        fullPath = value;
                    RaisePropertyChanged("FullPath");
                }
            }
        }

        private string logicalPath;
        public string LogicalPath
        {
            get { return logicalPath; }
            set
            {
                if (value != logicalPath)
                {
                    logicalPath = value;
                    RaisePropertyChanged("LogicalPath");
                }
            }
        }

        // change local folder
        public void NavigateBack()
        {
            if (!String.IsNullOrEmpty(LogicalPath))
            {
                string lPath = GetParentPath(LogicalPath);
                NavigateTo(lPath);
            }
        }

        /// <summary>
        /// Drops the trailing separator and then the last segment. For example "C:\Data\Logs" gives
        /// "C:\Data", "C:\Data" gives "C:" and then "C:\" because a two-character result is treated
        /// as a drive root, and "C:\" gives the empty string, which is the drive list. An empty
        /// input would throw, so callers must pass a non-empty path.
        /// </summary>
        private static string GetParentPath(string path)
        {
            string retVal = path;

            var lastChar = path.Length;
            var firstChar = lastChar - 1;

            string lastCharacter = path.Substring(firstChar, lastChar - firstChar);

            if (lastCharacter == "\\")
            {
                retVal = retVal.Substring(0, retVal.Length - 1);
            }


            if (retVal.Contains('\\'))
            {
                retVal = retVal.Substring(0, retVal.LastIndexOf('\\'));
            }
            else
            {
                retVal = string.Empty;
            }

            // A bare drive such as "C:" must get its separator back. Without it the path is
            // relative to that drive's current directory.
            if (retVal.Length == 2)
                retVal += "\\";

            return retVal;
        }

        #region toolbar actions
        // refresh folder item list
        public void NavigateUp()
        {
            // Reloads the current folder so that changes on disk since the last listing show up.
            NavigateTo(fullPath);
        }
        #endregion

        /// <summary>
        /// Reentrancy guard: NavigateTo assigns FullPath, and the FullPath setter calls NavigateTo
        /// again.
        /// </summary>
        private bool changePathCanceled = false;
        public void NavigateTo(string nextPath)
        {
            if (changePathCanceled)
                return;
            // Set before any property assignment so that the nested setter calls do not navigate.
            changePathCanceled = true;
            try
            {
                // Must run before FullPath is overwritten, because the conversion compares against
                // the folder being left.
                string logPath = ConvertFullPathToLogical(nextPath, this.fullPath, logicalPath);
                LogicalPath = logPath;
                // Alias names added for the root entries, such as "Desktop", are turned back into
                // real directories here.
                string fullPath = aliasMap.Resolve(nextPath);
                FullPath = fullPath;

                if (!String.IsNullOrEmpty(LogicalPath))
                {
                    if (!RecentPaths.Contains(LogicalPath))
                        RecentPaths.Add(LogicalPath);
                }

                // The drive list is filled on a worker thread. Items arrive on the UI thread
                // afterwards, so the list starts out empty.
                if (fullPath == String.Empty)
                {
                    FolderItems.Clear();

                    ThreadPool.QueueUserWorkItem(new WaitCallback(PopulateDrivesAsync));
                }
                else
                {
                    DirectoryInfo di = new DirectoryInfo(FullPath);

                    List<FileItem> itemList = new List<FileItem>();
                    // The ".." entry always comes first. CanTransferFiles refuses a selection that
                    // contains it.
                    FileItem newItem = new FileItem();
                    newItem.Name = "..";
                    newItem.DisplayName = "..";
                    newItem.IsFolder = true;
                    newItem.Size = 0;
                    itemList.Add(newItem);

                    // The folder and file listings are separate try blocks, so a failure in one
                    // still shows whatever the other returned.
                    try
                    {
                        foreach (DirectoryInfo dirInfo in di.GetDirectories())
                        {
                            if ((dirInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden || (dirInfo.Attributes & FileAttributes.System) != FileAttributes.System)
                            {
                                FileItem newDir = new FileItem
                                {
                                    Name = dirInfo.Name,
                                    DisplayName = dirInfo.Name,
                                    IsFolder = true,
                                    Size = 0,
                                    DateModified = dirInfo.LastWriteTime
                                };
                                itemList.Add(newDir);
                            }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        foreach (FileInfo fi in di.GetFiles())
                        {
                            if ((fi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden || (fi.Attributes & FileAttributes.System) != FileAttributes.System)
                            {
                                FileItem newFile = new FileItem
                                {
                                    Name = fi.Name,
                                    DisplayName = fi.Name,
                                    IsFolder = false,
                                    Size = fi.Length,
                                    DateModified = fi.LastWriteTime
                                };

                                itemList.Add(newFile);
                            }
                        }
                    }
                    catch
                    {
                    }

                    // The collection is replaced in one pass after the disk reads, so the bound
                    // view does not show a half-built listing.
                    FolderItems.Clear();
                    itemList.ForEach(FolderItems.Add);
                }
            }
            catch
            {
            }
            // The guard is cleared after the outer catch, so a failed navigation does not block
            // later ones.
            changePathCanceled = false;
        }

        private static string ConvertFullPathToLogical(string fullNextPath, string fullPath, string logicalPath)
        {
            // if full path exists, create logical path
            if (!String.IsNullOrEmpty(fullPath) && fullNextPath.StartsWith(fullPath, StringComparison.Ordinal))
            {
                string retVal = logicalPath + fullNextPath.Substring(fullPath.Length);
                return retVal;
            }
            else
            {
                return fullNextPath;
            }
        }

        private FileItem selectedFile;
        public FileItem SelectedFile
        {
            get { return selectedFile; }
            set
            {
                if (selectedFile != value)
                {
                    selectedFile = value;
                    RaisePropertyChanged("SelectedFile");
                }
            }
        }

        private ObservableCollection<FileItem> folderItems;
        public ObservableCollection<FileItem> FolderItems
        {
            get { return folderItems; }
            set
            {
                folderItems = value;
                RaisePropertyChanged("FolderItems");
            }
        }

        private List<FileItem> selectedFiles;
        public List<FileItem> SelectedFiles
        {
            get { return selectedFiles; }
            set
            {
                selectedFiles = value;
                RaisePropertyChanged("SelectedFiles");
            }
        }

        /// <summary>
        /// Rename is offered only for a single selection, or when no selection list has been set
        /// yet.
        /// </summary>
        public bool IsRenameEnabled
        {
            get
            {
                if (SelectedFiles == null)
                    return true;
                else
                    return SelectedFiles.Count <= 1;
            }
        }

        #region response events
        // menu actions
        internal void RenameSelectedFile(string fileName)
        {
            try
            {
                if (!String.IsNullOrEmpty(FullPath))
                {
                    if (SelectedFile != null)
                    {
                        if (SelectedFile.IsFolder)
                        {
                            string sourcePath = FullPath + "\\" + SelectedFile.Name;
                            string targetPath = FullPath + "\\" + fileName;

                            Directory.Move(sourcePath, targetPath);
                        }
                        else
                        {
                            string sourcePath = FullPath + "\\" + SelectedFile.Name;
                            string targetPath = FullPath + "\\" + fileName;

                            File.Move(sourcePath, targetPath);
                        }
                        NavigateUp();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each item reports its own success or failure to the device, so one failed delete does
        /// not stop the rest. Folders are deleted recursively.
        /// </summary>
        internal void DeleteSelectedFiles()
        {
            try
            {
                if (!String.IsNullOrEmpty(FullPath) && SelectedFiles != null && SelectedFiles.Count > 0)
                {
                    foreach (FileItem item in SelectedFiles)
                    {
                        string targetPath = FullPath + "\\" + item.Name;
                        if (item.IsFolder)
                        {
                            try
                            {
                                Directory.Delete(targetPath, true);
                                Device.NotifyTransferState(RemoteDeviceSession.DocumentRefVariant.FolderDeleted, InsertPosition.Success, item.Name, FullPath);
                            }
                            catch
                            {
                                Device.NotifyTransferState(RemoteDeviceSession.DocumentRefVariant.Error, InsertPosition.DeleteFolderFailed, item.Name, FullPath);
                            }
                        }
                        else
                        {
                            try
                            {
                                File.Delete(targetPath);
                                Device.NotifyTransferState(RemoteDeviceSession.DocumentRefVariant.FileDeleted, InsertPosition.Success, item.Name, FullPath);
                            }
                            catch
                            {
                                Device.NotifyTransferState(RemoteDeviceSession.DocumentRefVariant.Error, InsertPosition.DeleteFileFailed, item.Name, FullPath);
                            }
                        }
                    }
                    // Refreshes once, after all the deletes.
                    NavigateUp();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// An existing folder is reported and returns early without a refresh. A failed create is
        /// reported and the listing is still refreshed.
        /// </summary>
        internal void CreateFolder(string fileName)
        {
            try
            {
                if (!String.IsNullOrEmpty(FullPath))
                {
                    try
                    {
                        if (Directory.Exists(FullPath + "\\" + fileName))
                        {
                            Device.NotifyTransferState(RemoteDeviceSession.DocumentRefVariant.Error, InsertPosition.FolderAlreadyExists, fileName, FullPath);
                            return;
                        }

                        Directory.CreateDirectory(FullPath + "\\" + fileName);
                    }
                    catch (Exception)
                    {
                        Device.NotifyTransferState(RemoteDeviceSession.DocumentRefVariant.Error, InsertPosition.CreateFolderFailed, fileName, FullPath);
                    }

                    NavigateUp();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the transfer target to the current folder, or to a subfolder when a name is given,
        /// and then starts the upload. Nothing happens while a transfer is already in progress or
        /// when the clipboard has no files.
        /// </summary>
        internal void PasteFiles(string selectedFileName)
        {
            if (Device.ClipboardProvider.ThisClipboard() != null && !Device.ClipboardProvider.ThisClipboard().IsTransferingFiles && Device.ClipboardProvider.TransferFiles() != null)
            {
                if (Device.ClipboardProvider.TransferFiles().Count > 0 && !String.IsNullOrEmpty(FullPath))
                {
                    Device.ClipboardProvider.SetFullPathForTransfer(this.FullPath);
                    if(!String.IsNullOrEmpty(selectedFileName))
                    {
                        // Appended to the path that was just set, so the order of these two calls
                        // matters.
                        Device.ClipboardProvider.SetFullPathForTransfer(Device.ClipboardProvider.GetFullPathForTransfer() + "\\" + selectedFileName);
                    }
                    Device.ClipboardProvider.ThisClipboard().UploadClipboardFiles();
                }

            }
        }
        #endregion

        #region asynchronous population
        /// <summary>
        /// Runs on a thread-pool thread. Every FolderItems change goes through the main window's
        /// dispatcher, because the collection is bound to the UI.
        /// </summary>
        private void PopulateDrivesAsync(object state)
        {
            DriveInfo[] drives = DriveInfo.GetDrives();

            for (int i = 0; i < drives.Length; i++)
            {
                DriveInfo driveInfo = drives[i];
                // Drives that are not ready, such as empty removable media, are left out.
                if (driveInfo.IsReady)
                {
                    // Invoke is synchronous, so the captured driveInfo is still current when the
                    // delegate runs.
                    AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
                    {
                        FileItem newDrive = new FileItem();
                        newDrive.Name = newDrive.DisplayName = driveInfo.Name;
                        newDrive.IsFolder = true;
                        newDrive.Size = 0;
                        try
                        {
                            DirectoryInfo di = new DirectoryInfo(driveInfo.Name);
                            newDrive.DateModified = di.LastWriteTime;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Failed to retrieve last write time for drive {DriveName}", driveInfo.Name);
                        }
                        FolderItems.Add(newDrive);
                    });
                }
            }

            //user profile
            string thisUser = Environment.UserName;
            // ApplicationData is normally "...\AppData\Roaming". Its parent is AppData, and on
            // version 6 and later one more level up reaches the profile folder.
            string parentDirectory = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).FullName;
            if (Environment.OSVersion.Version.Major >= 6)
            {
                DirectoryInfo parent = Directory.GetParent(parentDirectory);
                parentDirectory = parent.FullName;
            }
            DirectoryInfo di1 = new DirectoryInfo(parentDirectory);
            AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
            {
                FileItem newItem = new FileItem();
                newItem.DisplayName = thisUser;
                newItem.Name = parentDirectory;
                newItem.IsFolder = true;
                newItem.DateModified = di1.LastWriteTime;
                FolderItems.Add(newItem);
                // Registered so the display name resolves back to the real directory when the user
                // navigates to it.
                aliasMap.AddAlias(thisUser, parentDirectory);
            });

            //desktop
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // GetFolderPath returns an empty string when the folder is not available, and that
            // entry is then skipped.
            if (desktopPath != String.Empty)
            {
                DirectoryInfo di = new DirectoryInfo(desktopPath);
                AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
                {
                    FileItem newItem = new FileItem();
                    newItem.DisplayName = "Desktop";
                    newItem.Name = desktopPath;
                    newItem.IsFolder = true;
                    newItem.DateModified = di.LastWriteTime;
                    FolderItems.Add(newItem);
                    aliasMap.AddAlias("Desktop", desktopPath);
                });
            }

            // my document
            string myDocumentPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (myDocumentPath != String.Empty)
            {
                DirectoryInfo di = new DirectoryInfo(myDocumentPath);
                AppBootstrapper.MainWindow.Dispatcher.Invoke(() =>
                {
                    FileItem newItem = new FileItem();
                    newItem.DisplayName = "My Documents";
                    newItem.Name = myDocumentPath;
                    newItem.IsFolder = true;
                    newItem.DateModified = di.LastWriteTime;
                    FolderItems.Add(newItem);
                    aliasMap.AddAlias("My Documents", myDocumentPath);
                });
            }
        }
        #endregion
    }
