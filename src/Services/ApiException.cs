/*
 * Exception that pairs a message with an HttpStatusCode, so catch sites can branch on the status
 * as well as the text.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using PelvoTo.Desktop.Models;

namespace PelvoTo.Desktop.Services;

public sealed class ApiException : Exception
{
    public ApiException(HttpStatusCode status, string message) : base(message) { Status = status; }
    public HttpStatusCode Status { get; }
}
