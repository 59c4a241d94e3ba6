// Стенд вместо HTTP-сервиса DaData (stand-in): не сервис DaData и не его база адресов.
// Обслуживает три операции источника на 127.0.0.1 по записям addresses.json, чтобы код библиотеки
// и пример работали на этой машине. Маркер и секрет берутся из DADATA_TOKEN и DADATA_SECRET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace DorreVik.Addresses.DaData.StandIn;

/// <summary>
/// Стенд HTTP-сервиса DaData.
/// </summary>
internal static class Program
{
    private static JsonArray _records = new();

    private static int Main(string[] args)
    {
        if (args.Length != 1 || !int.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("Использование: DaDataStandIn <порт>");
            return 2;
        }

        _records = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "addresses.json")))!.AsArray();
        using var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Стенд DaData слушает http://127.0.0.1:" + port + "/");
        while (true)
        {
            var context = listener.GetContext();
            (int Status, JsonNode? Answer) reply;
            try
            {
                reply = Handle(context.Request);
            }
            catch (Exception)
            {
                // Тело не разобрано как JSON или не имеет вида, который ждёт операция.
                reply = (400, null);
            }

            var (status, answer) = reply;
            var bytes = Encoding.UTF8.GetBytes(answer?.ToJsonString() ?? string.Empty);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Проверяет доступ и тело запроса и выполняет операцию по окончанию пути.
    /// </summary>
    private static (int, JsonNode?) Handle(HttpListenerRequest request)
    {
        var token = Environment.GetEnvironmentVariable("DADATA_TOKEN");
        if (string.IsNullOrEmpty(token) || request.Headers["Authorization"] != "Token " + token)
        {
            return (401, null);
        }

        var path = request.Url!.AbsolutePath;
        var clean = path.EndsWith("/api/v1/clean/address", StringComparison.Ordinal);
        if (!clean && !path.EndsWith("/suggest/address", StringComparison.Ordinal)
            && !path.EndsWith("/findById/address", StringComparison.Ordinal))
        {
            return (404, null);
        }

        var secret = Environment.GetEnvironmentVariable("DADATA_SECRET");
        if (clean && (string.IsNullOrEmpty(secret) || request.Headers["X-Secret"] != secret))
        {
            return (403, null);
        }

        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var body = JsonNode.Parse(reader.ReadToEnd());
        if (clean)
        {
            return (200, new JsonArray(body!.AsArray().Select(input => Clean((string)input!)).ToArray()));
        }

        var query = (string)body!["query"]!;
        // Suggestions are the file records whose value contains every query word as a
        // case-insensitive substring, in file order, whereas the DaData service searches its own
        // address database.
        var found = path.EndsWith("/findById/address", StringComparison.Ordinal)
            ? _records.Where(record => (string?)record!["data"]!["fias_id"] == query)
            : _records.Where(record => Words(query).All(word =>
                ((string)record!["value"]!).Contains(word, StringComparison.OrdinalIgnoreCase)))
                .Take((int?)body["count"] ?? 10);
        return (200, new JsonObject { ["suggestions"] = new JsonArray(found.Select(record => record!.DeepClone()).ToArray()) });
    }

    /// <summary>
    /// Стандартизирует строку: берёт запись с наибольшим числом общих слов.
    /// </summary>
    private static JsonNode Clean(string input)
    {
        var words = Words(input);
        // Cleaning picks the file record that shares the most words with the input and reports
        // leftover words as unparsed parts, whereas the DaData service parses the address against
        // its own database.
        var best = _records
            .Select(record => (record: record!, recordWords: Words((string)record!["unrestricted_value"]!)))
            .Select(pair => (pair.record, left: words.Where(word => !pair.recordWords.Contains(word)).ToList()))
            .OrderBy(pair => pair.left.Count)
            .First();
        if (best.left.Count == words.Count)
        {
            return new JsonObject { ["source"] = input, ["result"] = null, ["qc"] = 2 };
        }

        var answer = best.record["data"]!.DeepClone().AsObject();
        answer["source"] = input;
        answer["result"] = (string)best.record["value"]!;
        answer["qc"] = best.left.Count == 0 ? 0 : 1;
        if (best.left.Count > 0)
        {
            answer["unparsed_parts"] = string.Join(", ", best.left);
        }

        return answer;
    }

    /// <summary>
    /// Делит строку на слова из букв и цифр в нижнем регистре.
    /// </summary>
    private static List<string> Words(string text) =>
        text.ToLowerInvariant()
            .Split(text.Where(character => !char.IsLetterOrDigit(character)).Distinct().ToArray(),
                StringSplitOptions.RemoveEmptyEntries)
            .ToList();
}
