using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorreVik.Addresses.DaData.Model;
using DorreVik.Addresses.DaData.Source;

namespace DorreVik.Addresses.DaData.Clients;

/// <summary>
/// Клиент подсказок по адресу источника DaData.
/// </summary>
public interface IDaDataSuggestClient
{
    /// <summary>
    /// Получает подсказки адреса.
    /// </summary>
    /// <param name="query">Строка запроса.</param>
    /// <param name="count">Число кандидатов.</param>
    /// <param name="ct">Токен отмены.</param>
    /// <returns>Результат источника.</returns>
    Task<DaDataSourceResult<IReadOnlyList<DaDataAddress>>> SuggestAddressAsync(
        string query,
        int count,
        CancellationToken ct = default);
}

/// <summary>
/// Клиент стандартизации адреса источника DaData.
/// </summary>
public interface IDaDataCleanClient
{
    /// <summary>
    /// Получает стандартизированные адреса по списку строк.
    /// </summary>
    /// <param name="inputs">Строки для стандартизации.</param>
    /// <param name="ct">Токен отмены.</param>
    /// <returns>Результат источника.</returns>
    Task<DaDataSourceResult<IReadOnlyList<DaDataAddress>>> CleanAddressAsync(
        IEnumerable<string> inputs,
        CancellationToken ct = default);
}

/// <summary>
/// Клиент поиска адреса по идентификатору ФИАС или КЛАДР источника DaData.
/// </summary>
public interface IDaDataFindByIdClient
{
    /// <summary>
    /// Ищет адрес по идентификатору.
    /// </summary>
    /// <param name="value">Идентификатор ФИАС или КЛАДР.</param>
    /// <param name="ct">Токен отмены.</param>
    /// <returns>Результат источника.</returns>
    Task<DaDataSourceResult<DaDataAddress>> FindByIdAsync(string value, CancellationToken ct = default);
}
