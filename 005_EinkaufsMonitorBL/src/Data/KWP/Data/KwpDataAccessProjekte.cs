/*
 * Holds the single access to the Projekt table, created with the configured table name, or the
 * mapped one when that name is empty.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Types;

namespace EinkaufsMonitorBL.Data.KWP.Data
{
    public class KwpDataAccessProjekte : KwpDataAccessBase
    {
        private IKwpAccess<Projekt> _projektAccess;

        public IKwpAccess<Projekt> ProjektAccess
        {
            get { return _projektAccess; }
        }

        protected override void Init()
        {
            _projektAccess = GetGenericAccess<Projekt>(TableName);
        }
    }
}
