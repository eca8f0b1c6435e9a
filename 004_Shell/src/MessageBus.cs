internal sealed class MessageBus : EventHubBase {
	private readonly System.Collections.Generic.Dictionary<ChannelEvent, System.Collections.Generic.List<System.Action<byte[]>>> subscriptions = new System.Collections.Generic.Dictionary<ChannelEvent, System.Collections.Generic.List<System.Action<byte[]>>>();
	private readonly object subscriptionsLock = new object();
	/// <summary>
	/// Subscribe to responses for an operation
	/// </summary>
	public void Subscribe(ChannelEvent operationType, System.Action<byte[]> callback) {
		System.ArgumentNullException.ThrowIfNull(callback, StringDecoder.GetString(1375961546));
		lock (subscriptionsLock) {
			if (!subscriptions.TryGetValue(operationType, out System.Collections.Generic.List<System.Action<byte[]>> callbacks)) {
				callbacks = new System.Collections.Generic.List<System.Action<byte[]>>();
				subscriptions[operationType] = callbacks;
			}
			callbacks.Add(callback);
		}
	}
	/// <summary>
	/// Unsubscribe from responses for an operation
	/// </summary>
	public void Unsubscribe(ChannelEvent operationType, System.Action<byte[]> callback) {
		System.ArgumentNullException.ThrowIfNull(callback, StringDecoder.GetString(1375961546));
		lock (subscriptionsLock) {
			if (subscriptions.TryGetValue(operationType, out System.Collections.Generic.List<System.Action<byte[]>> callbacks)) {
				_ = callbacks.Remove(callback);
				if (callbacks.Count == 0) {
					_ = subscriptions.Remove(operationType);
				}
			}
		}
	}
	/// <summary>
	/// Dispatch a response to subscribed callbacks
	/// </summary>
	public bool Publish(ChannelEvent operationType, byte[] data) {
		System.Action<byte[]>[] callbacksCopy;
		lock (subscriptionsLock) {
			if (!subscriptions.TryGetValue(operationType, out System.Collections.Generic.List<System.Action<byte[]>> callbacks) || callbacks.Count == 0) {
				return false;
			}
			callbacksCopy = callbacks.ToArray();
		}
		// Invoke callbacks outside the lock to prevent deadlocks
		foreach (System.Action<byte[]> callback in callbacksCopy) {
			try {
				callback(data);
			} catch (System.Exception ex) {
				Serilog.Log.Logger.Error(ex, StringDecoder.GetString(1375961564), operationType);
			}
		}
		return true;
	}
}
