/*
 * Runs the shipping method service end to end on a SQLite in-memory database, built with the same
 * registration the host uses. The constructor opens one connection, builds the provider and
 * creates the schema. xUnit makes a new instance for each test, so every test starts with an empty
 * database and a cache of its own. Each service call goes through Call in a new scope, and the
 * Save and Names helpers wrap the bulk save and the paged read. Two application ids let tests
 * check that rows of one application stay hidden from the other.
 */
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
using Xunit;

namespace GALREVAN.ShipmentService.Business.Tests;

/// <summary>
/// Builds the services as a host does, on an in-memory SQLite database, and runs every call in a
/// scope of its own.
/// </summary>
public class ShippingMethodServiceTests : IDisposable
{
    /// <summary>
    /// Stays open from the constructor until Dispose, since an in-memory SQLite database vanishes
    /// once its connection closes.
    /// </summary>
    private readonly SqliteConnection _connection = new("DataSource=:memory:");
    private readonly ServiceProvider _provider;
    private readonly Guid _applicationId = Guid.NewGuid();
    private readonly Guid _otherApplicationId = Guid.NewGuid();
    private readonly RequestUser _actor = new() { UserId = Guid.NewGuid() };

    public ShippingMethodServiceTests()
    {
        _connection.Open();
        _provider = new ServiceCollection()
            .AddDbContext<OrderServiceDbContext>(options => options.UseSqlite(_connection))
            .AddSingleton<ICacheService, MemoryCacheService>()
            .RegisterShippingServiceComponents(new ConfigurationBuilder().Build())
            .BuildServiceProvider();
        // The schema must exist before any test call; this scope only disposes the context that
        // created it.
        using var scope = _provider.CreateScope();
        scope.ServiceProvider.GetRequiredService<OrderServiceDbContext>().Database.EnsureCreated();
    }

    /// <summary>
    /// The provider is disposed before the connection its contexts use, and closing the connection
    /// last drops the whole database.
    /// </summary>
    public void Dispose()
    {
        _provider.Dispose();
        _connection.Dispose();
    }

    /// <summary>
    /// The service and its context live only for this job, and awaiting inside the scope keeps it
    /// alive until the result is in.
    /// </summary>
    private async Task<T> Call<T>(Func<IShippingMethodService, Task<T>> job)
    {
        await using var scope = _provider.CreateAsyncScope();
        return await job(scope.ServiceProvider.GetRequiredService<IShippingMethodService>());
    }

    /// <summary>
    /// Sends every method in one bulk save and copies the result into a list, so tests can pick
    /// saved rows by index.
    /// </summary>
    private async Task<List<ShippingMethodEntity>> Save(Guid applicationId, params ShippingMethodEntity[] methods)
    {
        return (await Call(service => service.SaveAsync(applicationId, methods, _actor))).ToList();
    }

    /// <summary>
    /// Returns the names on the one page the query asks for, in the service's order; applicationId
    /// defaults to the test's own application.
    /// </summary>
    private async Task<List<string>> Names(ShippingMethodQueryModel query, Guid? applicationId = null)
    {
        var page = await Call(service => service.GetAllAsync(applicationId ?? _applicationId, query));
        return page.Items.Select(m => m.Name).ToList();
    }

    [Fact]
    public void Registration_ResolvesTheServiceWithRepositoryContextAndCache()
    {
        using var scope = _provider.CreateScope();
        Assert.IsType<ShippingMethodService>(scope.ServiceProvider.GetRequiredService<IShippingMethodService>());
    }

    [Fact]
    public async Task GetAllAsync_WritesBackDefaultsAndSortsNewestFirst()
    {
        // Saved in two separate calls, Older first, so a newest-first order must put Newer ahead.
        await Save(_applicationId, new ShippingMethodEntity { Name = "Older" });
        await Save(_applicationId, new ShippingMethodEntity { Name = "Newer" });
        var query = new ShippingMethodQueryModel();

        var page = await Call(service => service.GetAllAsync(_applicationId, query));

        // GetAllAsync is expected to write its defaults, page size 20 and page 1, back into the
        // query it was given.
        Assert.Equal((20, 1), (query.PageSize, query.CurrentPage));
        Assert.Equal(2, page.TotalCount);
        Assert.Equal(new[] { "Newer", "Older" }, page.Items.Select(m => m.Name));
    }

    [Fact]
    public async Task GetAllAsync_PagesByAnotherSortThroughThePagingHelper()
    {
        await Save(_applicationId, new ShippingMethodEntity { Name = "B" }, new ShippingMethodEntity { Name = "C" },
            new ShippingMethodEntity { Name = "A" });

        // Sort "Name" orders A, B, C and page 1 of size 2 holds A and B; with "-Name" the order is
        // C, B, A, and page 2 skips (2 - 1) * 2 = 2 rows, leaving only A.
        Assert.Equal(new[] { "A", "B" }, await Names(new ShippingMethodQueryModel { Sort = "Name", PageSize = 2 }));
        Assert.Equal(new[] { "A" },
            await Names(new ShippingMethodQueryModel { Sort = "-Name", PageSize = 2, CurrentPage = 2 }));
    }

    [Fact]
    public async Task ListAllAsync_ReturnsEveryMatchUnpaged()
    {
        // Twenty-one rows match "Method", one more than the default page size of 20, so a count of
        // 21 shows the list is not paged, while Pickup checks that the name filter still applies.
        await Save(_applicationId, Enumerable.Range(1, 21)
            .Select(i => new ShippingMethodEntity { Name = $"Method {i}" })
            .Append(new ShippingMethodEntity { Name = "Pickup" }).ToArray());

        var listed = await Call(service =>
            service.ListAllAsync(_applicationId, new ShippingMethodQueryModel { Name = "Method" }));

        Assert.Equal(21, listed.Count());
    }

    [Fact]
    public async Task Filters_MatchNameWithOrWithoutMarksFreeTextAndAnyListedText()
    {
        await Save(_applicationId,
            new ShippingMethodEntity { Name = "Giao hàng nhanh", Description = "Next day" },
            new ShippingMethodEntity { Name = "Giao hang tiet kiem", ShipmentImplementationClassName = "SlowShipper" },
            new ShippingMethodEntity { Name = "Standard", LanguageId = "en" });

        Assert.Equal(new[] { "Giao hàng nhanh" }, await Names(new ShippingMethodQueryModel { Name = "Giao hàng nhanh" }));
        // "hàng" matches both the marked and the unmarked spelling; names are sorted ordinally
        // before comparing, and "hang" comes first because 'a' sorts below 'à'.
        Assert.Equal(new[] { "Giao hang tiet kiem", "Giao hàng nhanh" },
            (await Names(new ShippingMethodQueryModel { Name = "hàng" })).Order(StringComparer.Ordinal));
        Assert.Equal(new[] { "Standard" }, await Names(new ShippingMethodQueryModel { Name = "Standard" }));
        Assert.Empty(await Names(new ShippingMethodQueryModel { Name = "Express" }));
        Assert.Equal(new[] { "Giao hàng nhanh" }, await Names(new ShippingMethodQueryModel { FullTextSearch = "NEXT" }));
        // "slowshipper" finds a row by its implementation class name and "en" by its language id,
        // both regardless of case; a row matching any one entry is kept.
        Assert.Equal(new[] { "Giao hang tiet kiem", "Standard" },
            (await Names(new ShippingMethodQueryModel { ListTextSearch = new() { "slowshipper", "en" } })).Order());
    }

    [Fact]
    public async Task Reads_LeaveOutOtherApplicationsAndSoftDeletedRows()
    {
        var saved = await Save(_applicationId, new ShippingMethodEntity { Name = "Mine" },
            new ShippingMethodEntity { Name = "Deleted" });
        await Save(_otherApplicationId, new ShippingMethodEntity { Name = "Theirs" });
        // One row is soft-deleted and another belongs to the other application; both must stay out
        // of the paged and the unpaged read.
        await Call(service => service.DeleteAsync(_applicationId, saved[1].Id, _actor));

        Assert.Equal(new[] { "Mine" }, await Names(new ShippingMethodQueryModel()));
        Assert.Equal(new[] { "Mine" }, (await Call(service =>
            service.ListAllAsync(_applicationId, new ShippingMethodQueryModel()))).Select(m => m.Name));
    }

    [Fact]
    public async Task FindAsync_ReturnsTheRowAndNullForAnotherApplication()
    {
        var id = (await Save(_applicationId, new ShippingMethodEntity { Name = "Standard" }))[0].Id;

        Assert.Equal("Standard", (await Call(service => service.FindAsync(_applicationId, id)))?.Name);
        // The id exists, but under another application, so this lookup must come back null.
        Assert.Null(await Call(service => service.FindAsync(_otherApplicationId, id)));
    }

    [Fact]
    public async Task FindAsync_AnotherApplicationsEarlierLookupDoesNotHideTheRow()
    {
        var id = (await Save(_applicationId, new ShippingMethodEntity { Name = "Standard" }))[0].Id;

        // The other application's miss comes first, so a result remembered from it must not answer
        // the owning application's lookup.
        Assert.Null(await Call(service => service.FindAsync(_otherApplicationId, id)));
        Assert.Equal("Standard", (await Call(service => service.FindAsync(_applicationId, id)))?.Name);
    }

    [Fact]
    public async Task SaveAsync_InsertsWithStampsAndUpdatesListedFieldsOnly()
    {
        var created = (await Save(_applicationId, new ShippingMethodEntity { Name = "Old" }))[0];
        Assert.NotEqual(Guid.Empty, created.Id);
        Assert.Equal((_applicationId, _actor.UserId), (created.ApplicationId, created.CreatedByUserId));
        // Looking the row up before the update lets the later lookup check that the update is not
        // hidden by a value read earlier.
        await Call(service => service.FindAsync(_applicationId, created.Id));

        var editor = new RequestUser { UserId = Guid.NewGuid() };
        // The update carries another ApplicationId and its own creator; the stored application,
        // creator and creation date must survive while the name and last editor change.
        await Call(service => service.SaveAsync(_applicationId, new ShippingMethodEntity
        {
            Id = created.Id, Name = "New", ApplicationId = _otherApplicationId, CreatedByUserId = editor.UserId
        }, editor));

        var found = await Call(service => service.FindAsync(_applicationId, created.Id));
        Assert.Equal(("New", _applicationId), (found?.Name, found?.ApplicationId));
        Assert.Equal((_actor.UserId, created.CreatedOnDate), (found?.CreatedByUserId, found?.CreatedOnDate));
        Assert.Equal(editor.UserId, found?.LastModifiedByUserId);
    }

    [Fact]
    public async Task DeleteAsync_SoftDeletesWithStampsAndThrowsForAnUnknownId()
    {
        var id = (await Save(_applicationId, new ShippingMethodEntity { Name = "Standard" }))[0].Id;
        var editor = new RequestUser { UserId = Guid.NewGuid() };

        await Call(service => service.DeleteAsync(_applicationId, id, editor));

        // A soft-deleted row can still be found by id, now flagged and stamped with the deleting
        // user.
        var found = await Call(service => service.FindAsync(_applicationId, id));
        Assert.Equal((true, editor.UserId), (found?.IsDeleted, found?.LastModifiedByUserId));
        // An id that was never saved makes DeleteAsync throw an ArgumentException with the message
        // ShippingMethodNotFound.
        var error = await Assert.ThrowsAsync<ArgumentException>(() =>
            Call(service => service.DeleteAsync(_applicationId, Guid.NewGuid(), editor)));
        Assert.Equal("ShippingMethodNotFound", error.Message);
    }

    [Fact]
    public async Task DeleteAsync_ManyMarksThisApplicationsRowsAndSkipsTheRest()
    {
        var mine = await Save(_applicationId, new ShippingMethodEntity { Name = "A" }, new ShippingMethodEntity { Name = "B" });
        var theirs = (await Save(_otherApplicationId, new ShippingMethodEntity { Name = "Theirs" }))[0];

        // Two own rows, one of the other application and an unknown id: only the own two come
        // back, and nothing is thrown for the rest.
        var deleted = await Call(service => service.DeleteAsync(_applicationId,
            new[] { mine[0].Id, mine[1].Id, theirs.Id, Guid.NewGuid() }, _actor));

        Assert.Equal(new[] { "A", "B" }, deleted.Select(m => m.Name).Order());
        Assert.Empty(await Names(new ShippingMethodQueryModel()));
        Assert.Equal(new[] { "Theirs" }, await Names(new ShippingMethodQueryModel(), _otherApplicationId));
    }
}
