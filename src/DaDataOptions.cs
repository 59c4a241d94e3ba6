using System;

namespace DorreVik.Addresses.DaData.Clients;

/// <summary>
/// Параметры подключения к источнику DaData.
/// </summary>
/// <remarks>
/// Объект хранит маркер, адреса операций подсказок и стандартизации, секретный ключ и ссылку. Если адрес не указан, используются адреса по умолчанию; завершающие косые разделители удаляются.
/// </remarks>
public sealed class DaDataOptions
{
    /// <summary>
    /// Адрес операции подсказок по умолчанию.
    /// </summary>
    public const string DefaultSuggestBaseUrl = "https://suggestions.dadata.ru/suggestions/api/4_1/rs";

    /// <summary>
    /// Адрес операции стандартизации по умолчанию.
    /// </summary>
    public const string DefaultCleanBaseUrl = "https://cleaner.dadata.ru";

    /// <summary>
    /// Создаёт параметры подключения.
    /// </summary>
    /// <param name="apiToken">Маркер подсказок.</param>
    /// <param name="baseUrl">Адрес операции подсказок или null для адреса по умолчанию.</param>
    /// <param name="secretKey">Секретный ключ источника либо null.</param>
    /// <param name="referrer">Ссылка источника либо null.</param>
    /// <param name="cleanBaseUrl">Адрес операции стандартизации или null для адреса по умолчанию.</param>
    public DaDataOptions(
        string apiToken,
        string? baseUrl = null,
        string? secretKey = null,
        string? referrer = null,
        string? cleanBaseUrl = null)
    {
        ApiToken = apiToken;
        BaseUrl = string.IsNullOrWhiteSpace(baseUrl)
            ? DefaultSuggestBaseUrl
            : baseUrl!.TrimEnd('/');
        // This follows the same rule as BaseUrl, but the two addresses resolve independently.
        // Overriding one keeps the default for the other.
        CleanBaseUrl = string.IsNullOrWhiteSpace(cleanBaseUrl)
            ? DefaultCleanBaseUrl
            : cleanBaseUrl!.TrimEnd('/');
        // The secret key and referrer are stored as passed, including empty strings. Only the two
        // addresses get defaults and trimming.
        SecretKey = secretKey;
        Referrer = referrer;
    }

    /// <summary>
    /// Маркер подсказок.
    /// </summary>
    /// <returns>Маркер.</returns>
    public string ApiToken { get; }

    /// <summary>
    /// Адрес операции подсказок без завершающего косого разделителя.
    /// </summary>
    /// <returns>Адрес.</returns>
    public string BaseUrl { get; }

    /// <summary>
    /// Адрес операции стандартизации без завершающего косого разделителя.
    /// </summary>
    /// <returns>Адрес.</returns>
    public string CleanBaseUrl { get; }

    /// <summary>
    /// Секретный ключ источника, если он передан.
    /// </summary>
    /// <returns>Секретный ключ либо null.</returns>
    public string? SecretKey { get; }

    /// <summary>
    /// Ссылка источника, если она передана.
    /// </summary>
    /// <returns>Ссылка либо null.</returns>
    public string? Referrer { get; }
}
