/*
 * Holds a single access token string, which starts empty rather than null.
 */
namespace PelvoTo.Desktop.Models;

public sealed class TokenResponse
{
    public string AccessToken { get; set; } = "";
}
