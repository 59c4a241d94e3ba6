/*
 * Stands in for the network in tests: each send keeps the last request and its body text, then
 * returns the configured status with a JSON body, or throws HttpRequestException when the body is
 * null and the status is OK.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DorreVik.Addresses.DaData.Tests;

/// <summary>
/// Обработчик HTTP вместо сети: записывает запрос и отвечает заданным кодом и телом; без тела и кода — отказ соединения.
/// </summary>
internal sealed class FakeHttpHandler : HttpMessageHandler
{
    private readonly HttpStatusCode _status;
    private readonly string? _body;

    internal FakeHttpHandler(string? body, HttpStatusCode status = HttpStatusCode.OK)
    {
        _body = body;
        _status = status;
    }

    internal HttpRequestMessage? Request { get; private set; }

    internal string? RequestBody { get; private set; }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Request = request;
        // The body is read before the failure check, so tests can inspect what was sent even when
        // the connection is refused.
        RequestBody = request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        if (_body is null && _status == HttpStatusCode.OK)
        {
            throw new HttpRequestException("Соединение отклонено.");
        }

        // A null body with a non-OK status still answers, using an empty body.
        return new HttpResponseMessage(_status) { Content = new StringContent(_body ?? string.Empty, Encoding.UTF8, "application/json") };
    }
}
