/*
 * Three address clients follow one path: each checks its input locally, serializes a JSON request
 * body, posts it through DaDataHttpTransport and hands the transport result to
 * DaDataResponseReader, which maps the body to a typed DaDataSourceResult. Suggest and find-by-id
 * post to BaseUrl, while clean posts to CleanBaseUrl and refuses to send anything without a secret
 * key. The transport adds the headers, buffers the whole body, and turns HTTP error codes, empty
 * bodies and network failures into statuses, not exceptions. Cancellation of the caller's token is
 * rethrown. The reader turns JSON parse errors into InvalidResponse and, for single results, a
 * null mapping into NotFound.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using DorreVik.Addresses.DaData.Model;
using DorreVik.Addresses.DaData.Serialization;
using DorreVik.Addresses.DaData.Source;
using DorreVik.Addresses.Normalization;

namespace DorreVik.Addresses.DaData.Clients;

/// <summary>
/// Клиент составного запроса подсказок по адресу к источнику DaData.
/// </summary>
/// <remarks>
/// Выполняет HTTP-запрос к операции /suggest/address по адресу подсказок и
/// относит ошибки к стабильным состояниям.
/// </remarks>
public sealed class DaDataSuggestClient : IDaDataSuggestClient
{
    private readonly DaDataHttpTransport _transport;
    private readonly DaDataOptions _options;
    private readonly AddressQueryNormalizer _queries = new();
    private readonly DaDataResponseReader _responses = new();

    /// <summary>
    /// Создаёт клиент.
    /// </summary>
    /// <param name="httpClient">Клиент HTTP.</param>
    /// <param name="options">Параметры подключения.</param>
    public DaDataSuggestClient(HttpClient httpClient, DaDataOptions options)
    {
        // Options are checked before the transport is built, so a null options object is reported
        // under its own parameter name; a null HttpClient is rejected inside the transport
        // constructor.
        _options = options ?? throw new ArgumentNullException(nameof(options));
        // Each client builds its own transport over the given HttpClient and the same options, so
        // the headers it sends come from the options that supplied the base URLs.
        _transport = new DaDataHttpTransport(httpClient, options);
    }

    /// <summary>
    /// Получает подсказки адреса.
    /// </summary>
    /// <param name="query">Строка запроса.</param>
    /// <param name="count">Число кандидатов.</param>
    /// <param name="ct">Токен отмены.</param>
    /// <returns>Результат источника.</returns>
    public async Task<DaDataSourceResult<IReadOnlyList<DaDataAddress>>> SuggestAddressAsync(
        string query,
        int count,
        CancellationToken ct = default)
    {
        if (query is null)
        {
            throw new ArgumentNullException(nameof(query));
        }

        // The count is validated before the query is looked at, so a bad count wins over a short
        // query. The count is formatted with invariant culture so the message reads the same under
        // any thread culture.
        if (!DaDataSourceLimits.IsValidSuggestCount(count))
        {
            return DaDataSourceResult<IReadOnlyList<DaDataAddress>>.Failure(DaDataSourceStatus.InvalidRequest,
                "Число подсказок вне пределов источника: "
                + count.ToString(CultureInfo.InvariantCulture) + ".");
        }

        // The query is trimmed and then normalized; the minimum-length test below applies to this
        // normalized text, not to the string the caller passed.
        var normalized = _queries.Normalize(query.Trim());
        if (normalized.Length < DaDataSourceLimits.MinSuggestQueryLength)
        {
            return DaDataSourceResult<IReadOnlyList<DaDataAddress>>.Failure(DaDataSourceStatus.InvalidRequest,
                "Строка запроса короче минимальной длины источника.");
        }

        // JsonPropertyName on the request type fixes the wire names query and count whatever
        // naming policy the shared serializer options carry.
        var body = JsonSerializer.Serialize(new SuggestAddressRequest(normalized, count), DaDataResponseMapper.Options);
        // BaseUrl is stored without a trailing slash, so appending a path that starts with a slash
        // yields exactly one separator between them.
        var transport = await _transport.SendAsync(HttpMethod.Post, _options.BaseUrl, "/suggest/address", body, ct)
            .ConfigureAwait(false);
        // Read passes a transport failure through unchanged and runs MapSuggestions only on a
        // successful body.
        return _responses.Read(transport, DaDataResponseMapper.MapSuggestions);
    }

    /// <summary>
    /// System.Text.Json serializes get-only public properties, so this private type needs no
    /// setters to produce the request body.
    /// </summary>
    private sealed class SuggestAddressRequest
    {
        internal SuggestAddressRequest(string query, int count)
        {
            Query = query;
            Count = count;
        }

        [JsonPropertyName("query")]
        public string Query { get; }

        [JsonPropertyName("count")]
        public int Count { get; }
    }
}

/// <summary>
/// Клиент операции стандартизации адреса источника DaData.
/// </summary>
/// <remarks>
/// Выполняет HTTP-запрос к cleaner.dadata.ru/api/v1/clean/address с
/// телом JSON-массива строк и относит ошибки к стабильным состояниям.
/// </remarks>
public sealed class DaDataCleanClient : IDaDataCleanClient
{
    private readonly DaDataHttpTransport _transport;
    private readonly DaDataOptions _options;
    private readonly DaDataResponseReader _responses = new();

    /// <summary>
    /// Создаёт клиент.
    /// </summary>
    /// <param name="httpClient">Клиент HTTP.</param>
    /// <param name="options">Параметры подключения.</param>
    public DaDataCleanClient(HttpClient httpClient, DaDataOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _transport = new DaDataHttpTransport(httpClient, options);
    }

    /// <summary>
    /// Получает стандартизированные адреса по списку строк.
    /// </summary>
    /// <param name="inputs">Строки для стандартизации.</param>
    /// <param name="ct">Токен отмены.</param>
    /// <returns>Результат источника.</returns>
    public async Task<DaDataSourceResult<IReadOnlyList<DaDataAddress>>> CleanAddressAsync(
        IEnumerable<string> inputs,
        CancellationToken ct = default)
    {
        if (inputs is null)
        {
            throw new ArgumentNullException(nameof(inputs));
        }

        // This check comes before the inputs are enumerated, so without a key the sequence is
        // never iterated. A whitespace-only key counts as missing here, just as the transport
        // omits the X-Secret header in that case.
        if (string.IsNullOrWhiteSpace(_options.SecretKey))
        {
            return DaDataSourceResult<IReadOnlyList<DaDataAddress>>.Failure(DaDataSourceStatus.Unauthorized,
                "Стандартизация DaData требует секретный ключ.");
        }

        // Copying the sequence once means it is enumerated a single time and the same list is
        // counted and serialized. Items are kept exactly as given, without trimming.
        var collected = new List<string>();
        foreach (var item in inputs)
        {
            collected.Add(item);
        }

        // Emptiness is tested before the row limit so an empty input gets its own message rather
        // than the out-of-range one.
        if (collected.Count == 0)
        {
            return DaDataSourceResult<IReadOnlyList<DaDataAddress>>.Failure(DaDataSourceStatus.InvalidRequest, "Пустой запрос стандартизации.");
        }

        if (!DaDataSourceLimits.IsValidCleanRowCount(collected.Count))
        {
            return DaDataSourceResult<IReadOnlyList<DaDataAddress>>.Failure(DaDataSourceStatus.InvalidRequest,
                "Число строк вне пределов источника: " + collected.Count.ToString(CultureInfo.InvariantCulture) + ".");
        }

        // A list of strings serializes to a plain JSON array, e.g. two inputs become ["a","b"].
        var body = JsonSerializer.Serialize(collected, DaDataResponseMapper.Options);
        var transport = await _transport.SendAsync(HttpMethod.Post, _options.CleanBaseUrl, "/api/v1/clean/address", body, ct)
            .ConfigureAwait(false);
        return _responses.Read(transport, DaDataResponseMapper.MapClean);
    }
}

/// <summary>
/// Клиент операции поиска адреса по идентификатору ФИАС или КЛАДР источника DaData.
/// </summary>
/// <remarks>
/// Выполняет HTTP-запрос к операции /findById/address по адресу подсказок с
/// телом JSON-объекта и относит ошибки к стабильным состояниям.
/// </remarks>
public sealed class DaDataFindByIdClient : IDaDataFindByIdClient
{
    private readonly DaDataHttpTransport _transport;
    private readonly DaDataOptions _options;
    private readonly DaDataResponseReader _responses = new();

    /// <summary>
    /// Создаёт клиент.
    /// </summary>
    /// <param name="httpClient">Клиент HTTP.</param>
    /// <param name="options">Параметры подключения.</param>
    public DaDataFindByIdClient(HttpClient httpClient, DaDataOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _transport = new DaDataHttpTransport(httpClient, options);
    }

    /// <summary>
    /// Ищет адрес по идентификатору.
    /// </summary>
    /// <param name="value">Идентификатор ФИАС или КЛАДР.</param>
    /// <param name="ct">Токен отмены.</param>
    /// <returns>Результат источника.</returns>
    public async Task<DaDataSourceResult<DaDataAddress>> FindByIdAsync(string value, CancellationToken ct = default)
    {
        if (value is null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        // Unlike suggest, the identifier is only trimmed, not normalized; a whitespace-only value
        // becomes empty and is rejected without any request.
        var normalized = value.Trim();
        if (normalized.Length == 0)
        {
            return DaDataSourceResult<DaDataAddress>.Failure(DaDataSourceStatus.InvalidRequest, "Пустой идентификатор.");
        }

        var body = JsonSerializer.Serialize(new FindByIdRequest(normalized), DaDataResponseMapper.Options);
        var transport = await _transport.SendAsync(HttpMethod.Post, _options.BaseUrl, "/findById/address", body, ct)
            .ConfigureAwait(false);
        // A null from MapFindById becomes NotFound with this message. An HTTP 404 also yields
        // NotFound, but through MapStatus and with the status-code message.
        return _responses.ReadSingle(transport, DaDataResponseMapper.MapFindById,
            "Источник DaData не вернул объект по идентификатору.");
    }

    private sealed class FindByIdRequest
    {
        internal FindByIdRequest(string query)
        {
            Query = query;
        }

        [JsonPropertyName("query")]
        public string Query { get; }
    }
}

internal sealed class DaDataHttpTransport
{
    private readonly HttpClient _httpClient;
    private readonly DaDataOptions _options;

    internal DaDataHttpTransport(HttpClient httpClient, DaDataOptions options)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _options = options;
    }

    /// <summary>
    /// Returns either the raw response body as a successful result or a failure status with a
    /// message; an HTTP error code never becomes an exception.
    /// </summary>
    internal async Task<DaDataSourceResult<string>> SendAsync(
        HttpMethod method,
        string baseUrl,
        string path,
        string? body,
        CancellationToken ct)
    {
        // Disposing the request also disposes its content, so the string content needs no separate
        // using block.
        using (var request = new HttpRequestMessage(method, baseUrl + path))
        {
            if (body is not null)
            {
                // A null body sends a request with no content; all three clients pass a serialized
                // body.
                request.Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
            }

            ApplyHeaders(request);
            try
            {
                // ResponseContentRead buffers the whole body before SendAsync completes, so the
                // token covers both sending and downloading.
                using (var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, ct)
                    .ConfigureAwait(false))
                {
                    // The body is read before the status is checked and is discarded on failure.
                    // This read takes no token, so the check that follows catches a cancellation
                    // that arrived during the read.
                    var payload = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();
                    if (!response.IsSuccessStatusCode)
                    {
                        return DaDataSourceResult<string>.Failure(MapStatus(response.StatusCode),
                            DescribeStatus(response.StatusCode));
                    }

                    if (string.IsNullOrWhiteSpace(payload))
                    {
                        return DaDataSourceResult<string>.Failure(DaDataSourceStatus.Incomplete,
                            "Источник DaData вернул пустой ответ.");
                    }

                    return DaDataSourceResult<string>.Success(payload);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Only a cancellation of the caller's own token is rethrown, so callers can tell
                // their own cancel apart from a source failure.
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
            {
                // Reached for HttpRequestException and for cancellations not caused by the
                // caller's token, such as the HttpClient timeout, which surfaces as
                // TaskCanceledException.
                return DaDataSourceResult<string>.Failure(DaDataSourceStatus.Unavailable, "Источник DaData недоступен.");
            }
        }
    }

    /// <summary>
    /// Maps a non-success code to a status, e.g. 401 or 403 gives Unauthorized, 404 NotFound, 429
    /// RateLimited.
    /// </summary>
    internal static DaDataSourceStatus MapStatus(System.Net.HttpStatusCode statusCode)
    {
        if (statusCode == System.Net.HttpStatusCode.Unauthorized || statusCode == System.Net.HttpStatusCode.Forbidden)
        {
            return DaDataSourceStatus.Unauthorized;
        }

        if (statusCode == System.Net.HttpStatusCode.NotFound)
        {
            return DaDataSourceStatus.NotFound;
        }

        if (statusCode == System.Net.HttpStatusCode.TooManyRequests)
        {
            return DaDataSourceStatus.RateLimited;
        }

        // Every code from 500 upward, e.g. 502 or 503, counts as the source being unavailable.
        if ((int)statusCode >= 500)
        {
            return DaDataSourceStatus.Unavailable;
        }

        // Every other non-success code, e.g. 400 or 413, ends here as InvalidResponse.
        return DaDataSourceStatus.InvalidResponse;
    }

    /// <summary>
    /// Embeds the numeric code, so 429 produces a message ending in "код 429.".
    /// </summary>
    internal static string DescribeStatus(System.Net.HttpStatusCode statusCode) =>
        "Источник DaData вернул код " + ((int)statusCode).ToString() + ".";

    private void ApplyHeaders(HttpRequestMessage request)
    {
        // The Token scheme yields a header of the form "Authorization: Token" followed by the API
        // token.
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Token", _options.ApiToken);
        request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        if (!string.IsNullOrWhiteSpace(_options.SecretKey))
        {
            request.Headers.TryAddWithoutValidation("X-Secret", _options.SecretKey);
        }

        // TryCreate returns false for a null or relative referrer, so in those cases the Referer
        // header is left out.
        if (Uri.TryCreate(_options.Referrer, UriKind.Absolute, out var referrerUri))
        {
            request.Headers.Referrer = referrerUri;
        }
    }

}

internal sealed class DaDataResponseReader
{
    /// <summary>
    /// A failure keeps the transport's status, message and ObservedAt. Only JsonException from the
    /// mapper is turned into InvalidResponse; any other exception propagates.
    /// </summary>
    internal DaDataSourceResult<T> Read<T>(DaDataSourceResult<string> transport, Func<string, T> map)
    {
        if (!transport.IsSuccess)
        {
            return DaDataSourceResult<T>.Failure(transport.Status, transport.ErrorMessage, transport.ObservedAt);
        }

        try
        {
            return DaDataSourceResult<T>.Success(map.Invoke(transport.Value!), transport.ObservedAt);
        }
        catch (JsonException)
        {
            return DaDataSourceResult<T>.Failure(DaDataSourceStatus.InvalidResponse, "Ответ DaData не разобран.",
                transport.ObservedAt);
        }
    }

    /// <summary>
    /// The class constraint lets null from the mapper mean "no object", which becomes NotFound with
    /// the caller's message instead of a success holding null.
    /// </summary>
    internal DaDataSourceResult<T> ReadSingle<T>(
        DaDataSourceResult<string> transport,
        Func<string, T?> map,
        string notFoundMessage)
        where T : class
    {
        if (!transport.IsSuccess)
        {
            return DaDataSourceResult<T>.Failure(transport.Status, transport.ErrorMessage, transport.ObservedAt);
        }

        try
        {
            var value = map.Invoke(transport.Value!);
            if (value is null)
            {
                return DaDataSourceResult<T>.Failure(DaDataSourceStatus.NotFound, notFoundMessage, transport.ObservedAt);
            }

            return DaDataSourceResult<T>.Success(value, transport.ObservedAt);
        }
        catch (JsonException)
        {
            return DaDataSourceResult<T>.Failure(DaDataSourceStatus.InvalidResponse, "Ответ DaData не разобран.",
                transport.ObservedAt);
        }
    }
}
