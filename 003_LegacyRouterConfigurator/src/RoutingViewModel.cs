/*
 * Backs the Internet Routing tab: it holds the static routing table as an observable list plus one
 * entry being edited, validates and appends or removes entries through lazily built commands, and
 * sets ApplyRoutingMode on the shared configuration view model whenever routing changes. It
 * re-raises the configuration's IsExpanded and IsSupported changes as a Visibility notification.
 * IsSupported depends on the connection type and the selected router's application version.
 * ResetRouting restores defaults and clears the apply flag last.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Configurator;

/// <summary>With a view Class to control the tab "Internet Routing"</summary>
internal sealed class RoutingViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Shared configuration view model; its ApplyRoutingMode flag is set true by enabling, adding
    /// or removing routes.
    /// </summary>
    private RouterConfigurationViewModel configuration;

    private bool isEnabled;
    private bool isExpanded = false;
    private ObservableCollection<RoutingTableEntry> routingTableEntries;
    private RoutingTableEntry selectedRoutingTableEntry;
    private RoutingTableEntry currentRoutingTableEntry;
    private RelayCommand removeRoutingTableEntryCommand;
    private RelayCommand addRoutingTableEntryCommand;

    #region EVENT
    public RoutingViewModel(RouterConfigurationViewModel _configuration)
    {
        configuration = _configuration;
        routingTableEntries = new ObservableCollection<RoutingTableEntry>();
        selectedRoutingTableEntry = null;
        // The editing entry is never null; afterwards it is only ever replaced by new instances.
        currentRoutingTableEntry = new RoutingTableEntry();
        removeRoutingTableEntryCommand = null;
        configuration.PropertyChanged += OnConfigurationPropertyChanged;
    }

    /// <summary>
    /// Reacts to the configuration's own property names, not this class's, and forwards both as one
    /// Visibility change.
    /// </summary>
    private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "IsExpanded" || e.PropertyName == "IsSupported")
        {
            OnPropertyChanged("Visibility");
        }
    }
    #endregion EVENT

    public bool IsExpanded
    {
        get { return isExpanded; }
        set
        {
            if (value != isExpanded)
            {
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }
    }

    public bool IsSupported
    {
        get
        {
            // A USB connection counts as supported regardless of any selected router.
            if (configuration.IsUSB) return true;

            bool isSupported = false;
            var selectedRouter = configuration.SelectedRouter;
            if (selectedRouter != null)
            {
                // Without a selected router the section stays unsupported.
                isSupported = selectedRouter.GetApplicationVersion() >= FirmwareLimits.RoutingMinVersion;
            }

            if (!isSupported)
            {
                // Reading the getter has a side effect: it collapses the section through the
                // IsExpanded setter, which raises its notification.
                IsExpanded = false;
            }

            return isSupported;
        }
    }

    public bool IsEnabled
    {
        get { return isEnabled; }
        set
        {
            if (value != isEnabled)
            {
                isEnabled = value;
                // Any real toggle, on or off, marks routing for applying; writing the same value
                // does nothing.
                configuration.ApplyRoutingMode = true;
                OnPropertyChanged("IsEnabled");
            }
        }
    }


    public ObservableCollection<RoutingTableEntry> RoutingTableEntries
    {
        get { return routingTableEntries; }
    }


    public RoutingTableEntry SelectedRoutingTableEntry
    {
        get { return selectedRoutingTableEntry; }
        set
        {
            if (value != selectedRoutingTableEntry)
            {
                selectedRoutingTableEntry = value;
                OnPropertyChanged("SelectedRoutingTableEntry");
            }
        }
    }

    public ICommand RemoveRoutingTableEntryCommand
    {
        get
        {
            if (removeRoutingTableEntryCommand == null)
            {
                // Created once on first access and cached; the can-execute predicate always allows
                // it.
                removeRoutingTableEntryCommand = new RelayCommand(RemoveRoutingTableEntry, x => true);
            }
            return removeRoutingTableEntryCommand;
        }
    }

    public RoutingTableEntry CurrentRoutingTableEntry
    {
        get { return currentRoutingTableEntry; }
        private set
        {
            if (value != currentRoutingTableEntry)
            {
                currentRoutingTableEntry = value;
                OnPropertyChanged("CurrentRoutingTableEntry");
            }
        }
    }

    public ICommand AddRoutingTableEntryCommand
    {
        get
        {
            if (addRoutingTableEntryCommand == null)
            {
                addRoutingTableEntryCommand = new RelayCommand(AddRoutingTableEntry, x => true);
            }
            return addRoutingTableEntryCommand;
        }
    }

    public Dictionary<RoutingTableEntry.RoutingInterface, string> NetworkInterfaceOptions
    {
        // Exposes the static option table of RoutingTableEntry, mapping each interface value to
        // its text.
        get { return RoutingTableEntry.InterfaceOptions; }
    }


    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
        // Copying the delegate first keeps the null check and the call on the same handler list.
        PropertyChangedEventHandler llEvent = PropertyChanged;
        if (llEvent != null)
        {
            llEvent(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    public void ResetRouting()
    {
        // The IsEnabled setter may set ApplyRoutingMode true, so the flag is cleared at the very
        // end of this method.
        IsEnabled = false;
        IsExpanded = false;
        RoutingTableEntries.Clear();
        CurrentRoutingTableEntry = new RoutingTableEntry();
        configuration.ApplyRoutingMode = false;
    }

    private void AddRoutingTableEntry(object x)
    {
        // Checks run in the order IP, netmask, count; the first failure shows its message key and
        // adds nothing.
        if (!currentRoutingTableEntry.IpIsValid())
        {
            Configurator.AppContext.Instance.ShowMessage("IP_ADDRESS_INVALID");
            return;
        }

        if (!currentRoutingTableEntry.IsNetmaskValid())
        {
            Configurator.AppContext.Instance.ShowMessage("NETMASK_INVALID");
            return;
        }

        // Max 50 entries per page
        if (RoutingTableEntries.Count >= 50)
        {
            Configurator.AppContext.Instance.ShowMessage("TOO_MANY_STATIC_ROUTING_TABLE_ENTRIES");
            return;
        }

        configuration.ApplyRoutingMode = true;

        // The edited instance itself goes into the list, then a new entry built from it becomes
        // the editing one, so the listed object is no longer the one bound for editing.
        RoutingTableEntries.Add(currentRoutingTableEntry);
        CurrentRoutingTableEntry = new RoutingTableEntry(currentRoutingTableEntry);
    }

    private void RemoveRoutingTableEntry(object x)
    {
        // Without a selection nothing happens and the apply flag is left unchanged.
        if (SelectedRoutingTableEntry == null)
            return;

        configuration.ApplyRoutingMode = true;
        RoutingTableEntries.Remove(SelectedRoutingTableEntry);
    }
}
