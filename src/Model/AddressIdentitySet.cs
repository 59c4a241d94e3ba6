using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorreVik.Addresses.Model;

/// <summary>
/// Ссылка на адресный объект во внешней системе идентификаторов.
/// </summary>
public sealed class AddressReference
{
    /// <summary>
    /// Создаёт ссылку.
    /// </summary>
    /// <param name="system">Система идентификаторов.</param>
    /// <param name="level">Уровень адресной иерархии.</param>
    /// <param name="value">Значение идентификатора.</param>
    /// <param name="source">Источник ссылки.</param>
    public AddressReference(AddressIdentifierSystem system, AddressObjectLevel level, string value, AddressReferenceSource source)
    {
        System = system;
        Level = level;
        Value = value;
        Source = source;
    }

    /// <summary>
    /// Получает систему идентификаторов.
    /// </summary>
    public AddressIdentifierSystem System { get; }

    /// <summary>
    /// Получает уровень адресной иерархии.
    /// </summary>
    public AddressObjectLevel Level { get; }

    /// <summary>
    /// Получает значение идентификатора.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Получает источник ссылки.
    /// </summary>
    public AddressReferenceSource Source { get; }
}

/// <summary>
/// Сведение источника об адресе, не являющееся идентификатором.
/// </summary>
public sealed class AddressEvidence
{
    /// <summary>
    /// Создаёт сведение.
    /// </summary>
    /// <param name="value">Значение сведения.</param>
    /// <param name="source">Источник сведения.</param>
    /// <param name="level">Уровень адресной иерархии.</param>
    /// <param name="identifier">Идентификатор объекта либо null.</param>
    /// <param name="kind">Вид сведения.</param>
    public AddressEvidence(string value, AddressReferenceSource source, AddressObjectLevel level, string? identifier, string kind)
    {
        Value = value;
        Source = source;
        Level = level;
        Identifier = identifier;
        Kind = kind;
    }

    /// <summary>
    /// Получает значение сведения.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Получает источник сведения.
    /// </summary>
    public AddressReferenceSource Source { get; }

    /// <summary>
    /// Получает уровень адресной иерархии.
    /// </summary>
    public AddressObjectLevel Level { get; }

    /// <summary>
    /// Получает идентификатор объекта либо null.
    /// </summary>
    public string? Identifier { get; }

    /// <summary>
    /// Получает вид сведения.
    /// </summary>
    public string Kind { get; }
}

/// <summary>
/// Комплект ссылок и сведений об одном адресе.
/// </summary>
public sealed class AddressIdentitySet
{
    /// <summary>
    /// Создаёт комплект.
    /// </summary>
    /// <param name="references">Ссылки на объекты.</param>
    /// <param name="evidence">Сведения источника.</param>
    public AddressIdentitySet(IEnumerable<AddressReference> references, IEnumerable<AddressEvidence> evidence)
    {
        References = new ReadOnlyCollection<AddressReference>(new List<AddressReference>(references));
        Evidence = new ReadOnlyCollection<AddressEvidence>(new List<AddressEvidence>(evidence));
    }

    /// <summary>
    /// Получает ссылки на объекты.
    /// </summary>
    public IReadOnlyList<AddressReference> References { get; }

    /// <summary>
    /// Получает сведения источника.
    /// </summary>
    public IReadOnlyList<AddressEvidence> Evidence { get; }
}
