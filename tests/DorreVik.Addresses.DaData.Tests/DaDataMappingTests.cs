/*
 * Checks how suggestion data fields become DaDataAddress identifiers and coordinates by passing
 * small JSON fragments through DaDataSuggestClient. The facts cover identifier lookup, coordinate
 * bounds, the level given to the object fias_id and the identifier system chosen by country code.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DorreVik.Addresses.DaData.Clients;
using DorreVik.Addresses.DaData.Model;
using DorreVik.Addresses.Model;
using Xunit;

namespace DorreVik.Addresses.DaData.Tests;

public sealed class DaDataMappingTests
{
    /// <summary>
    /// Wraps the fragment as the data of a single suggestion and asks for one result with
    /// token-only options. Assert.Single then also requires exactly one address back.
    /// </summary>
    private static async Task<DaDataAddress> SuggestOne(string data)
    {
        var handler = new FakeHttpHandler("{\"suggestions\":[{\"value\":\"v\",\"data\":{" + data + "}}]}");
        var result = await new DaDataSuggestClient(new HttpClient(handler), new DaDataOptions("token-1"))
            .SuggestAddressAsync("Москва", 1);
        return Assert.Single(result.Value);
    }

    [Fact]
    public async Task FindIdentifierSelectsByLevelAndSystem()
    {
        var address = await SuggestOne("""
            "stead_fias_id":"44444444-4444-4444-4444-444444444444","stead_cadnum":"50:20:0010101:15",
            "settlement_fias_id":"55555555-5555-5555-5555-555555555555"
            """);

        // Two identifiers share the parcel level. FindIdentifiers returns both, FIAS first and
        // then cadastral, and FindIdentifier without a system returns the first. A level or system
        // with no match gives null or an empty result.
        Assert.Equal(new[] { "44444444-4444-4444-4444-444444444444", "50:20:0010101:15" },
            address.FindIdentifiers(AddressObjectLevel.NonCadastralParcel).Select(identifier => identifier.Value));
        Assert.Equal("44444444-4444-4444-4444-444444444444", address.FindIdentifier(AddressObjectLevel.NonCadastralParcel)!.Value);
        Assert.Equal("50:20:0010101:15",
            address.FindIdentifier(AddressObjectLevel.NonCadastralParcel, AddressIdentifierSystem.UniversalCadastral)!.Value);
        Assert.Null(address.FindIdentifier(AddressObjectLevel.Settlement, AddressIdentifierSystem.UniversalCadastral));
        Assert.Empty(address.FindIdentifiers(AddressObjectLevel.Room));
    }

    /// <summary>
    /// Values outside ±90 and ±180 are dropped, while the bounds themselves are kept. An unparsable
    /// geo_lat leaves latitude null even though "latitude" holds 10, and "longitude" fills in when
    /// geo_lon is absent.
    /// </summary>
    [Theory]
    [InlineData("\"geo_lat\":\"91\",\"geo_lon\":\"-181\"", null, null)]
    [InlineData("\"geo_lat\":\"abc\",\"latitude\":\"10\",\"longitude\":\"-180\"", null, -180.0)]
    [InlineData("\"latitude\":\"-90\",\"longitude\":\"180\"", -90.0, 180.0)]
    public async Task CoordinatesOutsideRangeAreDropped(string data, double? latitude, double? longitude)
    {
        var address = await SuggestOne(data);

        Assert.Equal(latitude, address.Latitude);
        Assert.Equal(longitude, address.Longitude);
    }

    /// <summary>
    /// With fias_level 9, fias_id gets Room when it equals room_fias_id and Chamber when it equals
    /// flat_fias_id. A differing value gives Chamber only when there is a flat id and no room id;
    /// otherwise it gives Unspecified. Level 4 gives InterCity, and 65 or a non-number gives
    /// Unspecified.
    /// </summary>
    [Theory]
    [InlineData("9", "r", "f", "r", AddressObjectLevel.Room)]
    [InlineData("9", "f", "f", "r", AddressObjectLevel.Chamber)]
    [InlineData("9", "x", "f", "r", AddressObjectLevel.Unspecified)]
    [InlineData("9", "x", "f", null, AddressObjectLevel.Chamber)]
    [InlineData("9", "x", null, null, AddressObjectLevel.Unspecified)]
    [InlineData("4", "x", null, null, AddressObjectLevel.InterCity)]
    [InlineData("65", "x", null, null, AddressObjectLevel.Unspecified)]
    [InlineData("дом", "x", null, null, AddressObjectLevel.Unspecified)]
    public async Task FiasLevelSetsLevelOfObjectIdentifier(string level, string fiasId, string? flatId, string? roomId, AddressObjectLevel expected)
    {
        var address = await SuggestOne("\"fias_level\":\"" + level + "\",\"fias_id\":\"" + fiasId + "\""
            + (flatId is null ? "" : ",\"flat_fias_id\":\"" + flatId + "\"")
            + (roomId is null ? "" : ",\"room_fias_id\":\"" + roomId + "\""));

        var identifier = address.Identifiers.Last();
        Assert.Equal((fiasId, expected), (identifier.Value, identifier.Level));
    }

    /// <summary>
    /// Without a country code, street ids are FIAS. " kz " is still recognized despite the spaces
    /// and lower case, and "DE" gives the national extension. The house cadastral number stays
    /// UniversalCadastral in every row.
    /// </summary>
    [Theory]
    [InlineData(null, AddressIdentifierSystem.Fias)]
    [InlineData(" kz ", AddressIdentifierSystem.KladrLegacyOrRelatedCountry)]
    [InlineData("DE", AddressIdentifierSystem.PackageOrNationalExtension)]
    public async Task CountryCodeChoosesIdentifierSystem(string? country, AddressIdentifierSystem expected)
    {
        var address = await SuggestOne("\"street_fias_id\":\"s\",\"house_cadnum\":\"77:01:1\""
            + (country is null ? "" : ",\"country_iso_code\":\"" + country + "\""));

        Assert.Equal(expected, address.FindIdentifier(AddressObjectLevel.Street)!.System);
        Assert.Equal(AddressIdentifierSystem.UniversalCadastral, address.FindIdentifier(AddressObjectLevel.Building)!.System);
    }
}
