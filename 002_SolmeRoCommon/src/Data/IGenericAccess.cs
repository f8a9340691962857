/*
 * Declares per-entity persistence for types derived from Base: save one row, read one row by Guid,
 * query by expression with optional ordering, and delete rows.
 */
using System.Linq.Expressions;
using SolmeRo.Common.Data.Types;

namespace SolmeRo.Common.Data;

public interface IGenericAccess<T> where T : Base, new()
{
    void Delete(T data);

    void DeleteAll();

    void DeleteWhere(Expression<Func<T, bool>> whereExpression);

    void Save(T data);

    T GetItem(Guid id);

    List<T> GetWhere(Expression<Func<T, bool>> whereExpression);

    List<T> GetItemsWhereOrderBy(Expression<Func<T, bool>> whereExpression, Expression<Func<T, object>> orderByExpression);
}
