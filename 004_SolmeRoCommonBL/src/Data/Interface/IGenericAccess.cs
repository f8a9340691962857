using SolmeRo.CommonBL.Data.Types;
using System.Linq.Expressions;

namespace SolmeRo.CommonBL.Data.Interface
{
    /// <summary>
    /// Defines a method to access a database-list of entries of the type.
    /// </summary>
    /// <typeparam name="T">Type of the objects in the list.</typeparam>
    public interface IGenericAccess<T> where T : Base, new()
    {
        /// <summary>
        /// Deletes the row with the record's ID.
        /// </summary>
        void Delete(T data);

        void DeleteAll();

        /// <summary>
        /// Gets an instance of the object with the provided unique ID.
        /// </summary>
        T GetItem(Guid id);

        void DeleteWhere(Expression<Func<T, bool>> whereExpression);
        List<T> GetItemsWhereOrderBy(Expression<Func<T, bool>> whereExpression, Expression<Func<T, object>> orderByExpression);

        /// <summary>
        /// Returns an empty list, not null, when nothing matches.
        /// </summary>
        List<T> GetWhere(Expression<Func<T, bool>> whereExpression);

        List<T> GetItemsWhereSelect(Expression<Func<T, bool>> whereExpression, Expression<Func<T, T>> selectExpression);

        /// <summary>
        /// Inserts or updates by ID. Throws DbException when the write cannot be confirmed.
        /// </summary>
        void Save(T data);
    }
}
