/*
 * Turns DaData JSON text into DaDataAddress objects without network access, for two response
 * shapes: a suggestions envelope (MapSuggestions, MapFindById) and a bare array of cleaned records
 * (MapClean). Each record goes through MapAddress, which parses the textual FIAS level once and
 * hands it both to the address and to ReadIdentifiers. ReadIdentifiers builds the identifier list
 * from FIAS ids and cadastral numbers, tagging each with a system chosen from the country code and
 * a level, with the record's own FiasId levelled by ResolveObjectLevel. A missing list or entry
 * raises JsonException, while an unparsable level or coordinate becomes null.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using DorreVik.Addresses.DaData.Model;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.DaData.Serialization
{
    /// <summary>
    /// Разбор JSON DaData без обращения к сети. Неизвестные свойства игнорируются.
    /// </summary>
    internal static class DaDataResponseMapper
    {
        /// <summary>
        /// Shared by every Deserialize call here; case-insensitive matching lets JSON names bind to
        /// properties that differ only in letter case, and the encoder only affects text written
        /// with these options.
        /// </summary>
        internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// Each suggestion supplies value, unrestricted value and a nested data block; an empty
        /// array gives an empty list, and malformed JSON throws from the serializer itself.
        /// </summary>
        internal static IReadOnlyList<DaDataAddress> MapSuggestions(string json)
        {
            var response = JsonSerializer.Deserialize<SuggestResponse>(json, Options);
            // Covers both a literal null document and an object lacking the suggestions array, so
            // callers get one exception type for a missing list.
            if (response?.Suggestions == null)
            {
                throw new JsonException("Ответ подсказок не содержит перечня.");
            }

            var values = new List<DaDataAddress>(response.Suggestions.Count);
            foreach (DaDataWireNestedAddress item in response.Suggestions)
            {
                // One null element fails the whole call rather than being skipped, so no partial
                // list is returned.
                if (item == null)
                {
                    throw new JsonException("Пустая запись в перечне подсказок.");
                }

                values.Add(MapAddress(item.Value, item.UnrestrictedValue, item.Data));
            }

            return values;
        }

        /// <summary>
        /// Cleaned records arrive as a bare top-level array, and each item carries its detail
        /// fields directly instead of under a data block, which is why the item itself is passed to
        /// MapAddress.
        /// </summary>
        internal static IReadOnlyList<DaDataAddress> MapClean(string json)
        {
            List<DaDataWireCleanAddress> items = JsonSerializer.Deserialize<List<DaDataWireCleanAddress>>(json, Options);
            if (items == null)
            {
                throw new JsonException("Ответ стандартизации не содержит перечня.");
            }

            var values = new List<DaDataAddress>(items.Count);
            foreach (DaDataWireCleanAddress item in items)
            {
                if (item == null)
                {
                    throw new JsonException("Пустая запись в перечне стандартизации.");
                }

                values.Add(MapAddress(item.Value, item.UnrestrictedValue, item));
            }

            return values;
        }

        internal static DaDataAddress MapFindById(string json)
        {
            var response = JsonSerializer.Deserialize<SuggestResponse>(json, Options);
            if (response?.Suggestions == null)
            {
                throw new JsonException("Ответ поиска по идентификатору не содержит перечня.");
            }

            // An empty list means nothing matched and yields null rather than an exception, so
            // callers must check for it.
            if (response.Suggestions.Count == 0)
            {
                return null;
            }

            // Only the first suggestion is mapped; any further entries are ignored.
            DaDataWireNestedAddress item = response.Suggestions[0]
                                          ?? throw new JsonException("Пустая запись в ответе поиска по идентификатору.");
            return MapAddress(item.Value, item.UnrestrictedValue, item.Data);
        }

        private static DaDataAddress MapAddress(string value, string unrestrictedValue, DaDataWireData data)
        {
            // A record without data maps to an address carrying just its two text values, with no
            // identifiers or coordinates.
            if (data == null)
            {
                return new DaDataAddress(value, unrestrictedValue);
            }

            int? rawLevel = ParseFiasLevel(data.FiasLevel);
            List<DaDataIdentifier> identifiers = ReadIdentifiers(data, rawLevel);

            // Coordinates prefer GeoLatitude/GeoLongitude over Latitude/Longitude; the chosen text
            // is passed both parsed and raw, so an out-of-range value such as "95.0" still reaches
            // the address as text while its parsed latitude is null.
            return new DaDataAddress(
                value,
                unrestrictedValue,
                data.Region,
                data.RegionWithType,
                data.RegionType,
                data.City,
                data.CityWithType,
                data.CityType,
                data.Settlement,
                data.SettlementWithType,
                data.SettlementType,
                data.Street,
                data.StreetWithType,
                data.StreetType,
                data.House,
                data.HouseType,
                data.Block,
                data.BlockType,
                data.BlockTypeFull,
                data.Flat,
                data.FlatType,
                data.Room,
                data.RoomType,
                data.RoomFiasId,
                data.Entrance,
                data.Floor,
                data.AddressLine,
                data.Source,
                data.Result,
                data.UnparsedParts,
                data.CountryIsoCode,
                data.FiasId,
                data.HouseFiasId,
                data.FlatFiasId,
                data.StreetFiasId,
                data.SteadFiasId,
                rawLevel,
                data.FiasActualityState,
                new DaDataQuality(
                    data.Qc,
                    data.QcComplete,
                    data.QcGeo,
                    data.QcHouse,
                    data.QcFlat,
                    data.QcConflict),
                ParseLatitude(data.GeoLatitude ?? data.Latitude),
                ParseLongitude(data.GeoLongitude ?? data.Longitude),
                identifiers,
                data.Area,
                data.AreaType,
                data.AreaWithType,
                data.GeoLatitude ?? data.Latitude,
                data.GeoLongitude ?? data.Longitude);
        }

        /// <summary>
        /// Entries are appended from region down to room, then cadastral numbers, then the record's
        /// own FiasId last; values are not de-duplicated, so a FiasId equal to HouseFiasId appears
        /// twice, once at Building and once at the resolved level.
        /// </summary>
        private static List<DaDataIdentifier> ReadIdentifiers(
            DaDataWireData data,
            int? fiasLevel)
        {
            // One system applies to every FIAS-based entry of the record; the cadastral entries
            // below use their own fixed system.
            AddressIdentifierSystem system = ResolveSystem(data.CountryIsoCode);
            var identifiers = new List<DaDataIdentifier>();

            AddIdentifier(identifiers, AddressObjectLevel.Region, data.RegionFiasId, system, null);
            AddIdentifier(identifiers, AddressObjectLevel.Area, data.AreaFiasId, system, null);
            // CityFiasId is recorded at the InterCity level, not City.
            AddIdentifier(
                identifiers,
                AddressObjectLevel.InterCity,
                data.CityFiasId,
                system,
                null);
            AddIdentifier(
                identifiers,
                AddressObjectLevel.Settlement,
                data.SettlementFiasId,
                system,
                null);
            AddIdentifier(identifiers, AddressObjectLevel.Street, data.StreetFiasId, system, null);
            AddIdentifier(identifiers, AddressObjectLevel.NonCadastralParcel, data.SteadFiasId, system, null);
            AddIdentifier(identifiers, AddressObjectLevel.Building, data.HouseFiasId, system, null);
            AddIdentifier(identifiers, AddressObjectLevel.Chamber, data.FlatFiasId, system, null);
            AddIdentifier(identifiers, AddressObjectLevel.Room, data.RoomFiasId, system, null);

            AddIdentifier(
                identifiers,
                AddressObjectLevel.NonCadastralParcel,
                data.SteadCadnum,
                AddressIdentifierSystem.UniversalCadastral,
                null);
            AddIdentifier(
                identifiers,
                AddressObjectLevel.Building,
                data.HouseCadnum,
                AddressIdentifierSystem.UniversalCadastral,
                null);
            AddIdentifier(
                identifiers,
                AddressObjectLevel.Chamber,
                data.FlatCadnum,
                AddressIdentifierSystem.UniversalCadastral,
                null);

            // Only this entry carries the raw FIAS level; all earlier ones pass null.
            AddressObjectLevel detailLevel = ResolveObjectLevel(data, fiasLevel);
            AddIdentifier(
                identifiers,
                detailLevel,
                data.FiasId,
                system,
                fiasLevel);
            return identifiers;
        }

        private static void AddIdentifier(
            ICollection<DaDataIdentifier> identifiers,
            AddressObjectLevel level,
            string value,
            AddressIdentifierSystem system,
            int? rawLevel)
        {
            // Null, empty or whitespace-only values add nothing; kept values are trimmed, so " 12
            // " is stored as "12".
            if (!string.IsNullOrWhiteSpace(value))
            {
                identifiers.Add(new DaDataIdentifier(level, value.Trim(), system, rawLevel));
            }
        }

        internal static AddressIdentifierSystem ResolveSystem(string countryIsoCode)
        {
            // Trimming and upper-casing make " ru " match "RU"; a missing or blank code also
            // yields Fias.
            string country = countryIsoCode?.Trim().ToUpperInvariant();
            if (string.IsNullOrEmpty(country) || country == "RU")
            {
                return AddressIdentifierSystem.Fias;
            }
            if (country == "BY" || country == "KZ" || country == "UZ")
            {
                return AddressIdentifierSystem.KladrLegacyOrRelatedCountry;
            }
            // Any other non-blank code, e.g. "AM", falls through to PackageOrNationalExtension.
            return AddressIdentifierSystem.PackageOrNationalExtension;
        }

        /// <summary>
        /// Decides the level for the record's own FiasId: an exact match with the room or flat id
        /// wins first, otherwise the numeric level decides, with level 9 handled specially.
        /// </summary>
        internal static AddressObjectLevel ResolveObjectLevel(
            DaDataWireData data,
            int? fiasLevel)
        {
            string fiasId = Trimmed(data.FiasId);
            string roomFiasId = Trimmed(data.RoomFiasId);
            string flatFiasId = Trimmed(data.FlatFiasId);

            if (fiasId != null)
            {
                // Room is tested before flat, so if all three ids are equal the result is Room;
                // the comparison is ordinal and case-sensitive after trimming.
                if (roomFiasId != null && fiasId == roomFiasId)
                {
                    return AddressObjectLevel.Room;
                }
                if (flatFiasId != null && fiasId == flatFiasId)
                {
                    return AddressObjectLevel.Chamber;
                }
            }

            if (fiasLevel == null)
            {
                return AddressObjectLevel.Unspecified;
            }
            // At level 9 without a matching id, a present room id gives Unspecified, otherwise a
            // flat id gives Chamber; e.g. FiasId "a", FlatFiasId "b" and no room id returns
            // Chamber, while with no flat id it returns Unspecified rather than MapFiasLevel's
            // Chamber.
            if (fiasLevel.Value == 9)
            {
                if (roomFiasId != null)
                {
                    return AddressObjectLevel.Unspecified;
                }
                return flatFiasId != null
                    ? AddressObjectLevel.Chamber
                    : AddressObjectLevel.Unspecified;
            }

            return MapFiasLevel(fiasLevel);
        }

        private static string Trimmed(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>
        /// NumberStyles.Integer accepts surrounding whitespace and a leading sign, so "-1" parses
        /// (and later maps to Unspecified), while "8.0" or a value beyond int range gives null.
        /// </summary>
        internal static int? ParseFiasLevel(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            return int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result)
                ? result
                : null;
        }

        /// <summary>
        /// Values absent from the switch, such as 2 or any negative number, give Unspecified, as
        /// does null.
        /// </summary>
        internal static AddressObjectLevel MapFiasLevel(int? rawLevel)
        {
            if (rawLevel == null)
            {
                return AddressObjectLevel.Unspecified;
            }

            switch (rawLevel.Value)
            {
                case 0:
                    return AddressObjectLevel.Country;
                case 1:
                    return AddressObjectLevel.Region;
                case 3:
                    return AddressObjectLevel.Area;
                case 4:
                    return AddressObjectLevel.InterCity;
                case 5:
                    return AddressObjectLevel.City;
                case 6:
                    return AddressObjectLevel.Settlement;
                case 7:
                    return AddressObjectLevel.Street;
                case 8:
                    return AddressObjectLevel.Building;
                case 9:
                    return AddressObjectLevel.Chamber;
                case 75:
                    return AddressObjectLevel.NonCadastralParcel;
                // Both 7 and 91 map to Street.
                case 91:
                    return AddressObjectLevel.Street;
                default:
                    return AddressObjectLevel.Unspecified;
            }
        }

        internal static double? ParseLatitude(string value)
        {
            return ParseCoordinate(value, -90.0, 90.0);
        }

        internal static double? ParseLongitude(string value)
        {
            return ParseCoordinate(value, -180.0, 180.0);
        }

        /// <summary>
        /// Parses with the invariant culture and no thousands separator, so "55.75" and "5.575e1"
        /// both give 55.75, while "55,75" fails and yields null.
        /// </summary>
        internal static double? ParseCoordinate(string value, double minimum, double maximum)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            if (!double.TryParse(
                value,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out double result))
            {
                return null;
            }

            // Bounds are inclusive, so 90 is a valid latitude and 90.5 is not; the NaN and
            // infinity checks reject strings such as "NaN" that the invariant culture parses.
            return double.IsNaN(result) || double.IsInfinity(result) || result < minimum || result > maximum
                ? null
                : result;
        }

        /// <summary>
        /// Envelope shared by the suggestion and find-by-id responses; the explicit name binds the
        /// suggestions key.
        /// </summary>
        private sealed class SuggestResponse
        {
            [JsonPropertyName("suggestions")]
            public List<DaDataWireNestedAddress> Suggestions { get; set; }
        }
    }
}
