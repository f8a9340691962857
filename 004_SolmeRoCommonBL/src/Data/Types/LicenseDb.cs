/*
 * Stored license row: the license GUID, the license XML text of up to 8192 characters, and an
 * expiration date.
 */
using System;

namespace SolmeRo.CommonBL.Data.Types
{
    public class LicenseDb : Base
    {
        public Guid LicenseId { get; set; }

        [global::SqlSugar.SugarColumn(Length = 8192, IsNullable = true)] 
        public string? LicenseXml { get; set; }

        public DateTime ExpirationDate { get; set; }
    }
}
