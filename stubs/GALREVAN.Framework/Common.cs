// Stand-in for the maker's framework (GALREVAN.Framework.Common), which can't be had: only the
// members the business layer calls.
using System.Globalization;
using System.Text;

namespace GALREVAN.Framework.Common;

/// <summary>
/// Paging, sort and search options of a list request.
/// </summary>
public class PaginationRequest
{
    public int? PageSize { get; set; }
    public int? CurrentPage { get; set; }
    public string? Sort { get; set; }
    public string? FullTextSearch { get; set; }
    public List<string>? ListTextSearch { get; set; }
}

/// <summary>
/// One page of results with the total count of every match.
/// </summary>
public class Pagination<T>
{
    public List<T> Items { get; set; } = new();
    public int TotalCount { get; set; }
    public int CurrentPage { get; set; }
    public int PageSize { get; set; }
}

public static class Utils
{
    /// <summary>
    /// Drops the Vietnamese tone and vowel marks and turns đ/Đ into d/D; null stays null.
    /// </summary>
    public static string? RemoveVietnameseSign(string? text)
    {
        if (text == null)
        {
            return null;
        }

        var unmarked = text.Normalize(NormalizationForm.FormD)
            .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
        return new string(unmarked.ToArray()).Normalize(NormalizationForm.FormC).Replace('đ', 'd').Replace('Đ', 'D');
    }
}
