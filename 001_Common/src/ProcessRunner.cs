/*
 * Runs ipconfig /all with no window and output redirected, waits up to 15 seconds for it, and logs
 * the outcome; errors while starting it become an ErrorResult.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;

public sealed class ProcessRunner : HandlerBase<CommandRequest>
{
    readonly ILogger<ProcessRunner> _logger;
    public ProcessRunner(ILogger<ProcessRunner> logger)
    {
        _logger = logger;
    }

    public CommandResult RunCommand(CommandRequest request)
    {
        try
        {
            var proc = new Process();
            proc.StartInfo.FileName = "ipconfig";
            proc.StartInfo.Verb = "runas";
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.Arguments = "/all";
            proc.Start();
            // The wait result is not checked, so a run still going after 15 seconds also returns
            // SuccessResult.
            proc.WaitForExit(15000);
            _logger.LogInformation("The rm visible networking env");
            return new SuccessResult();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ReadFromFileEx");
            return new ErrorResult();
        }
    }
}
