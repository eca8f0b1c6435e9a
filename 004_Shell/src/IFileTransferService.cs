/// <summary>
/// What ConnectionManager asks of the window that opened a cloud connection: the certificate
/// prompt, the login request, the login codes, the device accepted (its session) or refused.
/// </summary>
internal interface IFileTransferService
{
    /// <summary>The relay's certificate did not verify (or None): accept, reject or ignore.</summary>
    HandlerResult CreateTransfer(ConnectionError error);

    void StartTransfer(string value);

    void CancelTransfer();

    /// <summary>The relay link is up: the window sends its login request.</summary>
    void PauseTransfer();

    /// <summary>The login code the relay answered, and the attempt it answers.</summary>
    void RetryTransfer(LoginResponseCode code, int attempts);

    void EnqueueTransfer(FrameData frame);

    /// <summary>The device took the session: the window creates it.</summary>
    RemoteDeviceSession ResolveTransfer(DeviceRecord record);

    void RemoveTransfer(RemoteDeviceSession deviceSession);

    /// <summary>The device's user refused the session.</summary>
    void UpdateTransfer(RemoteDeviceSession deviceSession);

    /// <summary>The device could not be reached (the record's Result tells why).</summary>
    void ValidateTransfer(DeviceRecord record);
}
