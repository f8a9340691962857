/*
 * Exposes accessors for BstLagerBeleg and BstLagerBuchung rows that share one connection and lock;
 * both are created when the base Init runs the override below.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Types;
using SolmeRo.Common.Data;

namespace EinkaufsMonitor.BL.Data.KWP.Data;

public class KwpDataAccessBstLager : KwpDataAccessBase
{
    #region -- Deklarationen --
    private IKwpAccess<BstLagerBeleg>? _bstLagerBelegAccess;
    private IKwpAccess<BstLagerBuchung>? _bstLagerBuchungAccess;
    #endregion

    #region -- Properties --
    public IKwpAccess<BstLagerBeleg> BstLagerBelegAccess
    {
        get => _bstLagerBelegAccess!;
    }

    public IKwpAccess<BstLagerBuchung> BstLagerBuchungAccess
    {
        get => _bstLagerBuchungAccess!;
    }
    #endregion

    protected override void Init()
    {
        _bstLagerBelegAccess = GetGenericAccess<BstLagerBeleg>(TableName);
        // Both accessors receive the same TableName, so when a name is given they both point at
        // that one table.
        _bstLagerBuchungAccess = GetGenericAccess<BstLagerBuchung>(TableName);
    }
}
