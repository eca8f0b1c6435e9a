using System;
using System.Windows;

namespace Shell;

/// <summary>The client program: its start is AppBootstrapper.Start with the command line.</summary>
internal sealed class ClientApp : Application
{
    [STAThread]
    public static void Main(string[] args)
    {
        var app = new ClientApp();
        app.Startup += (sender, e) => AppBootstrapper.Start(e.Args);
        app.Run();
    }
}
