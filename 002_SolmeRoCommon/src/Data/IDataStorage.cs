/*
 * Declares the storage layer's contract: table and storage setup, transaction control, an
 * initialization flag, SQL Server connection settings and factories that hand out per-entity
 * accessors for types derived from Base.
 */
using SolmeRo.Common.Data.Types;

namespace SolmeRo.Common.Data;

public interface IDataStorage
{
    void InitTable(Type tableType);

    void Init();

    void BeginTransaction();

    void CommitTransaction();

    void RollbackTransaction();

    bool IsInitialized { get; }

    IGenericAccess<T> GetGenericAccess<T>() where T : Base, new();

    IGenericAccess<T> GetTypedAccess<T, TAccess>() where T : Base, new() where TAccess : IGenericAccess<T>;

    string DB_Name { get; }

    void SetSqlServerConfig(string server, string username, string password, string database);
}
