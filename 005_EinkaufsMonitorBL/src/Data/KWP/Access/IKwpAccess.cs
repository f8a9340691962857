/*
 * A generic table-access contract for type T, which must be a class with a parameterless
 * constructor. Queries take expression trees rather than delegates, so an implementation can
 * translate the filter, projection and ordering.
 */
using System.Linq.Expressions;

namespace EinkaufsMonitorBL.Data.KWP.Access;

public interface IKwpAccess<T> where T : class, new()
{
    List<T> GetItems();

    List<T> GetItemsWhere(Expression<Func<T, bool>> whereExpression);

    List<T> GetItemsWhereSelect(Expression<Func<T, bool>> whereExpression, Expression<Func<T, T>> selectExpression);

    /// <summary>
    /// take limits the number of results; desc selects descending order and defaults to false.
    /// </summary>
    List<T> GetItemsWhereOrderByTake(Expression<Func<T, bool>> whereExpression, Expression<Func<T, object>> orderByExpression, int take, bool desc = false);

    bool ItemExists(Expression<Func<T, bool>> whereExpression);

    void Save(T data);

    void Delete(T data);
}
