/*
 * Wraps a DirectoryFolder as a tree item that a view can bind to. The constructor copies the
 * folder's id, name and writable flag. The writable flag then decides both the icon path and
 * whether the node can be selected. Only IsSelected and IsExpanded raise PropertyChanged, so
 * changes to the other properties do not reach bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Configurator
{
    internal sealed class DirectoryNode : INotifyPropertyChanged
    {
        private Guid _entryId;
        private string _entryName;
        private readonly List<DirectoryNode> _childEntries = new List<DirectoryNode>();

        private bool _isInstaller;
        private bool _isExpanded;
        private bool _isSelected;

        public DirectoryNode(DirectoryFolder entry)
        {
            ID = entry.Id;
            Name = entry.Name;
            IsInstaller = entry.IsWritable;
        }

        public Guid ID
        {
            get => _entryId;
            set => _entryId = value;
        }

        public string Name
        {
            get => _entryName;
            set => _entryName = value;
        }

        public string ImagePath => IsInstaller ? "Resources/install.png" : "Resources/cd-dvd.png";

        /// <summary>
        /// Exposed directly and never filled here, so callers build the tree by adding to this
        /// list. It is a plain List, so adding items does not notify bindings.
        /// </summary>
        public List<DirectoryNode> Children => _childEntries;

        public bool IsInstaller
        {
            get => _isInstaller;
            set => _isInstaller = value;
        }

        /// <summary>
        /// Non-installer nodes always read as unselected and ignore writes. A value stored while
        /// IsInstaller was true stays hidden if the flag is later cleared, and shows again if it is
        /// set back.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if (IsInstaller)
                {
                    return _isSelected;
                }
                return false;
            }
            set
            {
                if (IsInstaller && value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion
    }
}
