/*
 * Exposes accessors for Bestellung and BestellPos rows on one shared connection and lock; both are
 * created when the base Init calls the override below.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Types;
using SolmeRo.Common.Data;

namespace EinkaufsMonitor.BL.Data.KWP.Data;

public class KwpDataAccessBestellungen : KwpDataAccessBase
{
    #region -- Deklarationen --
    private IKwpAccess<Bestellung>? _bestellungAccess;
    private IKwpAccess<BestellPos>? _bestellungPosAccess;
    #endregion

    #region -- Properties --
    public IKwpAccess<Bestellung> BestellungAccess
    {
        get => _bestellungAccess!;
    }

    public IKwpAccess<BestellPos> BestellungPosAccess
    {
        get => _bestellungPosAccess!;
    }
    #endregion

    protected override void Init()
    {
        _bestellungAccess = GetGenericAccess<Bestellung>(TableName);
        // No table name is given, so this accessor keeps its default table.
        _bestellungPosAccess = GetGenericAccess<BestellPos>();
    }
}
