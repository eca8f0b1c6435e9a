/// <summary>
/// The two-pane transfer view's model (Shell.DeviceListView): the local disk (FileExplorerViewModel)
/// in the first pane, the device's folders (the session) in the second, both joined to one
/// FileTransferViewModel that copies the selection from one pane to the other.
/// </summary>
internal sealed class FileTransferViewModel2
{
    public FileTransferViewModel2(RemoteDeviceSession session, Shell.DeviceListView view)
    {
        var local = new Shell.FileExplorerViewModel { Device = session, PartnerControl = session };
        session.PartnerControl = local;
        Transfers = new FileTransferViewModel(session);
        Transfers.SetLeftPane(local);
        Transfers.SetRightPane(session);

        view.PrimaryDetailView.DataContext = local;
        view.PrimaryDetailView.SetTransferService(Transfers);
        view.SecondaryDetailView.DataContext = session;
        view.SecondaryDetailView.Device = session;
        view.SecondaryDetailView.SetTransferService(Transfers);
    }

    public FileTransferViewModel Transfers { get; }
}
