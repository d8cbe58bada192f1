// Stand-in for the product service that the app looks scanned codes up on; the real one is a server
// that can't be had here. It hands out tokens, renews an unknown one, and answers a known one with
// the items of products.json (beside it) whose barcode matches, or 404 when none does.
using System.Collections.Concurrent;
using System.Text.Json;

namespace ProductService;

public record Item(string BarCode, string ProductName, decimal UnitPrice);

public static class ProductServer
{
    public static WebApplication Create(string url)
    {
        var items = JsonSerializer.Deserialize<List<Item>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "products.json")), JsonSerializerOptions.Web);
        var tokens = new ConcurrentDictionary<Guid, bool>();
        Guid NewToken()
        {
            var token = Guid.NewGuid();
            tokens[token] = true;
            return token;
        }

        var app = WebApplication.Create();
        app.Urls.Add(url);
        app.MapGet("/api/getProduct/{id}", (string id) => new { token = NewToken() });
        app.MapGet("/api/getProduct/{id}/{token}/{barcode}", (string id, string token, string barcode) =>
        {
            if (!Guid.TryParse(token, out var known) || !tokens.ContainsKey(known))
                return Results.Ok(new { message = "new token", token = NewToken() });
            var found = items.Where(i => i.BarCode == barcode).ToList();
            return found.Count == 0 ? Results.NotFound() : Results.Ok(new { token = known, items = found });
        });
        return app;
    }
}
