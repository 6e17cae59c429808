// Stand-in for the maker's framework (GALREVAN.Framework.DB.Extensions), which can't be had: only
// the members the business layer calls.
using System.Linq.Dynamic.Core;
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Framework.DB.Extensions;

public static class QueryableExtensions
{
    /// <summary>
    /// Orders by a non-empty "+Field,-Field" text, then counts every match and reads one page.
    /// </summary>
    public static async Task<Pagination<T>> GetPagedOrderAsync<T>(this IQueryable<T> query, int currentPage,
        int pageSize, string orderBy)
    {
        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            var fields = orderBy.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            query = query.OrderBy(string.Join(", ",
                fields.Select(field => field.TrimStart('+', '-') + (field[0] == '-' ? " desc" : " asc"))));
        }

        return new Pagination<T>
        {
            TotalCount = await query.CountAsync(),
            Items = await query.Skip((currentPage - 1) * pageSize).Take(pageSize).ToListAsync(),
            CurrentPage = currentPage,
            PageSize = pageSize
        };
    }
}
