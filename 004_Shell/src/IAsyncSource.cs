/*
 * Contract for something loaded asynchronously that raises ready and closed notifications through
 * paired add and remove methods.
 */
using System;
using System.Threading.Tasks;

public interface IAsyncSource
{
    Task LoadAsync();
    void AddReadyHandler(EventHandler handler);
    void RemoveReadyHandler(EventHandler handler);
    void AddClosedHandler(EventHandler handler);
    void RemoveClosedHandler(EventHandler handler);
}
