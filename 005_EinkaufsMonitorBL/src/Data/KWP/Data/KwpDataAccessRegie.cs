/*
 * Holds the single access to the Regie table, which takes the configured table name when it is not
 * empty.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Types;

namespace EinkaufsMonitorBL.Data.KWP.Data
{
    public class KwpDataAccessRegie : KwpDataAccessBase
    {
        private IKwpAccess<Regie> _regieAccess;

        public IKwpAccess<Regie> RegieAccess
        {
            get { return _regieAccess; }
        }

        protected override void Init()
        {
            _regieAccess = GetGenericAccess<Regie >(TableName);
        }
    }
}
