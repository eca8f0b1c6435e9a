/// <summary>The remote USB view (RemoteUsbViewModel); no caller reads anything through it.</summary>
internal interface IUsbHost
{
}
