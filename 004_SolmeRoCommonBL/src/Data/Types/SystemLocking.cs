/*
 * Stored lock row: which instance holds a lock on which service, and since when.
 */
using System;

namespace SolmeRo.CommonBL.Data.Types
{
    public class SystemLocking : Base
    {
        public Guid InstanzId { get; set; }

        public DateTime LockDateTime { get; set; }

        public string LockedService { get; set; }
    }
}
