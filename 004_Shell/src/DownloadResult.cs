/// <summary>
/// How FileDownloader ended. Failed is the default, so a download that threw (and left the
/// window's result unset) reads as failed.
/// </summary>
internal enum DownloadResult
{
    Failed,
    Done,
    Cancelled,
}
