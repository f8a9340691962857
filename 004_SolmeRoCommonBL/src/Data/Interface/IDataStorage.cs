using System;

namespace SolmeRo.CommonBL.Data.Interface
{
    /// <summary>
    /// Call order: SetSqlServerConfig, then Init, then the access methods. Each BeginTransaction
    /// must be matched by exactly one CommitTransaction or RollbackTransaction.
    /// </summary>
    public interface IDataStorage
    {
        /// <summary>
        /// Gets whether the datahandler was initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        string DB_Name { get; }

        /// <summary>
        /// Begins a transaction.
        /// </summary>
        void BeginTransaction();

        /// <summary>
        /// Commits all changes in the current transaction.
        /// </summary>
        void CommitTransaction();

        /// <summary>
        /// Gets an object to access data of the type.
        /// </summary>
        IGenericAccess<T> GetGenericAccess<T>() where T : Data.Types.Base, new();

        /// <summary>
        /// Gets an incance to access data of the type.
        /// </summary>
        /// <typeparam name="T">Type of the item in the list</typeparam>
        /// <typeparam name="TAccess">Type of the access object</typeparam>
        /// <returns>Access object to a list</returns>
        IGenericAccess<T> GetTypedAccess<T, TAccess>() where T : Data.Types.Base, new() where TAccess : IGenericAccess<T>;


        /// <summary>
        /// Initializes the storage.
        /// </summary>
        void Init();

        /// <summary>
        /// Creates or updates the table for a record type outside the built-in set. Needs Init
        /// first.
        /// </summary>
        void InitTable(Type tableType);

        /// <summary>
        /// Aborts all changes in the current transaction.
        /// </summary>
        void RollbackTransaction();

        /// <summary>
        /// Update configuration for SQL Server Database.
        /// </summary>
        /// <param name="server">Server with optional port; e.g. 127.0.0.1:8080</param>
        /// <param name="username">Username for database</param>
        /// <param name="password">Password for database.</param>
        /// <param name="database">Database</param>
        void SetSqlServerConfig(string server, string username, string password, string database);
    }
}
