/*
 * Implements ISessionFactory by building view models: discovery sessions get the shared messenger
 * and a typed logger, and device results are wrapped in a NetworkConfigViewModel.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;

internal sealed class ViewModelFactory : ISessionFactory
{
	private readonly IMessenger messenger;

	private readonly ILoggerFactory loggerFactory;

	public ViewModelFactory(IMessenger messenger, ILoggerFactory logging)
	{
		this.messenger = messenger;
		loggerFactory = logging;
	}

	public DiscoveryViewModel CreateSession(IDeviceDiscovery discovery, IDeviceOperations operations)
	{
		// Each call builds a new view model and logger; nothing is cached or reused.
		return new DeviceListViewModel(discovery, operations, messenger, LoggerFactoryExtensions.CreateLogger<DeviceListViewModel>(loggerFactory));
	}

	public IResultHolder<AddressMaskBase> QueryResults(DeviceInfo device)
	{
		return new NetworkConfigViewModel(device);
	}
}
