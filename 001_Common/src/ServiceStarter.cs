/*
 * Brings a Windows service to the Running state and waits up to the given number of milliseconds.
 * A stopped service is started and a paused one is continued. For pending stop or pause, the code
 * first waits for that state to finish. Any exception, including a WaitForStatus timeout, is
 * logged and turned into false.
 */
using System.ServiceProcess;
using System;

public sealed class ServiceStarter : CommandBase
{
    public bool StartAndWait(string serviceName, int timeout)
    {
        try
        {
            ServiceController sc = new ServiceController(serviceName);

            switch(sc.Status)
            {
                // A service that is already running returns true at once, without the final wait.
                case ServiceControllerStatus.Running:
                    Serilog.Log.Logger.Information(serviceName + " PendingStart");
                    return true;
                case ServiceControllerStatus.Stopped:
                    sc.Start();
                    break;
                case ServiceControllerStatus.StopPending:
                    // Each wait gets the full timeout, so a StopPending service can take up to
                    // twice the timeout in total.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(timeout));
                    sc.Start();
                    break;
                case ServiceControllerStatus.PausePending:
                    sc.WaitForStatus(ServiceControllerStatus.Paused, TimeSpan.FromMilliseconds(timeout));
                    sc.Continue();
                    break;
                case ServiceControllerStatus.Paused:
                    sc.Continue();
                    break;
            }
            // States not listed above, such as StartPending, skip straight to this wait for
            // Running.
            sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeout));
            Serilog.Log.Logger.Information(serviceName + " StopNStartNWait");
            return true;
        }
        catch
        {
            Serilog.Log.Logger.Error("Could not stopNstart and wait for service " + serviceName);
            return false;
        }
    }
}
