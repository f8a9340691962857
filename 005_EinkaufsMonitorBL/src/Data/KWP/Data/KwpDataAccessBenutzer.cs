/*
 * Holds the access to the logBenutzer table, which takes the configured table name when one is
 * given, otherwise its mapped name.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Types;

namespace EinkaufsMonitorBL.Data.KWP.Data
{
    public class KwpDataAccessBenutzer : KwpDataAccessBase
    {
        private IKwpAccess<logBenutzer> _logBenutzerAccess;

        public IKwpAccess<logBenutzer> LogBenutzerAccess
        {
            get { return _logBenutzerAccess; }
        }

        protected override void Init()
        {
            _logBenutzerAccess=GetGenericAccess<logBenutzer>(TableName);
        }
    }
}
