/*
 * Defines the JSON shapes of address records, mapping each snake_case property name to a string
 * property. DaDataWireData holds the address detail fields. DaDataWireNestedAddress places those
 * fields under a data key beside the display values, while DaDataWireCleanAddress carries the same
 * fields flat at its top level by inheriting them. The quality-code properties pass through
 * FlexibleQualityCodeConverter, which turns string, numeric, boolean or null tokens into a string
 * and writes them back as JSON strings.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorreVik.Addresses.DaData.Serialization
{
    /// <summary>
    /// Every field is typed as a string, identifiers and coordinates included, and any property
    /// missing from the JSON stays null. The class is left unsealed so the flat clean shape can
    /// inherit these fields.
    /// </summary>
    internal class DaDataWireData
    {
        [JsonPropertyName("result")] public string Result { get; set; }
        [JsonPropertyName("source")] public string Source { get; set; }
        [JsonPropertyName("unparsed_parts")] public string UnparsedParts { get; set; }
        [JsonPropertyName("address_line")] public string AddressLine { get; set; }
        [JsonPropertyName("country")] public string Country { get; set; }
        [JsonPropertyName("country_iso_code")] public string CountryIsoCode { get; set; }

        [JsonPropertyName("region")] public string Region { get; set; }
        [JsonPropertyName("region_with_type")] public string RegionWithType { get; set; }
        [JsonPropertyName("region_type")] public string RegionType { get; set; }
        [JsonPropertyName("region_fias_id")] public string RegionFiasId { get; set; }
        [JsonPropertyName("area_fias_id")] public string AreaFiasId { get; set; }
        [JsonPropertyName("area")] public string Area { get; set; }
        [JsonPropertyName("area_type")] public string AreaType { get; set; }
        [JsonPropertyName("area_with_type")] public string AreaWithType { get; set; }

        [JsonPropertyName("city")] public string City { get; set; }
        [JsonPropertyName("city_with_type")] public string CityWithType { get; set; }
        [JsonPropertyName("city_type")] public string CityType { get; set; }
        [JsonPropertyName("city_fias_id")] public string CityFiasId { get; set; }

        [JsonPropertyName("settlement")] public string Settlement { get; set; }
        [JsonPropertyName("settlement_with_type")] public string SettlementWithType { get; set; }
        [JsonPropertyName("settlement_type")] public string SettlementType { get; set; }
        [JsonPropertyName("settlement_fias_id")] public string SettlementFiasId { get; set; }

        [JsonPropertyName("street")] public string Street { get; set; }
        [JsonPropertyName("street_with_type")] public string StreetWithType { get; set; }
        [JsonPropertyName("street_type")] public string StreetType { get; set; }
        [JsonPropertyName("street_fias_id")] public string StreetFiasId { get; set; }
        [JsonPropertyName("stead_fias_id")] public string SteadFiasId { get; set; }
        [JsonPropertyName("stead_cadnum")] public string SteadCadnum { get; set; }

        [JsonPropertyName("house")] public string House { get; set; }
        [JsonPropertyName("house_type")] public string HouseType { get; set; }
        [JsonPropertyName("house_fias_id")] public string HouseFiasId { get; set; }
        [JsonPropertyName("house_cadnum")] public string HouseCadnum { get; set; }
        [JsonPropertyName("block")] public string Block { get; set; }
        [JsonPropertyName("block_type")] public string BlockType { get; set; }
        [JsonPropertyName("block_type_full")] public string BlockTypeFull { get; set; }

        [JsonPropertyName("entrance")] public string Entrance { get; set; }
        [JsonPropertyName("floor")] public string Floor { get; set; }
        [JsonPropertyName("flat")] public string Flat { get; set; }
        [JsonPropertyName("flat_type")] public string FlatType { get; set; }
        [JsonPropertyName("flat_fias_id")] public string FlatFiasId { get; set; }
        [JsonPropertyName("flat_cadnum")] public string FlatCadnum { get; set; }

        [JsonPropertyName("room")] public string Room { get; set; }
        [JsonPropertyName("room_type")] public string RoomType { get; set; }
        [JsonPropertyName("room_fias_id")] public string RoomFiasId { get; set; }

        [JsonPropertyName("fias_id")] public string FiasId { get; set; }
        [JsonPropertyName("fias_level")] public string FiasLevel { get; set; }
        [JsonPropertyName("fias_actuality_state")] public string FiasActualityState { get; set; }
        /// <summary>
        /// With default serializer settings a JSON number cannot bind to a string property, so each
        /// quality code uses the converter to accept numeric, string or boolean tokens alike.
        /// </summary>
        [JsonPropertyName("qc")]
        [JsonConverter(typeof(FlexibleQualityCodeConverter))]
        public string Qc { get; set; }

        [JsonPropertyName("qc_complete")]
        [JsonConverter(typeof(FlexibleQualityCodeConverter))]
        public string QcComplete { get; set; }

        [JsonPropertyName("qc_geo")]
        [JsonConverter(typeof(FlexibleQualityCodeConverter))]
        public string QcGeo { get; set; }

        [JsonPropertyName("qc_house")]
        [JsonConverter(typeof(FlexibleQualityCodeConverter))]
        public string QcHouse { get; set; }

        [JsonPropertyName("qc_flat")]
        [JsonConverter(typeof(FlexibleQualityCodeConverter))]
        public string QcFlat { get; set; }

        [JsonPropertyName("qc_conflict")]
        [JsonConverter(typeof(FlexibleQualityCodeConverter))]
        public string QcConflict { get; set; }
        /// <summary>
        /// Two pairs of coordinates are read from different JSON names; both pairs stay strings,
        /// and neither pair is filled from the other.
        /// </summary>
        [JsonPropertyName("geo_lat")] public string GeoLatitude { get; set; }
        [JsonPropertyName("geo_lon")] public string GeoLongitude { get; set; }
        [JsonPropertyName("latitude")] public string Latitude { get; set; }
        [JsonPropertyName("longitude")] public string Longitude { get; set; }
    }

    /// <summary>
    /// The detail fields arrive under a separate data object and are reached through Data, which
    /// stays null when the JSON has no data key.
    /// </summary>
    internal sealed class DaDataWireNestedAddress
    {
        [JsonPropertyName("value")] public string Value { get; set; }
        [JsonPropertyName("unrestricted_value")] public string UnrestrictedValue { get; set; }
        [JsonPropertyName("data")] public DaDataWireData Data { get; set; }
    }

    /// <summary>
    /// Unlike the nested shape, the detail fields sit at the same level as value, which is why this
    /// type inherits them instead of holding them in a property.
    /// </summary>
    internal sealed class DaDataWireCleanAddress : DaDataWireData
    {
        [JsonPropertyName("value")] public string Value { get; set; }
        [JsonPropertyName("unrestricted_value")] public string UnrestrictedValue { get; set; }
    }

    /// <summary>
    /// Normalises a token of mixed type into text so that callers compare quality codes as strings
    /// whatever JSON type was sent.
    /// </summary>
    internal sealed class FlexibleQualityCodeConverter : JsonConverter<string>
    {
        /// <summary>
        /// With HandleNull set, the serializer passes JSON null to Read and null values to Write
        /// instead of handling them itself.
        /// </summary>
        public override bool HandleNull => true;

        public override string Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Null:
                    return null;
                case JsonTokenType.String:
                    return reader.GetString();
                case JsonTokenType.Number:
                    // An integral number such as 2 becomes "2". A fraction such as 2.5, or a value
                    // outside the long range, falls through to the double path and becomes "2.5".
                    // Invariant culture keeps the decimal separator a dot regardless of the
                    // thread's locale.
                    if (reader.TryGetInt64(out long integer))
                    {
                        return integer.ToString(CultureInfo.InvariantCulture);
                    }
                    return reader.GetDouble().ToString(CultureInfo.InvariantCulture);
                // Booleans become lowercase text matching their JSON spelling, whereas
                // bool.ToString would give "True".
                case JsonTokenType.True:
                    return "true";
                case JsonTokenType.False:
                    return "false";
                // Objects, arrays and any other token are rejected with a JsonException naming the
                // token type, which fails deserialization of the whole record.
                default:
                    throw new JsonException(
                        string.Format("Неожиданный код качества: {0}.", reader.TokenType));
            }
        }

        /// <summary>
        /// Output is always a JSON string or null, so a code that was read from a number or a
        /// boolean is written back as a quoted string rather than as its original token type.
        /// </summary>
        public override void Write(
            Utf8JsonWriter writer,
            string value,
            JsonSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStringValue(value);
            }
        }
    }
}
