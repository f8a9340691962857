/*
 * Maps the logBenutzer table to a SqlSugar entity with a database-generated int id as key. The
 * class carries no logic.
 */
using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Auflistung aller Benutzer
    /// </summary>
    [SugarTable("logBenutzer")]
    public class logBenutzer
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int id { get; set; }
        public string Anmeldekuerzel { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public string AdrNrGes { get; set; }
        /// <summary>
        /// Grunddaten, EigeneRechte, useSync, NoSyncPassword and the three Abteilung ints are
        /// non-nullable. A new object holds false or 0 in them, and an insert writes those values
        /// unless the caller sets others.
        /// </summary>
        public bool Grunddaten { get; set; }
        public byte[] Bild { get; set; }
        public string Passwort { get; set; }
        public DateTime? LetzterLogOn { get; set; }
        public DateTime? LetzterLogOff { get; set; }
        public string LoginInfo { get; set; }
        public string winLogin { get; set; }
        public short useSync { get; set; }
        public string syncEmailAdresse { get; set; }
        public string syncBenutzername { get; set; }
        public string syncDomain { get; set; }
        public string syncUrl { get; set; }
        public bool EigeneRechte { get; set; }
        public short? syncAdresse { get; set; }
        public string syncAdresseSQL { get; set; }
        public bool? syncAdresseSQLExpert { get; set; }
        /// <summary>
        /// Aktiv is bool? and FehlerhafteLogOns is int?, so readers must handle null as a state
        /// distinct from false or 0.
        /// </summary>
        public bool? Aktiv { get; set; }
        public int? FehlerhafteLogOns { get; set; }
        public DateTime? SperrenEnde { get; set; }
        public string syncPasswort { get; set; }
        public string ExchangeSyncState { get; set; }
        public string Salt { get; set; }
        public string Hash { get; set; }
        public string ResetEmailAdresse { get; set; }
        /// <summary>
        /// ResetToken and ResetTokenCreated are separate columns, and nothing in this class ties
        /// the timestamp to the token.
        /// </summary>
        public string ResetToken { get; set; }
        public DateTime? ResetTokenCreated { get; set; }
        public bool NoSyncPassword { get; set; }
        public int AbteilungProjekt { get; set; }
        public int AbteilungRegie { get; set; }
        public int AbteilungWartung { get; set; }
    }
}
