using System;
using System.Threading.Tasks;
using Shell;

/// <summary>
/// The audio call's signalling with the remote device: the local offer and ICE candidates go out;
/// the device's answer (Notified), its candidates (Responded) and its request to start or stop the
/// call (Refreshed) come in; Ping tells the device the call ended.
/// </summary>
public abstract class ClientBase2
{
    private Action<TextToken>? responded;
    private Action<TextValue>? notified;
    private Action? refreshed;

    public void AddResponded(Action<TextToken> handler) => responded += handler;

    public void AddNotified(Action<TextValue> handler) => notified += handler;

    public void AddRefreshed(Action handler) => refreshed += handler;

    public abstract Task SendOfferAsync(TextValue offer, FileSelection configuration);

    public abstract Task SendIceCandidateAsync(TextToken candidate);

    public abstract void Ping();

    protected void RaiseResponded(TextToken candidate) => responded?.Invoke(candidate);

    protected void RaiseNotified(TextValue answer) => notified?.Invoke(answer);

    protected void RaiseRefreshed() => refreshed?.Invoke();
}
