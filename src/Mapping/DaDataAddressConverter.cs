using System;
using System.Collections.Generic;
using DorreVik.Addresses.DaData.Model;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.DaData.Mapping;

/// <summary>
/// Преобразует формат DaData в форматно-нейтральные типы библиотеки.
/// </summary>
public sealed class DaDataAddressConverter
{
    /// <summary>
    /// Преобразует нормализованный адрес.
    /// </summary>
    /// <param name="address">Значение DaData.</param>
    /// <returns>Адрес библиотеки.</returns>
    public RussianAddress ToLibraryAddress(DaDataAddress address)
    {
        if (address is null)
        {
            throw new ArgumentNullException(nameof(address));
        }

        var parts = new List<HousePart>();
        // At most one house part is produced, and the list stays empty when Block is null.
        AddHousePart(parts, address.BlockType, address.Block, address.BlockTypeFull);

        // The municipal district and its prefix are always unset. A premise is created whenever
        // Flat or Room is non-null, even if the value is blank after trimming.
        return new RussianAddress(
            region: new AddressComponent<string>(Trim(address.Region)),
            regionPrefix: ResolvePrefix(address.RegionWithType, address.Region, address.RegionType),
            district: new AddressComponent<string>(Trim(address.Area)),
            districtPrefix: ResolvePrefix(address.AreaWithType, address.Area, address.AreaType),
            municipalDistrict: new AddressComponent<string>(null),
            municipalDistrictPrefix: new AddressComponent<string>(null),
            city: new AddressComponent<string>(Trim(address.City)),
            cityPrefix: ResolvePrefix(address.CityWithType, address.City, address.CityType),
            locality: new AddressComponent<string>(Trim(address.Settlement)),
            localityPrefix: ResolvePrefix(address.SettlementWithType, address.Settlement, address.SettlementType),
            place: new AddressComponent<string>(Trim(address.Street)),
            placePrefix: ResolvePrefix(address.StreetWithType, address.Street, address.StreetType),
            house: new HouseDesignation(
                new AddressComponent<string>(Trim(address.House)),
                Trim(address.HouseType),
                parts),
            premise: address.Flat is null && address.Room is null
                ? null
                : new PremiseDesignation(
                    new AddressComponent<string>(Trim(address.Flat)),
                    ResolvePremiseKind(address.FlatType, address.RoomType),
                    new AddressComponent<string>(Trim(address.Room))),
            null);
    }

    /// <summary>
    /// Преобразует идентификаторы и признаки качества.
    /// </summary>
    /// <param name="address">Значение DaData.</param>
    /// <returns>Уровневый комплект ссылок.</returns>
    public AddressIdentitySet ToIdentitySet(DaDataAddress address)
    {
        if (address is null)
        {
            throw new ArgumentNullException(nameof(address));
        }

        var references = new List<AddressReference>();
        var evidence = new List<AddressEvidence>();
        // References keep the source order, and each is tagged as DaData.
        foreach (var identifier in address.Identifiers)
        {
            references.Add(new AddressReference(identifier.System, identifier.Level, identifier.Value, AddressReferenceSource.DaData));
        }

        // Quality becomes a single evidence item coded "qc" with no object level, added only when
        // the quality is not empty.
        if (!address.Quality.IsEmpty)
        {
            evidence.Add(new AddressEvidence(
                address.Quality.ToString(),
                AddressReferenceSource.DaData,
                AddressObjectLevel.Unspecified,
                null,
                "qc"));
        }

        return new AddressIdentitySet(references, evidence);
    }

    /// <summary>
    /// Проверяет, обозначает ли тип части здания корпус.
    /// </summary>
    /// <param name="blockType">Тип части здания.</param>
    /// <returns>Признак корпуса.</returns>
    public bool IsBuildingBlock(string? blockType) =>
        HousePartTerminology.MatchesEmbeddedLabel(blockType, HousePartType.Building);

    /// <summary>
    /// Проверяет, обозначает ли тип части здания строение.
    /// </summary>
    /// <param name="blockType">Тип части здания.</param>
    /// <returns>Признак строения.</returns>
    public bool IsStructureBlock(string? blockType) =>
        HousePartTerminology.MatchesEmbeddedLabel(blockType, HousePartType.Structure);

    /// <summary>
    /// Преобразует тип помещения источника в форматно-нейтральный вид.
    /// </summary>
    /// <param name="flatType">Тип помещения.</param>
    /// <param name="roomType">Тип комнаты.</param>
    /// <returns>Вид помещения.</returns>
    public PremiseKind ResolvePremiseKind(string? flatType, string? roomType)
    {
        // Flat type takes precedence. Room type is consulted only when the flat type is absent or
        // not recognised, so (" КВ ", "ком") gives Apartment.
        var flat = flatType?.Trim().ToLowerInvariant();
        // Matching is exact after trimming and lower-casing, so a label such as "кв." with a
        // trailing dot is not recognised.
        if (flat == "кв")
        {
            return PremiseKind.Apartment;
        }

        if (flat == "оф")
        {
            return PremiseKind.Office;
        }

        if (flat == "пом" || flat == "помещение")
        {
            return PremiseKind.Premises;
        }

        if (flat == "мм" || flat == "ммц" || flat == "мпс")
        {
            return PremiseKind.Unit;
        }

        var room = roomType?.Trim().ToLowerInvariant();
        if (room == "ком")
        {
            return PremiseKind.Room;
        }

        return PremiseKind.Unknown;
    }

    /// <summary>
    /// Преобразует тип части здания к форматно-нейтральному виду.
    /// </summary>
    /// <param name="blockType">Тип части здания.</param>
    /// <returns>Вид части здания.</returns>
    public HousePartType ResolvePartType(string? blockType)
    {
        // Building is tested first, so a label matching both kinds resolves to Building.
        if (IsBuildingBlock(blockType))
        {
            return HousePartType.Building;
        }

        if (IsStructureBlock(blockType))
        {
            return HousePartType.Structure;
        }

        return HousePartType.Other;
    }

    /// <summary>
    /// Возвращает явный тип источника либо префикс составного значения перед значением без типа.
    /// </summary>
    /// <param name="withType">Составное значение источника.</param>
    /// <param name="plain">Значение без префикса.</param>
    /// <param name="explicitType">Явный тип источника.</param>
    /// <returns>Префикс или не задано.</returns>
    public string? ResolvePrefix(string? withType, string? plain, string? explicitType)
    {
        // An explicit type wins. Otherwise the prefix is what remains of withType after removing
        // plain from its end, for example "г Москва" and "Москва" give "г".
        if (!string.IsNullOrWhiteSpace(explicitType))
        {
            return explicitType!.Trim();
        }

        if (string.IsNullOrWhiteSpace(withType) || string.IsNullOrWhiteSpace(plain))
        {
            return null;
        }

        var full = withType!.Trim();
        var tail = plain!.Trim();
        // The match is ordinal and case-sensitive, and an equal-length value yields null, so an
        // empty prefix is never returned.
        if (full.Length <= tail.Length || !full.EndsWith(tail, StringComparison.Ordinal))
        {
            return null;
        }

        return full.Substring(0, full.Length - tail.Length).Trim();
    }

    /// <summary>
    /// Добавляет обозначение части здания.
    /// </summary>
    private void AddHousePart(ICollection<HousePart> parts, string? blockType, string? block, string? blockTypeFull)
    {
        // Only a null block is skipped. A whitespace block still adds a part with an empty value.
        if (block is null)
        {
            return;
        }

        var value = block.Trim();
        var label = string.IsNullOrWhiteSpace(blockType) ? null : blockType!.Trim();
        var fullLabel = string.IsNullOrWhiteSpace(blockTypeFull) ? null : blockTypeFull!.Trim();
        // The type is resolved from the short label, while the full label is passed in preference
        // to the short one.
        parts.Add(new HousePart(ResolvePartType(label), value, fullLabel ?? label));
    }

    /// <summary>
    /// Удаляет внешние пробелы, сохраняя отсутствие значения.
    /// </summary>
    private static string? Trim(string? value) =>
        value is null ? null : value.Trim();
}
