/*
 * Runs the three DaData clients against an HttpClient whose handler returns a given body and
 * status and is read back through Request and RequestBody. Each test can then check both the
 * outgoing URL, headers and JSON body and the parsed DaDataSourceResult. The facts cover
 * successful mapping, HTTP status translation, input checks that reject a call before any request,
 * and bodies that cannot be used.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DorreVik.Addresses.DaData.Clients;
using DorreVik.Addresses.DaData.Model;
using DorreVik.Addresses.DaData.Source;
using DorreVik.Addresses.Model;
using Xunit;

namespace DorreVik.Addresses.DaData.Tests;

public sealed class DaDataClientTests
{
    /// <summary>
    /// A suggestion in nested form has display strings at the top level and a data object. Every
    /// field in that object, including the coordinates and fias_level, is a JSON string that the
    /// client must parse.
    /// </summary>
    private const string MoscowFlat = """
        {"value":"г Москва, ул Тверская, д 7 к 2, кв 15","unrestricted_value":"101000, г Москва, ул Тверская, д 7 к 2, кв 15",
         "data":{"region":"Москва","region_with_type":"г Москва","region_fias_id":"0c5b2444-70a0-4932-980c-b4dc0d3f02b5",
          "city":"Москва","city_with_type":"г Москва","city_fias_id":"0c5b2444-70a0-4932-980c-b4dc0d3f02b5",
          "street":"Тверская","street_with_type":"ул Тверская","street_fias_id":"11111111-1111-1111-1111-111111111111",
          "house":"7","house_type":"д","house_fias_id":"22222222-2222-2222-2222-222222222222","block":"2","block_type":"к",
          "flat":"15","flat_type":"кв","flat_fias_id":"33333333-3333-3333-3333-333333333333",
          "fias_id":"33333333-3333-3333-3333-333333333333","fias_level":"9","qc_geo":"0",
          "geo_lat":"55.7576","geo_lon":"37.6137"}}
        """;

    /// <summary>
    /// The asserts show what each argument does. The first is sent as "Token &lt;value&gt;"
    /// authorization and the second is the base for the suggest and findById URLs. The third goes
    /// into the X-Secret header and the fifth is the base for the clean URL.
    /// </summary>
    private static readonly DaDataOptions Options = new("token-1", "http://dadata.test/rs/", "secret-1", null, "http://cleaner.test");

    [Fact]
    public async Task SuggestSendsNormalizedQueryAndMapsSuggestion()
    {
        var handler = new FakeHttpHandler("{\"suggestions\":[" + MoscowFlat + "]}");
        var client = new DaDataSuggestClient(new HttpClient(handler), Options);

        var result = await client.SuggestAddressAsync("  Москва\t Тверская\n ", 5);

        Assert.Equal(DaDataSourceStatus.Success, result.Status);
        Assert.Equal("http://dadata.test/rs/suggest/address", handler.Request!.RequestUri!.ToString());
        Assert.Equal("Token token-1", handler.Request.Headers.Authorization!.ToString());
        // The body shows the query folded by the normalizer's rules to "Москва Тверская", with
        // count 5 as a JSON number.
        Assert.Equal("{\"query\":\"Москва Тверская\",\"count\":5}", handler.RequestBody);
        var address = Assert.Single(result.Value);
        Assert.Equal("г Москва, ул Тверская, д 7 к 2, кв 15", address.Value);
        Assert.Equal("ул Тверская", address.StreetWithType);
        Assert.Equal(("2", "к", "15"), (address.Block, address.BlockType, address.Flat));
        Assert.Equal((55.7576, 37.6137), (address.Latitude!.Value, address.Longitude!.Value));
        Assert.Equal(9, address.FiasLevel);
        Assert.Equal("0", address.Quality.QcGeo);
        Assert.Equal("22222222-2222-2222-2222-222222222222", address.FindIdentifier(AddressObjectLevel.Building)!.Value);
        // The object-level fias_id is the last identifier. Fias_level 9 gives it Chamber, while
        // RawLevel keeps the source's 9.
        Assert.Equal((AddressObjectLevel.Chamber, 9), (address.Identifiers.Last().Level, address.Identifiers.Last().RawLevel));
    }

    [Fact]
    public async Task CleanSendsArrayWithSecretAndMapsTopLevelFields()
    {
        var handler = new FakeHttpHandler("""
            [{"source":"мск тверская 7","result":"г Москва, ул Тверская, д 7","city":"Москва","city_type":"г",
              "street":"Тверская","house":"7","qc":0,"qc_house":2}]
            """);
        var client = new DaDataCleanClient(new HttpClient(handler), Options);

        var result = await client.CleanAddressAsync(new[] { "мск тверская 7" });

        Assert.Equal("http://cleaner.test/api/v1/clean/address", handler.Request!.RequestUri!.ToString());
        Assert.Equal("secret-1", handler.Request.Headers.GetValues("X-Secret").Single());
        // Clean sends a bare JSON array of its inputs. Its reply is a top-level array with no data
        // wrapper, and the numeric qc fields in it surface as strings.
        Assert.Equal("[\"мск тверская 7\"]", handler.RequestBody);
        var address = Assert.Single(result.Value);
        Assert.Equal(("мск тверская 7", "г Москва, ул Тверская, д 7"), (address.Source, address.Result));
        Assert.Equal(("г", "7"), (address.CityType, address.House));
        Assert.Equal(("0", "2"), (address.Quality.Qc, address.Quality.QcHouse));
    }

    [Fact]
    public async Task FindByIdMapsFoundRecordAndReportsEmptyListAsNotFound()
    {
        var found = new FakeHttpHandler("{\"suggestions\":[" + MoscowFlat + "]}");
        var result = await new DaDataFindByIdClient(new HttpClient(found), Options)
            .FindByIdAsync(" 33333333-3333-3333-3333-333333333333 ");

        Assert.Equal("http://dadata.test/rs/findById/address", found.Request!.RequestUri!.ToString());
        // The identifier is trimmed before it is sent.
        Assert.Equal("{\"query\":\"33333333-3333-3333-3333-333333333333\"}", found.RequestBody);
        Assert.Equal("15", result.Value.Flat);

        var empty = await new DaDataFindByIdClient(new HttpClient(new FakeHttpHandler("{\"suggestions\":[]}")), Options)
            .FindByIdAsync("unknown");
        // An empty suggestions list is not an error body; it becomes NotFound with a null Value.
        Assert.Equal(DaDataSourceStatus.NotFound, empty.Status);
        Assert.Null(empty.Value);
    }

    /// <summary>
    /// Each status code maps to its own DaDataSourceStatus, with 400 falling under InvalidResponse.
    /// The numeric code, for example "429", must appear in ErrorMessage.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.Unauthorized, DaDataSourceStatus.Unauthorized)]
    [InlineData(HttpStatusCode.NotFound, DaDataSourceStatus.NotFound)]
    [InlineData(HttpStatusCode.TooManyRequests, DaDataSourceStatus.RateLimited)]
    [InlineData(HttpStatusCode.ServiceUnavailable, DaDataSourceStatus.Unavailable)]
    [InlineData(HttpStatusCode.BadRequest, DaDataSourceStatus.InvalidResponse)]
    public async Task HttpCodesMapToStatuses(HttpStatusCode code, DaDataSourceStatus expected)
    {
        var client = new DaDataSuggestClient(new HttpClient(new FakeHttpHandler("{}", code)), Options);

        var result = await client.SuggestAddressAsync("Москва", 5);

        Assert.Equal(expected, result.Status);
        Assert.Contains(((int)code).ToString(), result.ErrorMessage);
    }

    [Fact]
    public async Task ChecksAnswerBeforeAnyRequest()
    {
        var handler = new FakeHttpHandler("{}");
        var http = new HttpClient(handler);
        var suggest = new DaDataSuggestClient(http, Options);
        var clean = new DaDataCleanClient(http, Options);

        // All of these are rejected with no request reaching the handler, as the final null
        // Request confirms. They are count 0 or 21 (while 1 and 5 pass elsewhere), a query that
        // folds to the two letters "мк", clean with token-only options (Unauthorized), clean with
        // zero or two inputs, and a blank identifier.
        Assert.Equal(DaDataSourceStatus.InvalidRequest, (await suggest.SuggestAddressAsync("Москва", 0)).Status);
        Assert.Equal(DaDataSourceStatus.InvalidRequest, (await suggest.SuggestAddressAsync("Москва", 21)).Status);
        Assert.Equal(DaDataSourceStatus.InvalidRequest, (await suggest.SuggestAddressAsync(" мк\t", 5)).Status);
        Assert.Equal(DaDataSourceStatus.Unauthorized,
            (await new DaDataCleanClient(http, new DaDataOptions("token-1")).CleanAddressAsync(new[] { "Москва" })).Status);
        Assert.Equal(DaDataSourceStatus.InvalidRequest, (await clean.CleanAddressAsync(new string[0])).Status);
        Assert.Equal(DaDataSourceStatus.InvalidRequest, (await clean.CleanAddressAsync(new[] { "Москва", "Тверь" })).Status);
        Assert.Equal(DaDataSourceStatus.InvalidRequest,
            (await new DaDataFindByIdClient(http, Options).FindByIdAsync("  ")).Status);
        Assert.Null(handler.Request);
    }

    /// <summary>
    /// Truncated JSON and an object without suggestions count as InvalidResponse. A whitespace body
    /// counts as Incomplete and a null body from the handler as Unavailable; every case must carry
    /// an ErrorMessage.
    /// </summary>
    [Theory]
    [InlineData("{\"suggestions\":", DaDataSourceStatus.InvalidResponse)]
    [InlineData("{}", DaDataSourceStatus.InvalidResponse)]
    [InlineData("  ", DaDataSourceStatus.Incomplete)]
    [InlineData(null, DaDataSourceStatus.Unavailable)]
    public async Task UnusableAnswersGiveFailureStatuses(string? body, DaDataSourceStatus expected)
    {
        var client = new DaDataSuggestClient(new HttpClient(new FakeHttpHandler(body)), Options);

        var result = await client.SuggestAddressAsync("Москва", 5);

        Assert.Equal(expected, result.Status);
        Assert.NotNull(result.ErrorMessage);
    }
}
