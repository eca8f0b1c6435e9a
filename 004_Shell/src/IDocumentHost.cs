/*
 * Contract for a document host: it opens a RemoteDeviceSession, reports unsaved changes through
 * IsDirty, attaches to a target, and inserts, selects, adds and removes named items, with Flush
 * and Reload alongside.
 */
using System.Collections.Generic;

internal interface IDocumentHost
{
    void Open(RemoteDeviceSession session);
    bool IsDirty();
    void Navigate(string path, bool value);
    void Attach(AttachTarget target);
    void Detach();
    void Insert(RemoteDeviceSession.DocumentRefVariant document, InsertPosition position, string name, string value);
    void Bind(SessionHandle session);
    void Track(Pairing pairing);
    void Register(StringRecord record);
    void Dispatch(TextValue2 value);
    void Flush();
    void Reload();
    void Select(string name);
    void AddFiles(IReadOnlyCollection<FileItem> files);
    void Remove(string name);
}
