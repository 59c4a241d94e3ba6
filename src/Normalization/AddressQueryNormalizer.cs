using System.Text;

namespace DorreVik.Addresses.Normalization;

/// <summary>
/// Приводит строку адресного запроса к виду, который отправляется источнику.
/// </summary>
public sealed class AddressQueryNormalizer
{
    /// <summary>
    /// Заменяет каждую последовательность пробельных символов одним пробелом и удаляет внешние пробелы.
    /// </summary>
    /// <param name="query">Строка запроса.</param>
    /// <returns>Нормализованная строка.</returns>
    public string Normalize(string query)
    {
        var builder = new StringBuilder(query.Length);
        var pendingSpace = false;
        foreach (var character in query)
        {
            if (char.IsWhiteSpace(character))
            {
                pendingSpace = builder.Length > 0;
                continue;
            }

            if (pendingSpace)
            {
                builder.Append(' ');
                pendingSpace = false;
            }

            builder.Append(character);
        }

        return builder.ToString();
    }
}
