using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Types;

namespace EinkaufsMonitorBL.Data.KWP.Data
{
    /// <summary>
    /// Only the document table takes the configured table name; the booking table keeps its mapped
    /// name.
    /// </summary>
    public class KwpDataAccessBstLager : KwpDataAccessBase
    {
        private IKwpAccess<BstLagerBeleg> _bstLagerBelegAccess;
        private IKwpAccess<BstLagerBuchung> _bstLagerBuchungAccess;

        public IKwpAccess<BstLagerBeleg> BstLagerBelegAccess
        {
            get { return _bstLagerBelegAccess; }
        }

        public IKwpAccess<BstLagerBuchung> BstLagerBuchungAccess
        {
            get { return _bstLagerBuchungAccess; }
        }

        protected override void Init()
        {
            _bstLagerBelegAccess = GetGenericAccess<BstLagerBeleg>(TableName);
            _bstLagerBuchungAccess = GetGenericAccess<BstLagerBuchung>();
        }
    }
}
