// Stand-in for the maker's framework (GALREVAN.Framework.Business), which can't be had: only the
// members the business layer calls.
namespace GALREVAN.Framework.Business;

/// <summary>
/// The user making the request.
/// </summary>
public class RequestUser
{
    public Guid UserId { get; set; }
}

public static class QueryUtils
{
    /// <summary>
    /// Brings sort text such as "Name, -Order" to the comma-separated "+Field"/"-Field" form read by
    /// the paging helper; empty text is returned as it is.
    /// </summary>
    public static string? FormatSortInput(string? sort)
    {
        if (string.IsNullOrWhiteSpace(sort))
        {
            return sort;
        }

        var fields = sort.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return string.Join(",", fields.Select(field => field[0] is '+' or '-' ? field : "+" + field));
    }
}
