using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorreVik.Addresses.Model;

/// <summary>
/// Значение части адреса, которое может отсутствовать.
/// </summary>
/// <typeparam name="T">Тип значения.</typeparam>
public sealed class AddressComponent<T>
{
    /// <summary>
    /// Создаёт значение части адреса.
    /// </summary>
    /// <param name="value">Значение либо null.</param>
    public AddressComponent(T? value)
    {
        Value = value;
    }

    /// <summary>
    /// Получает значение либо null.
    /// </summary>
    public T? Value { get; }

    /// <summary>
    /// Преобразует значение в часть адреса.
    /// </summary>
    /// <param name="value">Значение либо null.</param>
    public static implicit operator AddressComponent<T>(T? value) => new AddressComponent<T>(value);
}

/// <summary>
/// Часть здания: корпус, строение или иная.
/// </summary>
public sealed class HousePart
{
    /// <summary>
    /// Создаёт часть здания.
    /// </summary>
    /// <param name="type">Вид части здания.</param>
    /// <param name="value">Обозначение части здания.</param>
    /// <param name="label">Тип части здания источника либо null.</param>
    public HousePart(HousePartType type, string value, string? label)
    {
        Type = type;
        Value = value;
        Label = label;
    }

    /// <summary>
    /// Получает вид части здания.
    /// </summary>
    public HousePartType Type { get; }

    /// <summary>
    /// Получает обозначение части здания.
    /// </summary>
    public string Value { get; }

    /// <summary>
    /// Получает тип части здания источника либо null.
    /// </summary>
    public string? Label { get; }
}

/// <summary>
/// Обозначение здания: номер, тип номера и части здания.
/// </summary>
public sealed class HouseDesignation
{
    /// <summary>
    /// Создаёт обозначение здания.
    /// </summary>
    /// <param name="number">Номер здания.</param>
    /// <param name="type">Тип номера здания либо null.</param>
    /// <param name="parts">Части здания.</param>
    public HouseDesignation(AddressComponent<string> number, string? type, IEnumerable<HousePart> parts)
    {
        Number = number;
        Type = type;
        Parts = new ReadOnlyCollection<HousePart>(new List<HousePart>(parts));
    }

    /// <summary>
    /// Получает номер здания.
    /// </summary>
    public AddressComponent<string> Number { get; }

    /// <summary>
    /// Получает тип номера здания либо null.
    /// </summary>
    public string? Type { get; }

    /// <summary>
    /// Получает части здания.
    /// </summary>
    public IReadOnlyList<HousePart> Parts { get; }
}

/// <summary>
/// Обозначение помещения внутри здания.
/// </summary>
public sealed class PremiseDesignation
{
    /// <summary>
    /// Создаёт обозначение помещения.
    /// </summary>
    /// <param name="number">Номер помещения.</param>
    /// <param name="kind">Вид помещения.</param>
    /// <param name="room">Номер комнаты.</param>
    public PremiseDesignation(AddressComponent<string> number, PremiseKind kind, AddressComponent<string> room)
    {
        Number = number;
        Kind = kind;
        Room = room;
    }

    /// <summary>
    /// Получает номер помещения.
    /// </summary>
    public AddressComponent<string> Number { get; }

    /// <summary>
    /// Получает вид помещения.
    /// </summary>
    public PremiseKind Kind { get; }

    /// <summary>
    /// Получает номер комнаты.
    /// </summary>
    public AddressComponent<string> Room { get; }
}

/// <summary>
/// Форматно-нейтральный российский адрес.
/// </summary>
public sealed class RussianAddress
{
    /// <summary>
    /// Создаёт адрес.
    /// </summary>
    /// <param name="region">Регион.</param>
    /// <param name="regionPrefix">Тип региона.</param>
    /// <param name="district">Район.</param>
    /// <param name="districtPrefix">Тип района.</param>
    /// <param name="municipalDistrict">Муниципальный район.</param>
    /// <param name="municipalDistrictPrefix">Тип муниципального района.</param>
    /// <param name="city">Город.</param>
    /// <param name="cityPrefix">Тип города.</param>
    /// <param name="locality">Населённый пункт.</param>
    /// <param name="localityPrefix">Тип населённого пункта.</param>
    /// <param name="place">Улица.</param>
    /// <param name="placePrefix">Тип улицы.</param>
    /// <param name="house">Здание.</param>
    /// <param name="premise">Помещение либо null.</param>
    /// <param name="identities">Ссылки и сведения об адресе либо null.</param>
    public RussianAddress(
        AddressComponent<string> region,
        AddressComponent<string> regionPrefix,
        AddressComponent<string> district,
        AddressComponent<string> districtPrefix,
        AddressComponent<string> municipalDistrict,
        AddressComponent<string> municipalDistrictPrefix,
        AddressComponent<string> city,
        AddressComponent<string> cityPrefix,
        AddressComponent<string> locality,
        AddressComponent<string> localityPrefix,
        AddressComponent<string> place,
        AddressComponent<string> placePrefix,
        HouseDesignation house,
        PremiseDesignation? premise,
        AddressIdentitySet? identities)
    {
        Region = region;
        RegionPrefix = regionPrefix;
        District = district;
        DistrictPrefix = districtPrefix;
        MunicipalDistrict = municipalDistrict;
        MunicipalDistrictPrefix = municipalDistrictPrefix;
        City = city;
        CityPrefix = cityPrefix;
        Locality = locality;
        LocalityPrefix = localityPrefix;
        Place = place;
        PlacePrefix = placePrefix;
        House = house;
        Premise = premise;
        Identities = identities;
    }

    /// <summary>Получает регион.</summary>
    public AddressComponent<string> Region { get; }

    /// <summary>Получает тип региона.</summary>
    public AddressComponent<string> RegionPrefix { get; }

    /// <summary>Получает район.</summary>
    public AddressComponent<string> District { get; }

    /// <summary>Получает тип района.</summary>
    public AddressComponent<string> DistrictPrefix { get; }

    /// <summary>Получает муниципальный район.</summary>
    public AddressComponent<string> MunicipalDistrict { get; }

    /// <summary>Получает тип муниципального района.</summary>
    public AddressComponent<string> MunicipalDistrictPrefix { get; }

    /// <summary>Получает город.</summary>
    public AddressComponent<string> City { get; }

    /// <summary>Получает тип города.</summary>
    public AddressComponent<string> CityPrefix { get; }

    /// <summary>Получает населённый пункт.</summary>
    public AddressComponent<string> Locality { get; }

    /// <summary>Получает тип населённого пункта.</summary>
    public AddressComponent<string> LocalityPrefix { get; }

    /// <summary>Получает улицу.</summary>
    public AddressComponent<string> Place { get; }

    /// <summary>Получает тип улицы.</summary>
    public AddressComponent<string> PlacePrefix { get; }

    /// <summary>Получает здание.</summary>
    public HouseDesignation House { get; }

    /// <summary>Получает помещение либо null.</summary>
    public PremiseDesignation? Premise { get; }

    /// <summary>Получает ссылки и сведения об адресе либо null.</summary>
    public AddressIdentitySet? Identities { get; }
}

/// <summary>
/// Собственные обозначения частей здания библиотеки.
/// </summary>
public static class HousePartTerminology
{
    private static readonly string[] BuildingLabels = { "к", "корп", "корпус" };
    private static readonly string[] StructureLabels = { "стр", "строение" };

    /// <summary>
    /// Проверяет, является ли обозначение одним из обозначений библиотеки для вида части здания.
    /// </summary>
    /// <param name="label">Обозначение источника.</param>
    /// <param name="type">Вид части здания.</param>
    /// <returns>Признак совпадения.</returns>
    public static bool MatchesEmbeddedLabel(string? label, HousePartType type)
    {
        if (string.IsNullOrWhiteSpace(label))
        {
            return false;
        }

        var labels = type == HousePartType.Building ? BuildingLabels
            : type == HousePartType.Structure ? StructureLabels
            : Array.Empty<string>();
        var normalized = label!.Trim().ToLowerInvariant();
        if (normalized.EndsWith(".", StringComparison.Ordinal))
        {
            normalized = normalized.Substring(0, normalized.Length - 1);
        }

        return Array.IndexOf(labels, normalized) >= 0;
    }
}
