namespace DorreVik.Addresses.Model;

/// <summary>
/// Уровень адресной иерархии.
/// </summary>
public enum AddressObjectLevel
{
    /// <summary>Уровень не задан.</summary>
    Unspecified = 0,

    /// <summary>Страна.</summary>
    Country,

    /// <summary>Регион.</summary>
    Region,

    /// <summary>Район.</summary>
    Area,

    /// <summary>Город верхнего уровня.</summary>
    InterCity,

    /// <summary>Город.</summary>
    City,

    /// <summary>Населённый пункт.</summary>
    Settlement,

    /// <summary>Улица.</summary>
    Street,

    /// <summary>Земельный участок.</summary>
    NonCadastralParcel,

    /// <summary>Здание.</summary>
    Building,

    /// <summary>Помещение.</summary>
    Chamber,

    /// <summary>Комната.</summary>
    Room
}

/// <summary>
/// Система адресных идентификаторов.
/// </summary>
public enum AddressIdentifierSystem
{
    /// <summary>ФИАС.</summary>
    Fias,

    /// <summary>КЛАДР либо справочник родственной страны.</summary>
    KladrLegacyOrRelatedCountry,

    /// <summary>Национальное расширение источника.</summary>
    PackageOrNationalExtension,

    /// <summary>Кадастровый номер.</summary>
    UniversalCadastral
}

/// <summary>
/// Источник адресной ссылки.
/// </summary>
public enum AddressReferenceSource
{
    /// <summary>DaData.</summary>
    DaData
}

/// <summary>
/// Вид помещения.
/// </summary>
public enum PremiseKind
{
    /// <summary>Вид не распознан.</summary>
    Unknown,

    /// <summary>Квартира.</summary>
    Apartment,

    /// <summary>Офис.</summary>
    Office,

    /// <summary>Помещение.</summary>
    Premises,

    /// <summary>Машино-место или место.</summary>
    Unit,

    /// <summary>Комната.</summary>
    Room
}

/// <summary>
/// Вид части здания.
/// </summary>
public enum HousePartType
{
    /// <summary>Корпус.</summary>
    Building,

    /// <summary>Строение.</summary>
    Structure,

    /// <summary>Иная часть здания.</summary>
    Other
}
