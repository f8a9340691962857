/*
 * Gives callers typed access to four tables over one shared connection. KwpDataAccessBase.Init
 * stores the server info and table name, then runs the Init override below, which builds one
 * accessor per table. Only the adrAdressen accessor receives that table name.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Types;
using SolmeRo.Common.Data;

namespace EinkaufsMonitor.BL.Data.KWP.Data;

public class KwpDataAccessAdressen : KwpDataAccessBase
{
    #region -- Deklarationen --
    private IKwpAccess<adrAdressen>? _adrAccess;
    private IKwpAccess<UglAccounts>? _uglAccountsAccess;
    private IKwpAccess<meldaviaAdressen>? _meldaviaAdressenAccess;
    private IKwpAccess<KATALOG>? _katalogAccess;
    #endregion

    #region -- Properties --

    public IKwpAccess<adrAdressen> AdrAdressenAccess
    {
        get => _adrAccess!;
    }

    public IKwpAccess<UglAccounts> UglAccountAccess
    {
        get => _uglAccountsAccess!;
    }

    public IKwpAccess<meldaviaAdressen> MeldaviaAdressenAccess
    {
        get => _meldaviaAdressenAccess!;
    }

    public IKwpAccess<KATALOG> KatalogAccess
    {
        get => _katalogAccess!;
    }
    #endregion

    protected override void Init()
    {
        _adrAccess = GetGenericAccess<adrAdressen>(TableName);
        // An empty string makes GetGenericAccess skip SetTableName, so these three accessors are
        // not pointed at TableName.
        _uglAccountsAccess = GetGenericAccess<UglAccounts>("");
        _meldaviaAdressenAccess = GetGenericAccess<meldaviaAdressen>("");
        _katalogAccess = GetGenericAccess<KATALOG>("");
    }
}
