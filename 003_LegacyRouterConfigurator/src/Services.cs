/*
 * Only interfaces: connection control, a browser host that dispatches actions and navigates,
 * cancellable authentication tied to an owner window, router account lookup, and an API client
 * whose verb-named methods take a path, plus a body for Post and Put, and return ApiResponse<T>.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

internal interface IConnection
{
    void Connect();
    void Disconnect();
}

internal interface IBrowserHost
{
    void Dispatch(Action action);
    bool IsReady();
    bool CanNavigate(Uri uri);
    void Reload();
    void GoBack();
    void NavigateTo(string address);
    bool IsBlocked(string address);
}

internal interface IAuthenticationService
{
    Task<LoginResult> AuthenticateAsync(LoginRequest request, Window owner, string userAgent, CancellationToken cancellationToken);
}

internal interface IRouterProvider
{
    Account GetRouter();
}

public interface IApiClient
{
    ApiResponse<T> Post<T>(string path, object body);
    ApiResponse<T> Get<T>(string path);
    ApiResponse<T> Put<T>(string path, object body);
    ApiResponse<T> Delete<T>(string path);
}
