/*
 * Groups accesses to the rebEinRechnung, rebBemerkung, rebTextMemo, rebZahlung and
 * BankVerbindungen tables, each created by GetGenericAccess with this object and its one lock.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Types;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Data
{
    public class KwpDataAccessERB : KwpDataAccessBase
    {
        private IKwpAccess<rebEinRechnung> _rebEinRechnungAccess;
        private IKwpAccess<rebBemerkung> _rebBemerkungAccess;
        private IKwpAccess<rebTextMemo> _rebTextMemoAccess;
        private IKwpAccess<rebZahlung> _rebZahlungAccess;
        private IKwpAccess<BankVerbindungen> _bankVerbindungenAccess;

        public IKwpAccess<rebEinRechnung> RebEinRechnungAccess
        {
            get { return _rebEinRechnungAccess; }
        }

        public IKwpAccess<rebBemerkung> RebBemerkungAccess
        {
            get { return _rebBemerkungAccess; }
        }

        public IKwpAccess<rebTextMemo> RebTextMemoAccess
        {
            get { return _rebTextMemoAccess; }
        }

        public IKwpAccess<rebZahlung> RebZahlungAccess
        {
            get { return _rebZahlungAccess; }
        }

        public IKwpAccess<BankVerbindungen> BankVerbindungenAccess
        {
            get { return _bankVerbindungenAccess; }
        }

        protected override void Init()
        {
            // Only rebEinRechnung gets the configured table name, and only when it is non-empty;
            // the other four keep their mapped names.
            _rebEinRechnungAccess = GetGenericAccess<rebEinRechnung>(TableName);
            _rebBemerkungAccess = GetGenericAccess<rebBemerkung>();
            _rebTextMemoAccess = GetGenericAccess<rebTextMemo>();
            _rebZahlungAccess = GetGenericAccess<rebZahlung>();
            _bankVerbindungenAccess = GetGenericAccess<BankVerbindungen>();
        }
    }
}
