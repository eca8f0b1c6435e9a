/*
 * Streams an HTTP GET response into a file in 8192-byte chunks and reports integer percentage
 * progress after each write. The pair's first value is the URL and its second is the file path,
 * which FileMode.Create truncates or creates. The result is Cancelled, Done or Failed; a
 * non-success status throws out of DownloadAsync.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable CA1305
#pragma warning disable CS1591
#pragma warning disable CA1062
internal sealed class FileDownloader : IDisposable
{
    #region Dispose

    private bool _disposed;
    /// <summary>
    /// A single client serves every download and is released only through Dispose.
    /// </summary>
    private readonly HttpClient _httpClient = new();

    /// <summary>
    ///     Correctly dispose the class.
    /// </summary>
    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     The actual dispose part of the dispose pattern.
    /// </summary>
    /// <param name="disposing"><c>true</c> if we are explicitly disposing.</param>
    protected void DisposeCore(bool disposing)
    {
        // The _disposed flag makes repeated Dispose calls no-ops, and a call with disposing false
        // releases nothing.
        if (disposing && !_disposed)
        {
            _disposed = true;
            _httpClient?.Dispose();
        }
    }
    #endregion

    #region Downloader

    public async Task<DownloadResult> DownloadAsync(
        ValuePair httpRequest,
        Action<IntValueObject> progressReportAwaiter,
        CancellationToken cancellationToken)
    {
        try
        {
            // ResponseHeadersRead lets the body be streamed instead of buffered before the copy
            // starts.
            using (var response = await _httpClient.GetAsync(httpRequest.GetFirst(), HttpCompletionOption.ResponseHeadersRead, cancellationToken))
            {
                response.EnsureSuccessStatusCode();

                using (var stream = await response.Content.ReadAsStreamAsync(cancellationToken))
                using (var fileStream = new FileStream(httpRequest.GetSecond(), FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    var buffer = new byte[8192];
                    var totalBytesRead = 0L;
                    int loadedBytesRead;

                    // A read of zero signals the end of the body.
                    while ((loadedBytesRead = await stream.ReadAsync(buffer, cancellationToken)) > 0)
                    {
                        await fileStream.WriteAsync(buffer.AsMemory(0, loadedBytesRead), cancellationToken);
                        totalBytesRead += loadedBytesRead;
                        // Progress is reported only when a Content-Length header is present.
                        // For example, 4096 of 16384 bytes reports 25.
                        if (response.Content.Headers.ContentLength is long contentLength)
                        {
                            var progress = (int)((double)totalBytesRead / contentLength * 100);
                            progressReportAwaiter(new IntValueObject(progress));
                        }
                    }

                    // Without a Content-Length any completed read counts as Done; with one, a byte
                    // count that differs gives Failed.
                    return cancellationToken.IsCancellationRequested
                               ? DownloadResult.Cancelled
                               : response.Content.Headers.ContentLength is not long expectedLength || IsComplete(totalBytesRead, expectedLength)
                                   ? DownloadResult.Done
                                   : DownloadResult.Failed;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation during the request or the copy is reported as a result, not thrown.
            return DownloadResult.Cancelled;
        }
    }

    private static bool IsComplete(long totalBytesRead, long expectedLength) => totalBytesRead == expectedLength;
    #endregion
}
#pragma warning restore CA1305
#pragma warning restore CS1591
#pragma warning restore CA1062
