/// <summary>
/// Host and factory contracts. Window hosts carry a data context and show either modelessly or as a
/// dialog, returning a nullable bool like Window.ShowDialog. The session factory builds a
/// DiscoveryViewModel from the discovery and operation services and looks up per-device results.
/// </summary>
internal interface ICursorSource<T0> : IValueProvider {
    ICursor<T0> GetEnumerator();
}

public interface IDataContextHost {
    object GetDataContext();
    void SetDataContext(object p0);
    void ShowWindow();
}

public interface IDialogHost {
    object GetDataContext();
    void SetDataContext(object p0);
    bool? ShowDialog();
}

public interface ISessionFactory {
    DiscoveryViewModel CreateSession(IDeviceDiscovery p0, IDeviceOperations p1);
    IResultHolder<AddressMaskBase> QueryResults(DeviceInfo p0);
}

internal interface IWindowHost {
    System.Windows.Window GetWindow();
    void Close();
}
