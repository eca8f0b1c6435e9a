/*
 * Backs the Internet Sharing tab: LAN and Wi-Fi switches, a sharing mode held as two opposite
 * flags, SharingModeAny and SharingModeWhiteList, a MAC white list, and six hex octet fields used
 * to build new list entries. Commands are created lazily on first access and change the list or
 * the mode, and user changes set ApplyInternetSharing on the shared configuration view model. Like
 * the routing tab it re-raises the configuration's IsExpanded and IsSupported changes as
 * Visibility. ResetSharing restores defaults and also runs from the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

/// <summary>With a view Class to control the tab "Internet Sharing"</summary>
internal sealed class SharingViewModel : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Shared configuration view model; in this class its ApplyInternetSharing flag is cleared only
    /// by ResetSharing and set by the other changes.
    /// </summary>
    private RouterConfigurationViewModel configuration;

    private bool isExpanded = false;
    /// <summary>
    /// Created with the object and never replaced, so bindings to WhiteList keep the same
    /// collection while only its contents change.
    /// </summary>
    private ObservableCollection<string> whiteList = new ObservableCollection<string>();

    private RelayCommand sharingModeCommand;
    private RelayCommand addMacAddressCommand;
    private RelayCommand removeSelectedMacAddressCommand;
    private RelayCommand removeAllMacAddressesCommand;

    /// <summary>
    /// Raw text of the six octet inputs, each read as hex; they are reset to "00" after every
    /// successful add.
    /// </summary>
    private string macOctet1;
    private string macOctet2;
    private string macOctet3;
    private string macOctet4;
    private string macOctet5;
    private string macOctet6;
    private string selectedWhiteListItem;
    private bool sharingModeAny;
    private bool sharingModeWhiteList;
    private bool lanEnabled;
    private bool wiFiEnabled;

    #region EVENT
    public SharingViewModel(RouterConfigurationViewModel _configuration)
    {
        configuration = _configuration;
        configuration.PropertyChanged += OnConfigurationPropertyChanged;
        // Sets defaults through the property setters; on a new object LanEnabled and WiFiEnabled
        // are already false, so only SharingModeAny, the octets and the final ApplyInternetSharing
        // = false take effect.
        ResetSharing();
    }

    private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // These names come from the configuration, not from this class; both turn into one
        // Visibility notification.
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
            // A USB connection is always treated as supported.
            if (configuration.IsUSB) return true;

            bool isSupported = false;
            var selectedRouter = configuration.SelectedRouter;
            if (selectedRouter != null)
            {
                // Either test is enough: a firmware build of at least 1009, or a firmware version
                // not below FirmwareLimits.InternetSharingMinVersion.
                isSupported = selectedRouter.FirmwareBuild >= 1009 || !(selectedRouter.GetFirmwareVersion() < FirmwareLimits.InternetSharingMinVersion);

            }

            if (!isSupported)
            {
                // Reading IsSupported collapses the section as a side effect when support is
                // missing.
                IsExpanded = false;
            }

            return isSupported;
        }
    }

    public void ResetSharing()
    {
        // LanEnabled and WiFiEnabled set ApplyInternetSharing true when they change, so the flag
        // is cleared last; clearing it earlier would leave it set after a reset.
        IsExpanded = false;
        whiteList.Clear();
        LanEnabled = false;
        WiFiEnabled = false;
        SharingModeWhiteList = false;
        SharingModeAny = true;
        Clear();
        configuration.ApplyInternetSharing = false;
    }



    #region COMMAND

    #region 
    /// <summary>Change sharing mode</summary>
    public ICommand SharingModeCommand
    {
        get
        {
            // Built once on first access and cached, as are the other commands below.
            if (sharingModeCommand == null)
            {
                sharingModeCommand = new RelayCommand(ChangeSharingMode);
            }
            return sharingModeCommand;
        }
    }
    #endregion

    #region 
    /// <summary>Add MAC address to list</summary>
    public ICommand AddMacAddressCommand
    {
        get
        {
            if (addMacAddressCommand == null)
            {
                addMacAddressCommand = new RelayCommand(_x =>
                {
                    short octet1, octet2, octet3, octet4;
                    int octet5, octet6;

                    try
                    {
                        // Each octet parses as a 16-bit signed value, so "ff" gives 255 while
                        // "ffff" gives -1 and "100" gives 256; the range checks below reject both
                        // of the latter.
                        octet1 = Convert.ToInt16(MacOctet1, 16);
                        octet2 = Convert.ToInt16(MacOctet2, 16);
                        octet3 = Convert.ToInt16(MacOctet3, 16);
                        octet4 = Convert.ToInt16(MacOctet4, 16);
                        octet5 = Convert.ToInt16(MacOctet5, 16);
                        octet6 = Convert.ToInt16(MacOctet6, 16);

                        // A return here or in the catch leaves the list, the inputs and the apply
                        // flag untouched, with no message to the user.
                        if (octet1 < 0 || octet1 > 255) return;
                        if (octet2 < 0 || octet2 > 255) return;
                        if (octet3 < 0 || octet3 > 255) return;
                        if (octet4 < 0 || octet4 > 255) return;
                        if (octet5 < 0 || octet5 > 255) return;
                        if (octet6 < 0 || octet6 > 255) return;
                    }
                    catch (Exception)
                    {
                        // Text that is not hex, or that has more than four hex digits, throws and
                        // ends up here.
                        return;
                    }

                    // The parsed numbers are formatted as two lowercase hex digits each, so
                    // "a" becomes "0a"; "0a-1b-2c-3d-4e-5f" is 17 characters.
                    var macString = string.Format("{0:x2}-{1:x2}-{2:x2}-{3:x2}-{4:x2}-{5:x2}", octet1, octet2, octet3, octet4, octet5, octet6);
                    // Duplicates are ignored, compared by the normalized text.
                    if (macString.Length == 17 && !whiteList.Contains(macString))
                    {
                        WhiteList.Add(macString);
                        // Only a successful add resets the inputs to "00" and marks sharing for
                        // applying; a duplicate does neither.
                        Clear();
                        configuration.ApplyInternetSharing = true;
                    }
                });
            }
            return addMacAddressCommand;
        }
    }
    #endregion

    #region 
    /// <summary>Remove selected MAC address from WhiteList</summary>
    public ICommand RemoveSelectedMacAddressCommand
    {
        get
        {
            if (removeSelectedMacAddressCommand == null)
            {
                removeSelectedMacAddressCommand = new RelayCommand(RemoveSelectedMacAddress);
            }
            return removeSelectedMacAddressCommand;
        }
    }
    #endregion

    #region
    /// <summary>Remove all MAC address from WhiteList</summary>
    public ICommand RemoveAllMacAddressesCommand
    {
        get
        {
            if (removeAllMacAddressesCommand == null)
            {
                removeAllMacAddressesCommand = new RelayCommand(_x =>
                {
                    // Marks the change even when the list was already empty.
                    whiteList.Clear();
                    configuration.ApplyInternetSharing = true;
                });
            }
            return removeAllMacAddressesCommand;
        }
    }
    #endregion

    private void RemoveSelectedMacAddress(object _x)
    {
        // A null or empty selection does nothing; otherwise the matching string is removed and the
        // change marked.
        if (SelectedWhiteListItem != null && SelectedWhiteListItem != String.Empty)
        {
            whiteList.Remove(SelectedWhiteListItem);
            configuration.ApplyInternetSharing = true;
        }
    }

    /// <summary>
    /// Resets all six octet inputs to "00", raising a notification for each one that actually
    /// changes.
    /// </summary>
    private void Clear()
    {
        MacOctet1 = "00";
        MacOctet2 = "00";
        MacOctet3 = "00";
        MacOctet4 = "00";
        MacOctet5 = "00";
        MacOctet6 = "00";
    }

    private void ChangeSharingMode(object x)
    {
        // The parameter must be a string: "Disable" selects SharingModeAny, and any other text
        // selects the white list mode.
        if ((x as string).Equals("Disable")) // Disable
        {
            sharingModeAny = true;
            sharingModeWhiteList = false;
        }
        else // Enable
        {
            sharingModeAny = false;
            sharingModeWhiteList = true;
        }
        // The apply flag is set even when the mode was already the chosen one.
        configuration.ApplyInternetSharing = true;
    }

    #endregion






    #region MAC_ADDRESS

    /// <summary>
    /// Each octet setter stores the raw text and notifies only when it differs, so equal writes, as
    /// in Clear, stay quiet.
    /// </summary>
    public string MacOctet1
    {
        get { return macOctet1; }
        set
        {
            if (macOctet1 != value)
            {
                macOctet1 = value;
                // The notification uses the property name so bindings to MacOctet1 are
                // refreshed; the same holds for the five setters below.
                OnPropertyChanged("MacOctet1");
            }
        }
    }
    public string MacOctet2
    {
        get { return macOctet2; }
        set
        {
            if (macOctet2 != value)
            {
                macOctet2 = value;
                OnPropertyChanged("MacOctet2");
            }
        }
    }
    public string MacOctet3
    {
        get { return macOctet3; }
        set
        {
            if (macOctet3 != value)
            {
                macOctet3 = value;
                OnPropertyChanged("MacOctet3");
            }
        }
    }
    public string MacOctet4
    {
        get { return macOctet4; }
        set
        {
            if (macOctet4 != value)
            {
                macOctet4 = value;
                OnPropertyChanged("MacOctet4");
            }
        }
    }
    public string MacOctet5
    {
        get { return macOctet5; }
        set
        {
            if (macOctet5 != value)
            {
                macOctet5 = value;
                OnPropertyChanged("MacOctet5");
            }
        }
    }
    public string MacOctet6
    {
        get { return macOctet6; }
        set
        {
            if (macOctet6 != value)
            {
                macOctet6 = value;
                OnPropertyChanged("MacOctet6");
            }
        }
    }
    /// <summary>
    /// Bound to the list's selection; RemoveSelectedMacAddress removes the entry equal to this
    /// text.
    /// </summary>
    public string SelectedWhiteListItem
    {
        get { return selectedWhiteListItem; }
        set
        {
            if (selectedWhiteListItem != value)
            {
                selectedWhiteListItem = value;
                OnPropertyChanged("SelectedWhiteListItem");
            }
        }
    }

    #endregion



    #region REST

    /// <summary>
    /// Unlike LanEnabled and WiFiEnabled, the two mode setters do not touch ApplyInternetSharing.
    /// </summary>
    public bool SharingModeAny
    {
        get { return sharingModeAny; }
        set
        {
            if (sharingModeAny != value)
            {
                sharingModeAny = value;
                OnPropertyChanged("SharingModeAny");
            }
        }
    }

    public bool SharingModeWhiteList
    {
        get { return sharingModeWhiteList; }
        set
        {
            if (sharingModeWhiteList != value)
            {
                sharingModeWhiteList = value;
                OnPropertyChanged("SharingModeWhiteList");
            }
        }
    }

    public bool LanEnabled
    {
        get { return lanEnabled; }
        set
        {
            if (lanEnabled != value)
            {
                lanEnabled = value;
                // Any real change of either switch marks sharing for applying, including the
                // changes made by ResetSharing before it clears the flag.
                configuration.ApplyInternetSharing = true;
                OnPropertyChanged("LanEnabled");
            }
        }
    }

    public bool WiFiEnabled
    {
        get { return wiFiEnabled; }
        set
        {
            if (wiFiEnabled != value)
            {
                wiFiEnabled = value;
                configuration.ApplyInternetSharing = true;
                OnPropertyChanged("WiFiEnabled");
            }
        }
    }

    /// <summary>
    /// Read-only property; callers change the list through its methods, which raise collection
    /// change events.
    /// </summary>
    public ObservableCollection<string> WhiteList
    {
        get { return whiteList; }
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
    #endregion
}
