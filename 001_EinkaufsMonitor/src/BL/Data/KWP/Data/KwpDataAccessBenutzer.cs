/*
 * Exposes one accessor for logBenutzer rows, bound to the connection of KwpDataAccessBase. The
 * table name passed to the base Init is applied to it, and the accessor exists only after that
 * Init call.
 */
using EinkaufsMonitor.BL.Data.KWP.Access;
using EinkaufsMonitor.BL.Data.KWP.Connection;
using EinkaufsMonitor.BL.Data.KWP.Types;
using SolmeRo.Common.Data;

namespace EinkaufsMonitor.BL.Data.KWP.Data
{
    public class KwpDataAccessBenutzer : KwpDataAccessBase
    {
        #region -- Deklarationen --
        private IKwpAccess<logBenutzer>? _logBenutzerAccess;
        #endregion

        #region -- Properties --

        public IKwpAccess<logBenutzer> LogBenutzerAccess
        {
            get => _logBenutzerAccess!;
        }
        #endregion

        protected override void Init()
        {
            _logBenutzerAccess = GetGenericAccess<logBenutzer>(TableName);
        }
    }
}
