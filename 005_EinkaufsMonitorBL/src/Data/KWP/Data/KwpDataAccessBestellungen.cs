/*
 * Groups accesses to the Bestellung, BestellPos and Lieferung tables, each created by
 * GetGenericAccess with this object and its one lock.
 */
using EinkaufsMonitorBL.Data.KWP.Access;
using EinkaufsMonitorBL.Data.KWP.Types;

namespace EinkaufsMonitorBL.Data.KWP.Data
{
    public class KwpDataAccessBestellungen : KwpDataAccessBase
    {
        private IKwpAccess<Bestellung> _bestellungAccess;
        private IKwpAccess<BestellPos> _bestellungPosAccess;
        private IKwpAccess<Lieferung> _lieferungAccess;

        public IKwpAccess<Bestellung> BestellungAccess
        {
            get { return _bestellungAccess; }
        }

        public IKwpAccess<BestellPos> BestellungPosAccess
        {
            get { return _bestellungPosAccess; }
        }

        public IKwpAccess<Lieferung> LieferungAccess
        {
            get { return _lieferungAccess; }
        }

        protected override void Init()
        {
            // Only Bestellung takes the configured table name, and only when it is non-empty;
            // BestellPos and Lieferung always use their mapped names.
            _bestellungAccess = GetGenericAccess<Bestellung>(TableName);
            _bestellungPosAccess = GetGenericAccess<BestellPos>();
            _lieferungAccess = GetGenericAccess<Lieferung>();
        }
    }
}
