using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.DaData.Model;

/// <summary>
/// Срез адресного объекта, полученный из источника DaData.
/// </summary>
/// <remarks>
/// Объект фиксирует уровневую интерпретацию, отдельные значения и идентификаторы. Код источника в него не входит.
/// </remarks>
public sealed class DaDataAddress
{
    /// <summary>
    /// Создаёт срез адресного объекта из значений, полученных от источника DaData.
    /// </summary>
    /// <param name="value">Значение value источника.</param>
    /// <param name="unrestrictedValue">Значение unrestricted_value источника.</param>
    /// <param name="region">Имя региона.</param>
    /// <param name="regionWithType">Имя региона с типом.</param>
    /// <param name="regionType">Тип региона.</param>
    /// <param name="city">Имя города.</param>
    /// <param name="cityWithType">Имя города с типом.</param>
    /// <param name="cityType">Тип города.</param>
    /// <param name="settlement">Имя населённого пункта.</param>
    /// <param name="settlementWithType">Имя населённого пункта с типом.</param>
    /// <param name="settlementType">Тип населённого пункта.</param>
    /// <param name="street">Имя улицы.</param>
    /// <param name="streetWithType">Имя улицы с типом.</param>
    /// <param name="streetType">Тип улицы.</param>
    /// <param name="house">Номер здания.</param>
    /// <param name="houseType">Тип номера здания.</param>
    /// <param name="block">Обозначение части здания либо null при привязке к зданию без части здания.</param>
    /// <param name="blockType">Тип части здания.</param>
    /// <param name="blockTypeFull">Тип части здания с наименованием пояснения.</param>
    /// <param name="flat">Номер помещения.</param>
    /// <param name="flatType">Тип помещения.</param>
    /// <param name="room">Номер комнаты.</param>
    /// <param name="roomType">Тип комнаты.</param>
    /// <param name="roomFiasId">Идентификатор комнаты ФИАС.</param>
    /// <param name="entrance">Номер подъезда.</param>
    /// <param name="floor">Номер этажа.</param>
    /// <param name="addressLine">Общая адресная строка источника.</param>
    /// <param name="source">Строка адреса на входе источника.</param>
    /// <param name="result">Результат коррекции.</param>
    /// <param name="unparsedParts">Нераспознанные части строки.</param>
    /// <param name="countryIsoCode">Код страны ISO 3166.</param>
    /// <param name="fiasId">Идентификатор объекта ФИАС.</param>
    /// <param name="houseFiasId">Идентификатор здания ФИАС.</param>
    /// <param name="flatFiasId">Идентификатор помещения ФИАС.</param>
    /// <param name="streetFiasId">Идентификатор улицы ФИАС.</param>
    /// <param name="steadFiasId">Идентификатор земельного участка ФИАС.</param>
    /// <param name="fiasLevel">Уровень детализации ФИАС.</param>
    /// <param name="fiasActualityState">Состояние актуальности ФИАС.</param>
    /// <param name="quality">Признаки качества.</param>
    /// <param name="latitude">Широта.</param>
    /// <param name="longitude">Долгота.</param>
    /// <param name="identifiers">Идентификаторы иерархии.</param>
    /// <param name="area">Имя района.</param>
    /// <param name="areaType">Тип района.</param>
    /// <param name="areaWithType">Имя района с типом.</param>
    /// <param name="rawLatitude">Исходное строковое значение широты либо null.</param>
    /// <param name="rawLongitude">Исходное строковое значение долготы либо null.</param>
    public DaDataAddress(
        string? value = null,
        string? unrestrictedValue = null,
        string? region = null,
        string? regionWithType = null,
        string? regionType = null,
        string? city = null,
        string? cityWithType = null,
        string? cityType = null,
        string? settlement = null,
        string? settlementWithType = null,
        string? settlementType = null,
        string? street = null,
        string? streetWithType = null,
        string? streetType = null,
        string? house = null,
        string? houseType = null,
        string? block = null,
        string? blockType = null,
        string? blockTypeFull = null,
        string? flat = null,
        string? flatType = null,
        string? room = null,
        string? roomType = null,
        string? roomFiasId = null,
        string? entrance = null,
        string? floor = null,
        string? addressLine = null,
        string? source = null,
        string? result = null,
        string? unparsedParts = null,
        string? countryIsoCode = null,
        string? fiasId = null,
        string? houseFiasId = null,
        string? flatFiasId = null,
        string? streetFiasId = null,
        string? steadFiasId = null,
        int? fiasLevel = null,
        string? fiasActualityState = null,
        DaDataQuality? quality = null,
        double? latitude = null,
        double? longitude = null,
        IEnumerable<DaDataIdentifier>? identifiers = null,
        string? area = null,
        string? areaType = null,
        string? areaWithType = null,
        string? rawLatitude = null,
        string? rawLongitude = null)
    {
        // Strings are stored exactly as passed. Nothing is trimmed or turned from blank into null
        // here; the house " 7 " stays " 7 " until a converter handles it.
        Value = value;
        UnrestrictedValue = unrestrictedValue;
        Region = region;
        RegionWithType = regionWithType;
        RegionType = regionType;
        Area = area;
        AreaType = areaType;
        AreaWithType = areaWithType;
        City = city;
        CityWithType = cityWithType;
        CityType = cityType;
        Settlement = settlement;
        SettlementWithType = settlementWithType;
        SettlementType = settlementType;
        Street = street;
        StreetWithType = streetWithType;
        StreetType = streetType;
        House = house;
        HouseType = houseType;
        Block = block;
        BlockType = blockType;
        BlockTypeFull = blockTypeFull;
        Flat = flat;
        FlatType = flatType;
        Room = room;
        RoomType = roomType;
        RoomFiasId = roomFiasId;
        Entrance = entrance;
        Floor = floor;
        AddressLine = addressLine;
        Source = source;
        Result = result;
        UnparsedParts = unparsedParts;
        CountryIsoCode = countryIsoCode;
        FiasId = fiasId;
        HouseFiasId = houseFiasId;
        FlatFiasId = flatFiasId;
        StreetFiasId = streetFiasId;
        SteadFiasId = steadFiasId;
        FiasLevel = fiasLevel;
        FiasActualityState = fiasActualityState;
        // A missing quality becomes an empty DaDataQuality. So Quality is never null, and callers
        // can test IsEmpty directly.
        Quality = quality ?? new DaDataQuality();
        Latitude = latitude;
        Longitude = longitude;
        RawLatitude = rawLatitude;
        RawLongitude = rawLongitude;

        // The incoming sequence is enumerated once and copied here. Later changes to the caller's
        // collection do not reach this object. A null sequence gives an empty list, never null.
        var collected = new List<DaDataIdentifier>();
        if (identifiers is not null)
        {
            collected.AddRange(identifiers);
        }

        // The read-only wrapper still exposes IList, but Add, Remove and indexer writes throw
        // NotSupportedException. Input order and duplicates are kept, and the Find methods rely on
        // that order for "first".
        Identifiers = new ReadOnlyCollection<DaDataIdentifier>(collected);
    }

    /// <summary>
    /// Получает полную строку, которую источник самостоятельно показывает пользователю.
    /// </summary>
    /// <returns>Строковое представление или не задано.</returns>
    public string? Value { get; }

    /// <summary>
    /// Получает строку без исключения дополнительных адресных сведений.
    /// </summary>
    /// <returns>Строка или не задано.</returns>
    public string? UnrestrictedValue { get; }

    /// <summary>
    /// Получает фактическое имя региона без типа.
    /// </summary>
    /// <returns>Имя региона или не задано.</returns>
    public string? Region { get; }

    /// <summary>
    /// Получает регион с фактическим типом.
    /// </summary>
    /// <returns>Составное представление или не задано.</returns>
    public string? RegionWithType { get; }

    /// <summary>
    /// Получает фактический тип региона.
    /// </summary>
    /// <returns>Тип или не задано.</returns>
    public string? RegionType { get; }

    /// <summary>
    /// Получает фактическое имя района без типа.
    /// </summary>
    /// <returns>Имя района или не задано.</returns>
    public string? Area { get; }

    /// <summary>
    /// Получает фактический тип района.
    /// </summary>
    /// <returns>Тип или не задано.</returns>
    public string? AreaType { get; }

    /// <summary>
    /// Получает район с фактическим типом.
    /// </summary>
    /// <returns>Составное представление или не задано.</returns>
    public string? AreaWithType { get; }

    /// <summary>
    /// Получает фактическое имя города без типа.
    /// </summary>
    /// <returns>Имя города или не задано.</returns>
    public string? City { get; }

    /// <summary>
    /// Получает город с фактическим типом.
    /// </summary>
    /// <returns>Составное представление или не задано.</returns>
    public string? CityWithType { get; }

    /// <summary>
    /// Получает фактический тип города.
    /// </summary>
    /// <returns>Тип или не задано.</returns>
    public string? CityType { get; }

    /// <summary>
    /// Получает фактическое имя населённого пункта без типа.
    /// </summary>
    /// <returns>Имя населённого пункта или не задано.</returns>
    public string? Settlement { get; }

    /// <summary>
    /// Получает населённый пункт с фактическим типом.
    /// </summary>
    /// <returns>Составное представление или не задано.</returns>
    public string? SettlementWithType { get; }

    /// <summary>
    /// Получает фактический тип населённого пункта.
    /// </summary>
    /// <returns>Тип или не задано.</returns>
    public string? SettlementType { get; }

    /// <summary>
    /// Получает фактическое имя улицы без типа.
    /// </summary>
    /// <returns>Имя улицы или не задано.</returns>
    public string? Street { get; }

    /// <summary>
    /// Получает улицу с фактическим типом.
    /// </summary>
    /// <returns>Составное представление или не задано.</returns>
    public string? StreetWithType { get; }

    /// <summary>
    /// Получает фактический тип улицы.
    /// </summary>
    /// <returns>Тип или не задано.</returns>
    public string? StreetType { get; }

    /// <summary>
    /// Получает фактический номер здания.
    /// </summary>
    /// <returns>Номер здания или не задано.</returns>
    public string? House { get; }

    /// <summary>
    /// Получает фактический тип номера здания.
    /// </summary>
    /// <returns>Тип номера или не задано.</returns>
    public string? HouseType { get; }

    /// <summary>
    /// Получает фактическое обозначение части здания.
    /// </summary>
    /// <returns>Обозначение части здания или не задано.</returns>
    public string? Block { get; }

    /// <summary>
    /// Получает фактический тип части здания.
    /// </summary>
    /// <returns>Тип части здания или не задано.</returns>
    public string? BlockType { get; }

    /// <summary>
    /// Получает тип части здания из поля пояснения источника.
    /// </summary>
    /// <returns>Тип части здания из пояснения или не задано.</returns>
    public string? BlockTypeFull { get; }

    /// <summary>
    /// Получает фактический номер помещения.
    /// </summary>
    /// <returns>Номер помещения или не задано.</returns>
    public string? Flat { get; }

    /// <summary>
    /// Получает фактический тип помещения.
    /// </summary>
    /// <returns>Тип помещения или не задано.</returns>
    public string? FlatType { get; }

    /// <summary>
    /// Получает фактический номер комнаты.
    /// </summary>
    /// <returns>Номер комнаты или не задано.</returns>
    public string? Room { get; }

    /// <summary>
    /// Получает фактический тип комнаты.
    /// </summary>
    /// <returns>Тип комнаты или не задано.</returns>
    public string? RoomType { get; }

    /// <summary>
    /// Получает идентификатор комнаты по ФИАС.
    /// </summary>
    /// <returns>Идентификатор комнаты или не задано.</returns>
    public string? RoomFiasId { get; }

    /// <summary>
    /// Получает номер подъезда.
    /// </summary>
    /// <returns>Номер подъезда или не задано.</returns>
    public string? Entrance { get; }

    /// <summary>
    /// Получает номер этажа.
    /// </summary>
    /// <returns>Номер этажа или не задано.</returns>
    public string? Floor { get; }

    /// <summary>
    /// Получает общую адресную строку источника.
    /// </summary>
    /// <returns>Строка адреса или не задано.</returns>
    public string? AddressLine { get; }

    /// <summary>
    /// Получает строку адреса на входе источника.
    /// </summary>
    /// <returns>Строка источника или не задано.</returns>
    public string? Source { get; }

    /// <summary>
    /// Получает результат корректировки адреса источником.
    /// </summary>
    /// <returns>Результат источника или не задано.</returns>
    public string? Result { get; }

    /// <summary>
    /// Получает части, которые не удалось распознать.
    /// </summary>
    /// <returns>Строка нераспознанных частей или не задано.</returns>
    public string? UnparsedParts { get; }

    /// <summary>
    /// Получает код страны по ISO 3166.
    /// </summary>
    /// <returns>Код страны или не задано.</returns>
    public string? CountryIsoCode { get; }

    /// <summary>
    /// Получает идентификатор объекта в справочнике ФИАС.
    /// </summary>
    /// <returns>Идентификатор ФИАС или не задано.</returns>
    public string? FiasId { get; }

    /// <summary>
    /// Получает идентификатор здания в справочнике ФИАС.
    /// </summary>
    /// <returns>Идентификатор ФИАС здания или не задано.</returns>
    public string? HouseFiasId { get; }

    /// <summary>
    /// Получает идентификатор помещения в справочнике ФИАС.
    /// </summary>
    /// <returns>Идентификатор ФИАС помещения или не задано.</returns>
    public string? FlatFiasId { get; }

    /// <summary>
    /// Получает идентификатор улицы в справочнике ФИАС.
    /// </summary>
    /// <returns>Идентификатор ФИАС улицы или не задано.</returns>
    public string? StreetFiasId { get; }

    /// <summary>
    /// Получает идентификатор земельного участка в справочнике ФИАС.
    /// </summary>
    /// <returns>Идентификатор ФИАС участка или не задано.</returns>
    public string? SteadFiasId { get; }

    /// <summary>
    /// Получает числовой уровень детализации ФИАС.
    /// </summary>
    /// <returns>Уровень детализации или не задано.</returns>
    public int? FiasLevel { get; }

    /// <summary>
    /// Получает состояние актуальности ФИАС.
    /// </summary>
    /// <returns>Состояние или не задано.</returns>
    public string? FiasActualityState { get; }

    /// <summary>
    /// Получает признаки качества корректировки источником.
    /// </summary>
    public DaDataQuality Quality { get; }

    /// <summary>
    /// Получает широту в виде числа.
    /// </summary>
    /// <returns>Широта или не задано.</returns>
    public double? Latitude { get; }

    /// <summary>
    /// Получает долготу в виде числа.
    /// </summary>
    /// <returns>Долгота или не задано.</returns>
    public double? Longitude { get; }

    /// <summary>
    /// Получает исходное строковое значение широты либо null, если значение не передано.
    /// </summary>
    /// <returns>Исходный строковый текст широты или не задано.</returns>
    public string? RawLatitude { get; }

    /// <summary>
    /// Получает исходное строковое значение долготы либо null, если значение не передано.
    /// </summary>
    /// <returns>Исходный строковый текст долготы или не задано.</returns>
    public string? RawLongitude { get; }

    /// <summary>
    /// Получает уровневые идентификаторы иерархии.
    /// </summary>
    public IList<DaDataIdentifier> Identifiers { get; }

    /// <summary>
    /// Ищет первый идентификатор по уровню.
    /// </summary>
    /// <param name="level">Искомый уровень.</param>
    /// <returns>Идентификатор или null.</returns>
    public DaDataIdentifier? FindIdentifier(AddressObjectLevel level)
    {
        // This is a linear scan in insertion order. When several systems share a level, the
        // earliest one wins. For example, with a Fias and then a UniversalCadastral identifier for
        // Building, this returns the Fias one. It returns null when nothing matches, including for
        // an empty list.
        foreach (var identifier in Identifiers)
        {
            if (identifier.Level == level)
            {
                return identifier;
            }
        }

        return null;
    }

    /// <summary>
    /// Ищет первый идентификатор по уровню и системе.
    /// </summary>
    /// <param name="level">Искомый уровень.</param>
    /// <param name="system">Искомая система идентификаторов.</param>
    /// <returns>Идентификатор или null.</returns>
    public DaDataIdentifier? FindIdentifier(AddressObjectLevel level, AddressIdentifierSystem system)
    {
        // This is the same scan narrowed to one system. If the same level and system pair appears
        // twice, only the first is returned.
        foreach (var identifier in Identifiers)
        {
            if (identifier.Level == level && identifier.System == system)
            {
                return identifier;
            }
        }

        return null;
    }

    /// <summary>
    /// Возвращает идентификаторы всех выраженных систем для уровня.
    /// </summary>
    /// <param name="level">Искомый уровень.</param>
    /// <returns>Неизменяемый список идентификаторов.</returns>
    public IList<DaDataIdentifier> FindIdentifiers(AddressObjectLevel level)
    {
        // Each call builds a new read-only list in Identifiers order. The list is empty, not null,
        // when no identifier has this level.
        var found = new List<DaDataIdentifier>();
        foreach (var identifier in Identifiers)
        {
            if (identifier.Level == level)
            {
                found.Add(identifier);
            }
        }

        return found.AsReadOnly();
    }
}

/// <summary>
/// Идентификатор уровня адресной иерархии, полученный из источника.
/// </summary>
public sealed class DaDataIdentifier
{
    /// <summary>
    /// Создаёт идентификатор.
    /// </summary>
    /// <param name="level">Уровень адресной иерархии.</param>
    /// <param name="value">Значение идентификатора.</param>
    /// <param name="system">Система идентификаторов.</param>
    /// <param name="rawLevel">Исходный уровень источника.</param>
    public DaDataIdentifier(AddressObjectLevel level, string value, AddressIdentifierSystem system, int? rawLevel = null)
    {
        // Values are stored as given. RawLevel keeps the source's own number beside the mapped
        // Level, so the original level is not lost when the mapping is coarser.
        Level = level;
        Value = value;
        System = system;
        RawLevel = rawLevel;
    }

    /// <summary>
    /// Получает уровень адресной иерархии.
    /// </summary>
    /// <returns>Уровень.</returns>
    public AddressObjectLevel Level { get; }

    /// <summary>
    /// Получает значение идентификатора.
    /// </summary>
    /// <returns>Идентификатор.</returns>
    public string Value { get; }

    /// <summary>
    /// Получает систему, из которой получен идентификатор.
    /// </summary>
    /// <returns>Система идентификаторов.</returns>
    public AddressIdentifierSystem System { get; }

    /// <summary>
    /// Получает исходный уровень источника, если он отличается от уровня библиотеки.
    /// </summary>
    /// <returns>Исходный уровень или не задано.</returns>
    public int? RawLevel { get; }
}

/// <summary>
/// Коды качества нормализации, возвращённые источником.
/// </summary>
/// <remarks>
/// Значения хранятся без нормализации. Пустая строка и пробельные значения считаются отсутствующими.
/// </remarks>
public sealed class DaDataQuality
{
    /// <summary>
    /// Создаёт значение качества.
    /// </summary>
    /// <param name="qc">Qc.</param>
    /// <param name="qcComplete">Qc_complete.</param>
    /// <param name="qcGeo">Qc_geo.</param>
    /// <param name="qcHouse">Qc_house.</param>
    /// <param name="qcFlat">Qc_flat.</param>
    /// <param name="qcConflict">Qc_conflict.</param>
    public DaDataQuality(
        string? qc = null,
        string? qcComplete = null,
        string? qcGeo = null,
        string? qcHouse = null,
        string? qcFlat = null,
        string? qcConflict = null)
    {
        // Codes stay as raw strings, so values unknown to this library are preserved. IsEmpty
        // treats null, empty and whitespace alike. ToString prints null as empty with invariant
        // formatting. For example, qc "0" and qc_geo "1" give "qc=0; qc_complete=; qc_geo=1;
        // qc_house=; qc_flat=; qc_conflict=".
        Qc = qc;
        QcComplete = qcComplete;
        QcGeo = qcGeo;
        QcHouse = qcHouse;
        QcFlat = qcFlat;
        QcConflict = qcConflict;
    }

    /// <summary>
    /// Получает общий код качества.
    /// </summary>
    /// <returns>Код без нормализации.</returns>
    public string? Qc { get; }

    /// <summary>
    /// Получает код полного адреса.
    /// </summary>
    /// <returns>Код без нормализации.</returns>
    public string? QcComplete { get; }

    /// <summary>
    /// Получает код геокоординат.
    /// </summary>
    /// <returns>Код без нормализации.</returns>
    public string? QcGeo { get; }

    /// <summary>
    /// Получает код номера дома.
    /// </summary>
    /// <returns>Код без нормализации.</returns>
    public string? QcHouse { get; }

    /// <summary>
    /// Получает код номера помещения.
    /// </summary>
    /// <returns>Код без нормализации.</returns>
    public string? QcFlat { get; }

    /// <summary>
    /// Получает код конфликта.
    /// </summary>
    /// <returns>Код без нормализации.</returns>
    public string? QcConflict { get; }

    /// <summary>
    /// Признак отсутствия всех признаков качества.
    /// </summary>
    public bool IsEmpty =>
        string.IsNullOrWhiteSpace(Qc)
        && string.IsNullOrWhiteSpace(QcComplete)
        && string.IsNullOrWhiteSpace(QcGeo)
        && string.IsNullOrWhiteSpace(QcHouse)
        && string.IsNullOrWhiteSpace(QcFlat)
        && string.IsNullOrWhiteSpace(QcConflict);

    /// <summary>
    /// Возвращает компактное представление значений качества.
    /// </summary>
    public override string ToString() =>
        string.Format(
            System.Globalization.CultureInfo.InvariantCulture,
            "qc={0}; qc_complete={1}; qc_geo={2}; qc_house={3}; qc_flat={4}; qc_conflict={5}",
            Qc ?? string.Empty,
            QcComplete ?? string.Empty,
            QcGeo ?? string.Empty,
            QcHouse ?? string.Empty,
            QcFlat ?? string.Empty,
            QcConflict ?? string.Empty);
}
