/*
 * Holds a user's identity fields: id, domain, username, email, and first, last and full name.
 */
namespace LegacyRouterConfigurator.APIClient;

using System;

internal class UserInfoResponse
{
    public Guid Id { get; set; }

    public string Domain { get; set; }

    public string Username { get; set; }

    public string Email { get; set; }

    public string Firstname { get; set; }

    public string Lastname { get; set; }

    public string Fullname { get; set; }
}
