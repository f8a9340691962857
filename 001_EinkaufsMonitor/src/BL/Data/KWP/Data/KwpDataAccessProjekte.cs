/*
 * Exposes a single accessor for Projekt rows, created by the base Init with the supplied table
 * name and bound to that object's connection and lock.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Types;
using SolmeRo.Common.Data;

namespace EinkaufsMonitor.BL.Data.KWP.Data;

public class KwpDataAccessProjekte : KwpDataAccessBase
{
    #region -- Deklarationen --
    private IKwpAccess<Projekt>? _projektAccess;
    #endregion

    #region -- Properties --
    public IKwpAccess<Projekt> ProjektAccess
    {
        get => _projektAccess!;
    }

    #endregion

    protected override void Init()
    {
        _projektAccess = GetGenericAccess<Projekt>(TableName);
    }
}
