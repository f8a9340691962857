/*
 * Covers connection, transaction and table setup for KWP data access; Init receives server info
 * and a table name, and GetGenericAccess returns typed table accessors.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Connection;

namespace EinkaufsMonitorBL.Data.KWP.Data;

public interface IKwpDataAccessBase
{
    void Connect();

    void Disconnect();

    void Init(KWPServerInfo kwpServerInfo, string tableName);

    void BeginTransaction();

    void CommitTransaction();

    void RollbackTransaction();

    bool IsConnected { get; }

    /// <summary>
    /// An omitted tableName is passed as an empty string.
    /// </summary>
    IKwpAccess<T> GetGenericAccess<T>(string tableName = "") where T : class, new();
}
