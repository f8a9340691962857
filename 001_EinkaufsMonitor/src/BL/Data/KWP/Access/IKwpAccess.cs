/*
 * Query and save contract over rows of type T in a KWP table, taking filters and ordering as LINQ
 * expression trees, with an optional row limit and descending sort.
 */
using System.Linq.Expressions;

namespace EinkaufsMonitor.BL.Data.KWP.Access;

public interface IKwpAccess<T> where T : class, new()
{
    List<T> GetItems();
    List<T> GetItemsWhere(Expression<Func<T, bool>> whereExpression);
    List<T> GetItemsWhereOrderByTake(Expression<Func<T, bool>> whereExpression,
                                     Expression<Func<T, object>> orderByExpression, int take,
                                     bool desc = false);
    bool ItemExists(Expression<Func<T, bool>> whereExpression);
    void Save(T data);
}
