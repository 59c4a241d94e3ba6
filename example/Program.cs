/*
 * Command-line client in which the first argument picks suggest, clean or find, the second carries
 * the text or identifier, and an optional third sets the suggestion count. Main builds
 * DaDataOptions from environment variables and runs the chosen client over one shared HttpClient.
 * A find result is wrapped by Single into a one-item list, so all three operations print through
 * the same loop. Print converts each address with one DaDataAddressConverter into the library
 * address and identity set, then writes its parts, building, premise, references and evidence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DorreVik.Addresses.DaData.Clients;
using DorreVik.Addresses.DaData.Mapping;
using DorreVik.Addresses.DaData.Model;
using DorreVik.Addresses.DaData.Source;
using DorreVik.Addresses.Model;

namespace DorreVik.Addresses.DaData.Example;

/// <summary>
/// Пример вызывающей стороны: выполняет операцию DaData и печатает адреса в форматах библиотеки.
/// </summary>
internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        // An unknown verb or a missing second argument ends with exit code 2 before any request is
        // sent; arguments beyond those used are ignored.
        if (args.Length < 2 || args[0] is not ("suggest" or "clean" or "find"))
        {
            Console.Error.WriteLine("Использование: suggest <текст> [число] | clean <текст> | find <идентификатор>");
            return 2;
        }

        // A missing token becomes an empty string, while the other variables stay null when unset;
        // the fourth argument is always null here.
        var options = new DaDataOptions(
            Environment.GetEnvironmentVariable("DADATA_TOKEN") ?? string.Empty,
            Environment.GetEnvironmentVariable("DADATA_SUGGEST_URL"),
            Environment.GetEnvironmentVariable("DADATA_SECRET"),
            null,
            Environment.GetEnvironmentVariable("DADATA_CLEAN_URL"));
        using var http = new HttpClient();
        // Without a third argument, suggest asks for 10 results; a non-numeric count makes
        // int.Parse throw, outside the usage check. Clean sends the text as a one-element array.
        var result = args[0] switch
        {
            "suggest" => await new DaDataSuggestClient(http, options)
                .SuggestAddressAsync(args[1], args.Length > 2 ? int.Parse(args[2]) : 10),
            "clean" => await new DaDataCleanClient(http, options).CleanAddressAsync(new[] { args[1] }),
            _ => Single(await new DaDataFindByIdClient(http, options).FindByIdAsync(args[1]))
        };

        // On failure the status and message are printed with exit code 1, so exit code 0 means
        // every returned address was printed.
        if (!result.IsSuccess)
        {
            Console.WriteLine(result.Status + ": " + result.ErrorMessage);
            return 1;
        }

        var converter = new DaDataAddressConverter();
        foreach (var address in result.Value)
        {
            Print(address, converter);
        }

        return 0;
    }

    /// <summary>
    /// Приводит результат поиска по идентификатору к списку адресов.
    /// </summary>
    private static DaDataSourceResult<IReadOnlyList<DaDataAddress>> Single(DaDataSourceResult<DaDataAddress> found) =>
        found.IsSuccess
            ? DaDataSourceResult<IReadOnlyList<DaDataAddress>>.Success(new[] { found.Value }, found.ObservedAt)
            : DaDataSourceResult<IReadOnlyList<DaDataAddress>>.Failure(found.Status, found.ErrorMessage, found.ObservedAt);

    /// <summary>
    /// Печатает адрес, его форматно-нейтральный вид и комплект ссылок.
    /// </summary>
    private static void Print(DaDataAddress address, DaDataAddressConverter converter)
    {
        // Falls back from Value to Result to a fixed text, so an address with neither still gets a
        // heading line.
        Console.WriteLine(address.Value ?? address.Result ?? "(адрес не найден)");
        var library = converter.ToLibraryAddress(address);
        Part("регион", library.RegionPrefix, library.Region);
        Part("район", library.DistrictPrefix, library.District);
        Part("город", library.CityPrefix, library.City);
        Part("населённый пункт", library.LocalityPrefix, library.Locality);
        Part("улица", library.PlacePrefix, library.Place);
        // The building line appears when there is a number or at least one part; a null type or
        // label concatenates as an empty string.
        if (library.House.Number.Value is not null || library.House.Parts.Count > 0)
        {
            Console.WriteLine("  здание: " + library.House.Type + " " + library.House.Number.Value
                + string.Concat(library.House.Parts.Select(part => ", " + part.Type + " " + part.Label + " " + part.Value)));
        }

        if (library.Premise is not null)
        {
            Console.WriteLine("  помещение: " + library.Premise.Kind + " " + library.Premise.Number.Value
                + (library.Premise.Room.Value is null ? string.Empty : ", комната " + library.Premise.Room.Value));
        }

        var identities = converter.ToIdentitySet(address);
        foreach (var reference in identities.References)
        {
            Console.WriteLine("  ссылка: " + reference.System + " " + reference.Level + " " + reference.Value);
        }

        foreach (var evidence in identities.Evidence)
        {
            Console.WriteLine("  сведение " + evidence.Kind + ": " + evidence.Value);
        }
    }

    /// <summary>
    /// Печатает часть адреса с типом, если она задана.
    /// </summary>
    private static void Part(string name, AddressComponent<string> prefix, AddressComponent<string> value)
    {
        // Only the value decides whether the line is printed; a null prefix leaves a double space
        // before the value.
        if (value.Value is not null)
        {
            Console.WriteLine("  " + name + ": " + prefix.Value + " " + value.Value);
        }
    }
}
