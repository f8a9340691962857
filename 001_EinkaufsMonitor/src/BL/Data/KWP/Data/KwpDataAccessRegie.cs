/*
 * Exposes a single accessor for Regie rows, which the base Init creates with the supplied table
 * name; before that call the property returns null.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Types;
using SolmeRo.Common.Data;

namespace EinkaufsMonitor.BL.Data.KWP.Data;

public class KwpDataAccessRegie : KwpDataAccessBase
{
    #region -- Deklarationen --
    private IKwpAccess<Regie>? _regieAccess;
    #endregion

    #region -- Properties --
    public IKwpAccess<Regie> RegieAccess
    {
        get => _regieAccess!;
    }

    #endregion

    protected override void Init()
    {
        _regieAccess = GetGenericAccess<Regie>(TableName);
    }
}
