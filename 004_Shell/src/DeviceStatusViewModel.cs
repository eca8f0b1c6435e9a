using LocalizationResources;
using System;
using System.ComponentModel;
using System.Threading;

/// <summary>
/// Defines a <see cref="DeviceStatusViewModel"/> visualization.
/// </summary>
internal sealed class DeviceStatusViewModel : IDisposable, INotifyPropertyChanged
{
    /// <summary>
    /// Defines whether this <see cref="DeviceStatusViewModel"/> is disposed.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// The raised event.
    /// </summary>
    private EventHandler<ConnectionFailedEventArgs>? connectionFailed;

    /// <summary>
    /// Backing field for the <see cref="Title"/> property.
    /// </summary>
    private string title;

    /// <summary>
    /// Backing field for the <see cref="InformationMessage"/> property.
    /// </summary>
    private string informationMessage;

    /// <summary>
    /// Backing field for the <see cref="ErrorMessage"/> property.
    /// </summary>
    private string errorMessage;

    /// <summary>
    /// Starts true in the constructor and is cleared only when a failure message is found.
    /// </summary>
    private bool isLoadingStatus;


    /// <summary>
    /// Device communication driver.
    /// </summary>
    private readonly RemoteDeviceSession device;

    /// <summary>
    /// Raised when property value changes.
    /// </summary>
    private PropertyChangedEventHandler? propertyChanged;



    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceStatusViewModel"/> class.
    /// </summary>
    /// <param name="titleText">The content dialog title.</param>
    /// <param name="message">The content dialog information message.</param>
    /// <param name="session">Device driver backend.</param>
    public DeviceStatusViewModel(string titleText, string message, RemoteDeviceSession session)
    {
        // Fields are set to empty first so the property setters compare against a non-null value
        // before raising change notifications.
        title = string.Empty;
        informationMessage = string.Empty;
        errorMessage = string.Empty;

        device = session;
        Title = titleText;
        InformationMessage = message;
        IsLoadingStatus = true;
        // Runs before the device subscription, so a failure already present at construction is
        // reported here; no handler is attached yet, so only ErrorMessage is set.
        UpdateConnectionStatus();

        var current = device;
        if (current == null)
            return;
        current.PropertyChanged += new PropertyChangedEventHandler(OnDevicePropertyChanged);
    }

    /// <summary>
    /// Subscribes to the connection failure event.
    /// </summary>
    public void AddConnectionFailedHandler(EventHandler<ConnectionFailedEventArgs> handler) {
		
        // Lock-free add: retries the combine until no other thread has swapped the delegate in
        // between.
        EventHandler<ConnectionFailedEventArgs>? current = connectionFailed;
        EventHandler<ConnectionFailedEventArgs> original;
        do {
            original = current;
			EventHandler<ConnectionFailedEventArgs> combined = (EventHandler<ConnectionFailedEventArgs>)Delegate.Combine(original, handler);
            current = Interlocked.CompareExchange(ref connectionFailed, combined, original);
        }
        while (current != original);
    }

    /// <summary>
    /// Unsubscribes from the connection failure event.
    /// </summary>
    public void RemoveConnectionFailedHandler(EventHandler<ConnectionFailedEventArgs> handler) {
        // Same compare-and-swap loop as the add, using Delegate.Remove.
        EventHandler<ConnectionFailedEventArgs>? current = connectionFailed;
        EventHandler<ConnectionFailedEventArgs> original;
        do {
            original = current;
            EventHandler<ConnectionFailedEventArgs> remaining = (EventHandler<ConnectionFailedEventArgs>)Delegate.Remove(original, handler);
            current = Interlocked.CompareExchange(ref connectionFailed, remaining, original);
        }
        while (current != original);
    }

	
    /// <summary>
    /// Gets the device driver backend.
    /// </summary>
    public RemoteDeviceSession Device {
        get {
            return device;
        }
    }

    /// <summary>
    /// Gets or sets the title of the content dialog.
    /// </summary>
    public string Title {
        get {
            return title;
        }
		
        set {
            // Notifies only on a real change, so assigning the same text raises no event.
            if (title != value) {
                title = value;
                RaisePropertyChanged(StringDecoder.GetString(1375937594));
            }
        }
    }

    /// <summary>
    /// Gets or sets the message visible on the content dialog.
    /// </summary>
    public string InformationMessage {
        get {
            return informationMessage;
        }
		
        set {
            if (informationMessage != value) {
                informationMessage = value;
                RaisePropertyChanged(StringDecoder.GetString(1375961498));
            }
        }
    }

    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    public string ErrorMessage {
        get {
            return errorMessage;
        }
		
        set {
            if (errorMessage != value) {
                errorMessage = value;
                RaisePropertyChanged(StringDecoder.GetString(1375961523));
            }
        }
    }

    /// <summary>
    /// Gets or sets value whether device connection is pending.
    /// </summary>
    public bool IsLoadingStatus {
        get {
            return isLoadingStatus;
        }
		
        set {
            if (isLoadingStatus != value) {
                isLoadingStatus = value;
                RaisePropertyChanged(StringDecoder.GetString(1375961166));
            }
        }
    }

    /// <summary>
    /// Updates the <see cref="DeviceStatusViewModel"/> context.
    /// </summary>
    public void Refresh() {
        UpdateConnectionStatus();
    }
	
    /// <summary>
    /// Updates the connection lookup information.
    /// </summary>
    private void UpdateConnectionStatus() {
        // Does nothing without a session.
        if (device == null)
            return;
		
        var message = ConnectionStatusMessages.GetConnectionStatusMessage(device);
        // A non-empty status message means the connection failed; it stops the loading state and
        // raises the failure event with that message as details.
        if (!string.IsNullOrEmpty(message)) {
            ErrorMessage = message;
            IsLoadingStatus = false;
			
            // The handler is copied to a local so a concurrent unsubscribe cannot null it between
            // the check and the call.
            EventHandler<ConnectionFailedEventArgs>? handler = connectionFailed;
            if (handler == null)
                return;
			
            ConnectionFailedEventArgs args = new ConnectionFailedEventArgs {
                Title = LocalizationResources_DeviceConnection.ConnectionToDeviceFailed
            };
            args.SetDetails(message);

            handler(this, args);
        } else {
            // A null or empty message clears any earlier error but leaves IsLoadingStatus
            // unchanged.
            ErrorMessage = string.Empty;
        }
    }

    private void OnDevicePropertyChanged(object? sender, PropertyChangedEventArgs args) {
        string propertyName = args.PropertyName;
        // Re-evaluates the status only for the two watched device properties; other property
        // changes are ignored.
        if (propertyName == StringDecoder.GetString(1375940454) || propertyName == StringDecoder.GetString(1375936662)) {
            UpdateConnectionStatus();
        }
    }
	
    /// <summary>
    /// Called when this <see cref="DeviceStatusViewModel"/> is being disposed.
    /// </summary>
    public void Dispose() {
        // Repeated calls do nothing after the first.
        if (disposed)
            return;
        RemoteDeviceSession? session = device;
        if (session == null) {
        } else {
			// A new delegate over the same instance method compares equal, so it removes the
			// handler added in the constructor.
			PropertyChangedEventHandler handler = new PropertyChangedEventHandler(OnDevicePropertyChanged);
            session.PropertyChanged -= handler;
        }
        disposed = true;
    }
	
    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged {
    			
        // Lock-free add and remove, using the same compare-and-swap pattern as the failure event.
        add {
			
            PropertyChangedEventHandler? current = propertyChanged;
            PropertyChangedEventHandler original;
            do {
                original = current;
				PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref propertyChanged, combined, original);
            }
            while (current != original);
        }
        remove {
			
            PropertyChangedEventHandler? current = propertyChanged;
            PropertyChangedEventHandler original;
            do {
                original = current;
				PropertyChangedEventHandler remaining = (PropertyChangedEventHandler)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref propertyChanged, remaining, original);
            }
            while (current != original);
        }
    }
	
    /// <summary>
    /// Called when a property value has changed.
    /// </summary>
    /// <param name="propertyName">The name of the changed property.</param>
    protected void RaisePropertyChanged(string propertyName) {
        // Reads the delegate once so the null check and the call act on the same instance.
        PropertyChangedEventHandler? handler = propertyChanged;
        if (handler == null)
            return;
        handler(this, new PropertyChangedEventArgs(propertyName));
    }


    #region inner classes

    /// <summary>
    /// Specifies the connection failure details.
    /// </summary>
    /// <seealso cref="EventArgs" />
    public sealed class ConnectionFailedEventArgs : EventArgs
    {
        /// <summary>
        /// Message caption.
        /// </summary>
        private string title;

        /// <summary>
        /// Error message.
        /// </summary>
        private string details;



        /// <summary>
        /// Gets or sets the title of the content dialog.
        /// </summary>
        public string Title {
            get {
                return title;
            }
			
            set {
                title = value;
            }
        }

        /// <summary>
        /// Gets the content of the message.
        /// </summary>
        public string GetDetails() {
            // Null until SetDetails is called.
            return details;
        }

        /// <summary>
        /// Sets the content of the message.
        /// </summary>
        /// <param name="text">The message content.</param>
        public void SetDetails(string text) {
            details = text;
        }
    }
    #endregion

}
