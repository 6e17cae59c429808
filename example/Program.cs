// The host's part: an in-memory SQLite database, the cache, the layer's registration, then each job
// once, every call in its own DI scope as a web request would be.
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Cache;
using GALREVAN.OrderService.DB;
using GALREVAN.ShipmentService.Business;
using GALREVAN.ShipmentService.Business.Models;
using GALREVAN.ShipmentService.Entities;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// A SQLite in-memory database lives only while a connection to it stays open, so this one
// connection is opened first and handed to every context; it is disposed only when the program
// ends.
using var connection = new SqliteConnection("DataSource=:memory:");
connection.Open();
// Every context resolved below shares that open connection, while the cache is a singleton that
// outlives the per-call scopes.
await using var provider = new ServiceCollection()
    .AddDbContext<OrderServiceDbContext>(options => options.UseSqlite(connection))
    .AddSingleton<ICacheService, MemoryCacheService>()
    .RegisterShippingServiceComponents(new ConfigurationBuilder().Build())
    .BuildServiceProvider();

// Gives each job a fresh scope, so its context and service are new and nothing tracked by one call
// carries into the next; awaiting inside the scope keeps it alive until the job finishes.
async Task<T> Call<T>(Func<IShippingMethodService, Task<T>> job)
{
    await using var scope = provider.CreateAsyncScope();
    return await job(scope.ServiceProvider.GetRequiredService<IShippingMethodService>());
}

// The tables are built from the context's model before any job runs.
await using (var scope = provider.CreateAsyncScope())
{
    scope.ServiceProvider.GetRequiredService<OrderServiceDbContext>().Database.EnsureCreated();
}

var applicationId = Guid.NewGuid();
var actor = new RequestUser { UserId = Guid.NewGuid() };
void Print(string job, IEnumerable<ShippingMethodEntity> methods) =>
    Console.WriteLine($"{job}: {string.Join(", ", methods.Select(m => $"{m.Name} ({m.BasePrice} {m.Currency})"))}");

// The list keeps the saved rows in order so they can be picked by index below; Pickup sets no
// BasePrice and prints as 0.
var saved = (await Call(service => service.SaveAsync(applicationId, new[]
{
    new ShippingMethodEntity { Name = "Standard", Description = "Three to five days", Currency = "VND", BasePrice = 20000 },
    new ShippingMethodEntity { Name = "Giao hàng nhanh", Description = "Express, next day", Currency = "VND", BasePrice = 45000 },
    new ShippingMethodEntity { Name = "Pickup", Description = "Collect at the store", Currency = "VND" }
}, actor))).ToList();
Print("Saved", saved);

var query = new ShippingMethodQueryModel();
var page = await Call(service => service.GetAllAsync(applicationId, query));
Print($"Page {page.CurrentPage} of size {page.PageSize}, {page.TotalCount} in all, newest first", page.Items);
Print("Listed by free text \"express\"",
    await Call(service => service.ListAllAsync(applicationId, new ShippingMethodQueryModel { FullTextSearch = "express" })));

var found = await Call(service => service.FindAsync(applicationId, saved[0].Id));
Console.WriteLine($"Found: {found?.Name}");
// The row was just saved, so the lookup is not null here, and saving it again with its Id set
// updates that row rather than adding one.
found!.BasePrice = 25000;
await Call(service => service.SaveAsync(applicationId, found, actor));
found = await Call(service => service.FindAsync(applicationId, saved[0].Id));
Console.WriteLine($"Updated, found again: {found?.Name} ({found?.BasePrice} {found?.Currency})");

var deleted = await Call(service => service.DeleteAsync(applicationId, saved[2].Id, actor));
Console.WriteLine($"Deleted: {deleted.Name}, IsDeleted = {deleted.IsDeleted}");
try
{
    await Call(service => service.DeleteAsync(applicationId, Guid.NewGuid(), actor));
}
catch (ArgumentException exception)
{
    Console.WriteLine($"Deleting an unknown id: {exception.Message}");
}

Print("Deleted in bulk",
    await Call(service => service.DeleteAsync(applicationId, new[] { saved[0].Id, saved[1].Id, Guid.NewGuid() }, actor)));
// Every row has now been deleted and reads leave soft-deleted rows out, so the count printed is 0.
Console.WriteLine($"Left: {(await Call(service => service.GetAllAsync(applicationId, new ShippingMethodQueryModel()))).TotalCount}");
