/*
 * Contract for a KWP database access object: Init binds it to server info and a table, plus
 * connect, transaction control and typed access through GetGenericAccess.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Connection;

namespace EinkaufsMonitor.BL.Data.KWP.Data;
public interface IKwpDataAccessBase
{
    void Connect();
    void Disconnect();
    void Init(KWPServerInfo kwpServerInfo, string tableName);
    void BeginTransaction();
    void CommitTransaction();
    void RollbackTransaction();
    bool IsConnected { get; }

    IKwpAccess<T> GetGenericAccess<T>(string tableName = "") where T : class, new();
}
