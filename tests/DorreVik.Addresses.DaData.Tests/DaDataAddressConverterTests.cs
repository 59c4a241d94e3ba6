/*
 * Checks how DaDataAddressConverter maps an in-memory DaDataAddress into RussianAddress and
 * AddressIdentitySet, then checks the two shown helpers, HousePartTerminology.MatchesEmbeddedLabel
 * and AddressQueryNormalizer.Normalize. Arguments left out of the DaDataAddress constructor are
 * what produce the empty-premise and empty-evidence cases.
 */
using System.Linq;
using DorreVik.Addresses.DaData.Mapping;
using DorreVik.Addresses.DaData.Model;
using DorreVik.Addresses.Model;
using DorreVik.Addresses.Normalization;
using Xunit;

namespace DorreVik.Addresses.DaData.Tests;

public sealed class DaDataAddressConverterTests
{
    private readonly DaDataAddressConverter _converter = new();

    [Fact]
    public void ToLibraryAddressTakesPrefixesHousePartsAndPremise()
    {
        // Region and city prefixes are expected as "г", the text before the bare name in each
        // with-type string. The street prefix comes from streetType ("улица"), not from "ул" in
        // streetWithType. House " 7 " must come back trimmed.
        var flat = _converter.ToLibraryAddress(new DaDataAddress(
            region: "Москва", regionWithType: "г Москва", city: "Москва", cityWithType: "г Москва",
            street: "Тверская", streetWithType: "ул Тверская", streetType: "улица", house: " 7 ", houseType: "д",
            block: "2", blockType: "к", flat: "15", flatType: "кв"));

        Assert.Equal(("г", "Москва"), (flat.RegionPrefix.Value, flat.Region.Value));
        Assert.Equal(("г", "Москва"), (flat.CityPrefix.Value, flat.City.Value));
        Assert.Equal("улица", flat.PlacePrefix.Value);
        Assert.Null(flat.DistrictPrefix.Value);
        Assert.Equal(("7", "д"), (flat.House.Number.Value, flat.House.Type));
        var part = Assert.Single(flat.House.Parts);
        Assert.Equal((HousePartType.Building, "2", "к"), (part.Type, part.Value, part.Label));
        Assert.Equal((PremiseKind.Apartment, "15"), (flat.Premise!.Kind, flat.Premise.Number.Value));

        // When both "стр" and "строение" are given, the part is a Structure labelled with the full
        // form. RoomType "ком" gives PremiseKind.Room, with the number in Premise.Room rather than
        // Number. A bare house gives a null Premise.
        var structure = _converter.ToLibraryAddress(new DaDataAddress(
            house: "3", block: "1", blockType: "стр", blockTypeFull: "строение", room: "4", roomType: "ком"));

        Assert.Equal((HousePartType.Structure, "строение"), (structure.House.Parts[0].Type, structure.House.Parts[0].Label));
        Assert.Equal((PremiseKind.Room, "4"), (structure.Premise!.Kind, structure.Premise.Room.Value));
        Assert.Null(_converter.ToLibraryAddress(new DaDataAddress(house: "3")).Premise);
    }

    [Fact]
    public void ToIdentitySetCarriesReferencesAndQualityEvidence()
    {
        var set = _converter.ToIdentitySet(new DaDataAddress(
            identifiers: new[]
            {
                new DaDataIdentifier(AddressObjectLevel.Building, "h-1", AddressIdentifierSystem.Fias),
                new DaDataIdentifier(AddressObjectLevel.Building, "77:01:1", AddressIdentifierSystem.UniversalCadastral)
            },
            quality: new DaDataQuality(qc: "0", qcGeo: "1")));

        Assert.Equal(new[] { (AddressIdentifierSystem.Fias, "h-1"), (AddressIdentifierSystem.UniversalCadastral, "77:01:1") },
            set.References.Select(reference => (reference.System, reference.Value)));
        Assert.All(set.References, reference => Assert.Equal(AddressObjectLevel.Building, reference.Level));
        var evidence = Assert.Single(set.Evidence);
        Assert.Equal(("qc", AddressObjectLevel.Unspecified), (evidence.Kind, evidence.Level));
        // Quality becomes one evidence item of kind "qc" at Unspecified level, written as
        // key=value; pairs in which the unsupplied qc_complete appears empty. No quality means no
        // evidence.
        Assert.StartsWith("qc=0; qc_complete=; qc_geo=1;", evidence.Value);
        Assert.Empty(_converter.ToIdentitySet(new DaDataAddress()).Evidence);
    }

    /// <summary>
    /// Traced through the shown code, " Корп. " is trimmed, lowercased and loses its one final dot
    /// to give "корп". "СТР." becomes "стр", which is valid only for Structure. Other compares
    /// against an empty array, and null stops at IsNullOrWhiteSpace.
    /// </summary>
    [Theory]
    [InlineData(" Корп. ", HousePartType.Building, true)]
    [InlineData("стр", HousePartType.Building, false)]
    [InlineData("СТР.", HousePartType.Structure, true)]
    [InlineData("лит", HousePartType.Structure, false)]
    [InlineData("к", HousePartType.Other, false)]
    [InlineData(null, HousePartType.Building, false)]
    public void MatchesEmbeddedLabelKnowsLibraryLabels(string? label, HousePartType type, bool expected)
    {
        Assert.Equal(expected, HousePartTerminology.MatchesEmbeddedLabel(label, type));
    }

    /// <summary>
    /// Each inner whitespace run becomes one space. Leading runs vanish because pendingSpace is set
    /// only once the builder is non-empty. Trailing runs vanish because a pending space is written
    /// only before the next character, so an all-whitespace query gives "".
    /// </summary>
    [Theory]
    [InlineData("Москва  \t Тверская\r\n7", "Москва Тверская 7")]
    [InlineData(" \n Москва \t", "Москва")]
    [InlineData(" \t ", "")]
    public void NormalizerFoldsWhiteSpace(string query, string expected)
    {
        Assert.Equal(expected, new AddressQueryNormalizer().Normalize(query));
    }
}
