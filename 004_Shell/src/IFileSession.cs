/*
 * Disposable file session exposing a handle, full path, file opening and a transfer-in-progress
 * flag.
 */
using System;

internal interface IFileSession : IDisposable
{
    object GetHandle();
    bool IsTransferingFiles { get; set; }
    string FullPath { get; }
    void OpenFile(string path);
}
