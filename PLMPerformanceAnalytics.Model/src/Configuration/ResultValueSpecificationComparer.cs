/*
 * Orders result value specifications by SortOrder, then display name, then unit name, comparing
 * both names case-insensitively in the current culture. Id breaks any remaining tie, so two
 * different specifications compare equal only when their Ids match.
 */
using System;
using System.Collections.Generic;

namespace PLMPerformanceAnalytics.Model.Configuration;

public class ResultValueSpecificationComparer : IComparer<ResultValueSpecification>
{
    public static ResultValueSpecificationComparer Instance { get; } = new();

    public int Compare(ResultValueSpecification x, ResultValueSpecification y)
    {
        if (ReferenceEquals(x, y))
        {
            return 0;
        }

        // A null sorts before any specification; two nulls are already caught by the reference
        // check and give 0.
        if (y is null)
        {
            return 1;
        }

        if (x is null)
        {
            return -1;
        }

        var res = x.SortOrder.CompareTo(y.SortOrder);
        if (res != 0)
        {
            return res;
        }

        res = string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCultureIgnoreCase);
        if (res != 0)
        {
            return res;
        }

        res = string.Compare(x.UnitName, y.UnitName, StringComparison.CurrentCultureIgnoreCase);
        if (res != 0)
        {
            return res;
        }

        return x.Id.CompareTo(y.Id);
    }
}
