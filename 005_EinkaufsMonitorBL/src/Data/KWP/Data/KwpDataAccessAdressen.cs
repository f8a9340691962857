/*
 * Hands out typed access objects for four KWP tables, all built in the Init override through the
 * base class's GetGenericAccess. Only the adrAdressen access receives the base's TableName; the
 * other three pass an empty string. The properties only read the fields, so they return null until
 * Init has run.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Types;

namespace EinkaufsMonitorBL.Data.KWP.Data;

public class KwpDataAccessAdressen : KwpDataAccessBase
{
    #region Private Felder
    private IKwpAccess<adrAdressen>? _adrAccess;
    private IKwpAccess<UglAccounts>? _uglAccountsAccess;
    private IKwpAccess<meldaviaAdressen>? _meldaviaAdressenAccess;
    private IKwpAccess<KATALOG>? _katalogAccess;
    #endregion

    #region Zugriffsobjekte
    public IKwpAccess<adrAdressen>? AdrAdressenAccess { get => _adrAccess; }
    public IKwpAccess<UglAccounts>? UglAccountAccess { get => _uglAccountsAccess; }
    public IKwpAccess<meldaviaAdressen>? MeldaviaAdressenAccess { get => _meldaviaAdressenAccess; }
    public IKwpAccess<KATALOG>? KatalogAccess { get => _katalogAccess; }
    #endregion

    #region inherited
    /// <summary>
    /// Init is a protected override, so the base class decides when it runs; each property reads
    /// the field assigned here.
    /// </summary>
    protected override void Init()
    {
        _adrAccess = GetGenericAccess<adrAdressen>(TableName);
        _uglAccountsAccess = GetGenericAccess<UglAccounts>(string.Empty);
        _meldaviaAdressenAccess = GetGenericAccess<meldaviaAdressen>(string.Empty);
        _katalogAccess = GetGenericAccess<KATALOG>(string.Empty);
    }
    #endregion
}
