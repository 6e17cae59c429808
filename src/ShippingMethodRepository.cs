/*
 * Reads and writes shipping methods through the EF Core context, scoping every query by
 * application id. Single lookups read through a cache keyed by application id and id. Saves and
 * deletes commit to the database first and then remove the affected item keys plus a prefix-wide
 * master key. Each saved item is inserted or updated depending on whether a stored row is found.
 * Deletes are soft: they set IsDeleted and stamp the actor and time. Paged and unpaged listings
 * share their filters through BuildQuery, which hides rows marked deleted.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.OrderService.DB;
using GALREVAN.ShipmentService.Business.Models;
using GALREVAN.ShipmentService.Entities;


namespace GALREVAN.ShipmentService.Business;

public class ShippingMethodRepository : IShippingMethodRepository
{
    /// <summary>
    /// Every cache key built here, item keys and the master key alike, starts with this prefix.
    /// </summary>
    private const string CachePrefix = "ShippingMethod-";
    private readonly OrderServiceDbContext _dbContext;
    private readonly ICacheService _cacheService;

    public ShippingMethodRepository(OrderServiceDbContext dbContext,
        ICacheService cacheService)
    {
        _dbContext = dbContext;
        _cacheService = cacheService;
    }

    /// <summary>
    /// Defaults to 20 items per page and page 1 when these are unset, and writes both defaults back
    /// into the caller's queryModel before paging the filtered query.
    /// </summary>
    public virtual async Task<Pagination<ShippingMethodEntity>> GetAllAsync(Guid applicationId,
        ShippingMethodQueryModel queryModel)
    {

        queryModel.PageSize = queryModel.PageSize ?? 20;
        queryModel.CurrentPage = queryModel.CurrentPage ?? 1;

        queryModel.Sort = Framework.Business.QueryUtils.FormatSortInput(queryModel.Sort);

        var query = BuildQuery(applicationId, queryModel);

        // orderBy stays empty when the query is already ordered here by newest modification;
        // otherwise the sort string is handed to the paging helper instead.
        var orderBy = string.Empty;
        // An empty sort and "-LastModifiedOnDate" both mean newest-modified first.
        if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-LastModifiedOnDate"))
        {
            query = query.OrderByDescending(x => x.LastModifiedOnDate);
        }
        else
        {
            orderBy = queryModel.Sort;
        }

        // Both values are non-null here because of the defaults set above.
        return await query.GetPagedOrderAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, orderBy);
    }

    /// <summary>
    /// Applies the same filters as GetAllAsync, but with no defaults, no ordering and no paging,
    /// and it leaves queryModel unchanged.
    /// </summary>
    public virtual async Task<IEnumerable<ShippingMethodEntity>> ListAllAsync(Guid applicationId,
        ShippingMethodQueryModel queryModel)
    {
        var query = BuildQuery(applicationId, queryModel);

        return await query.ToListAsync();
    }

    public virtual async Task<ShippingMethodEntity?> FindAsync(Guid applicationId, Guid id)
    {
        return await FindAsync(applicationId, id, false);
    }

    /// <summary>
    /// Cached lookups key on the application id and the id, so one application's lookup never
    /// decides what another sees.
    /// </summary>
    public virtual async Task<ShippingMethodEntity?> FindAsync(Guid applicationId, Guid id, bool ignoreCache)
    {
        // With ignoreCache the row is read straight from the database, and the cache is neither
        // read nor filled.
        if (ignoreCache)
        {
            return await FindWithoutCacheAsync(applicationId, id);
        }

        var key = BuildCacheKey(applicationId, id);

        // The entity returned comes from an AsNoTracking read or from the cache, so the context is
        // not tracking it. This is why SaveAsync and DeleteAsync call Update before saving.
        return await _cacheService.GetOrCreate(key, () => FindWithoutCacheAsync(applicationId, id));
    }

    /// <summary>
    /// Wraps the item in a one-element array and returns the first saved entity. For an existing
    /// id, that is the stored entity with the copied fields, not the argument.
    /// </summary>
    public virtual async Task<ShippingMethodEntity> SaveAsync(Guid applicationId,
        ShippingMethodEntity shippingMethodEntity, Guid actorId)
    {
        return (await SaveAsync(applicationId, new[] { shippingMethodEntity }, actorId)).FirstOrDefault();
    }

    public virtual async Task<IEnumerable<ShippingMethodEntity>> SaveAsync(Guid applicationId,
        IEnumerable<ShippingMethodEntity> shippingMethods,
        Guid actorId)
    {
        // Holds what was written: the argument itself for inserts, or the stored entity for
        // updates.
        var updated = new List<ShippingMethodEntity>();
        foreach (var shippingMethod in shippingMethods)
        {
            ShippingMethodEntity? entity = null;

            // An empty id means a new row: a fresh Guid is set on the caller's object and no
            // lookup is made.
            if (shippingMethod.Id == Guid.Empty)
            {
                shippingMethod.Id = Guid.NewGuid();
            }
            else
            {
                // This lookup goes through the cache. A non-empty id that is not found for this
                // application falls into the insert branch and keeps the id it was given.
                entity = await FindAsync(applicationId, shippingMethod.Id);
            }

            if (entity == null)
            {
                // Inserts take the application id from the parameter, not from the item, and stamp
                // both creation and modification with the actor and local time.
                shippingMethod.ApplicationId = applicationId;
                shippingMethod.CreatedOnDate = DateTime.Now;
                shippingMethod.CreatedByUserId = actorId;
                shippingMethod.LastModifiedOnDate = DateTime.Now;
                shippingMethod.LastModifiedByUserId = actorId;
                await _dbContext.ShippingMethods.AddAsync(shippingMethod);

                updated.Add(shippingMethod);
            }
            else
            {
                // Only these fields are copied. Id, ApplicationId, IsDeleted and the creation
                // fields keep their stored values.
                entity.Name = shippingMethod.Name;
                entity.Description = shippingMethod.Description;
                entity.Currency = shippingMethod.Currency;
                entity.BasePrice = shippingMethod.BasePrice;
                entity.ShippingOptionsObj = shippingMethod.ShippingOptionsObj;
                entity.LanguageId = shippingMethod.LanguageId;
                entity.LanguageId = shippingMethod.LanguageId;
                entity.ImageUrl = shippingMethod.ImageUrl;
                entity.ShipmentImplementationClassName = shippingMethod.ShipmentImplementationClassName;
                entity.IsDefault = shippingMethod.IsDefault;
                entity.IsActive = shippingMethod.IsActive;
                entity.Order = shippingMethod.Order;
                entity.MetadataContent = shippingMethod.MetadataContent;
                entity.MetaContentType = shippingMethod.MetaContentType;
                entity.LastModifiedOnDate = DateTime.Now;
                entity.LastModifiedByUserId = actorId;
                _dbContext.ShippingMethods.Update(entity);

                updated.Add(entity);
            }
        }

        // One SaveChangesAsync commits the whole batch. If it throws, the loop below never runs
        // and no cache key is removed.
        await _dbContext.SaveChangesAsync();

        // Removing the keys after the commit makes the next FindAsync reload the saved row instead
        // of returning the cached copy.
        foreach (var shippingMethod in updated)
        {
            InvalidateCache(applicationId, shippingMethod.Id);
        }

        return updated;
    }

    /// <summary>
    /// Finds the row through the cache and throws ArgumentException with the not-found message when
    /// it is missing. Otherwise it sets IsDeleted and stamps the actor and time. A row already
    /// marked deleted is still found and marked again, because FindAsync does not check IsDeleted.
    /// </summary>
    public virtual async Task<ShippingMethodEntity> DeleteAsync(Guid applicationId, Guid id, Guid actorId)
    {
        var shippingMethodEntity = await FindAsync(applicationId, id);
        if (shippingMethodEntity == null)
        {
            throw new ArgumentException(ShippingServiceConstants.MsgShippingMethodNotFound);
        }

        shippingMethodEntity.IsDeleted = true;
        shippingMethodEntity.LastModifiedByUserId = actorId;
        shippingMethodEntity.LastModifiedOnDate = DateTime.Now;
        _dbContext.ShippingMethods.Update(shippingMethodEntity);
        await _dbContext.SaveChangesAsync();

        InvalidateCache(applicationId, shippingMethodEntity.Id);

        return shippingMethodEntity;
    }

    public virtual async Task<IEnumerable<ShippingMethodEntity>> DeleteAsync(Guid applicationId, Guid[] deleteIds,
        Guid actorId)
    {
        // Loads this application's matching rows with a tracked query. Ids that are missing or
        // belong to another application are skipped, and the result holds only the rows found.
        var shippingMethodEntitiesToDelete = _dbContext.ShippingMethods
            .Where(rp => rp.ApplicationId == applicationId && deleteIds.Contains(rp.Id))
            .ToList();
        foreach (var shippingMethodEntity in shippingMethodEntitiesToDelete)
        {
            shippingMethodEntity.IsDeleted = true;
            shippingMethodEntity.LastModifiedByUserId = actorId;
            shippingMethodEntity.LastModifiedOnDate = DateTime.Now;
            _dbContext.ShippingMethods.Update(shippingMethodEntity);
        }

        await _dbContext.SaveChangesAsync();

        // Keys are removed for every requested id, including ids that matched no row.
        foreach (var deletedId in deleteIds)
        {
            InvalidateCache(applicationId, deletedId);
        }

        return shippingMethodEntitiesToDelete;
    }

    /// <summary>
    /// Builds the shared filter by ANDing four parts: application id, not deleted, an optional name
    /// match, then optional FullTextSearch and ListTextSearch terms. For example, FullTextSearch
    /// "air" with ListTextSearch ["eu","us"] keeps rows that contain "air" in one of the four
    /// fields and also contain "eu" or "us" in one of them.
    /// </summary>
    private IQueryable<ShippingMethodEntity> BuildQuery(Guid applicationId, ShippingMethodQueryModel queryModel)
    {
        // A stored name matches when it contains the name filter as typed or with its Vietnamese
        // diacritics removed; stored names are compared unchanged.
        var nameQuery = Framework.Common.Utils.RemoveVietnameseSign(queryModel.Name);

        var query = _dbContext.ShippingMethods.Where(x =>
            x.ApplicationId == applicationId &&
            (string.IsNullOrWhiteSpace(nameQuery) || x.Name.Contains(queryModel.Name!) || x.Name.Contains(nameQuery)) &&
            !x.IsDeleted);

        // Description, name and implementation class name are lowered on both sides, so they match
        // regardless of case, while LanguageId is matched exactly as given.
        if (queryModel.FullTextSearch != null && !string.IsNullOrEmpty(queryModel.FullTextSearch))
            query = query.Where(sp => (sp.Description.ToLower().Contains(queryModel.FullTextSearch.ToLower())) ||
                                      (sp.Name.ToLower().Contains(queryModel.FullTextSearch.ToLower())) ||
                                      (sp.ShipmentImplementationClassName.ToLower()
                                          .Contains(queryModel.FullTextSearch.ToLower())) ||
                                      (sp.LanguageId.Contains(queryModel.FullTextSearch)));

        // The terms are ORed into one predicate, so a row passes when any single term matches;
        // that predicate is then ANDed with the filters above.
        if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
        {
            var predicate = LinqKit.PredicateBuilder.New<ShippingMethodEntity>();
            foreach (var text in queryModel.ListTextSearch)
            {
                predicate.Or(sp => (sp.Description.ToLower().Contains(text.ToLower())) ||
                                   (sp.Name.ToLower().Contains(text.ToLower())) ||
                                   (sp.ShipmentImplementationClassName.ToLower()
                                       .Contains(text.ToLower())) ||
                                   (sp.LanguageId.Contains(text)));
            }

            query = query.Where(predicate);
        }

        return query;
    }

    /// <summary>
    /// Removes both the item key and the master key. Every write path calls this only after its
    /// commit has succeeded.
    /// </summary>
    private void InvalidateCache(Guid applicationId, Guid id)
    {
        var key = BuildCacheKey(applicationId, id);
        var masterKey = BuildCacheMasterKey();

        _cacheService.Remove(key);

        _cacheService.Remove(masterKey);
    }

    private string BuildCacheKey(Guid applicationId, Guid id)
    {
        // For example, application A and id B give "ShippingMethod-A-B", so equal ids in different
        // applications never share an entry.
        return $"{CachePrefix}{applicationId}-{id}";
    }

    private string BuildCacheMasterKey()
    {
        return $"{CachePrefix}*";
    }

    /// <summary>
    /// Filters on both application id and id, so an id from another application yields null.
    /// IsDeleted is not checked here.
    /// </summary>
    private async Task<ShippingMethodEntity?> FindWithoutCacheAsync(Guid applicationId, Guid id)
    {
        return await _dbContext.ShippingMethods.AsNoTracking()
            .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
    }
}
