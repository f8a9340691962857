/*
 * Maps the wide KATALOG table with a database-generated int key, LNr. Most columns come in
 * numbered sets: three sets of Pfad, CONNECT, ODBCZugriff and RW, and ten sets each of KatZ/KatB,
 * KatAdr, KatalogGruppe, Bild, EditUser, EditDate, the OCI fields and Datenaustausch. Each slot is
 * a separate property rather than an array element, so code that walks slots 1 to 10 must name
 * every property or use reflection.
 */
using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    [SugarTable("KATALOG")]
    public class KATALOG
    {
        /// <summary>
        /// LNr is an identity column. SqlSugar omits it on insert and the database assigns it, so a
        /// new row takes its value from the database.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int LNr { get; set; }
        public string DatName { get; set; }
        public string Ersteller { get; set; }
        /// <summary>
        /// CONNECT1 to CONNECT3 are float?, the paths and ODBCZugriff values beside them are
        /// strings, and RW1 to RW3 are bool?. Each of the three sets therefore mixes types and has
        /// to be read field by field.
        /// </summary>
        public string Pfad1 { get; set; }
        public float? CONNECT1 { get; set; }
        public string ODBCZugriff1 { get; set; }
        public bool? RW1 { get; set; }
        public string Pfad2 { get; set; }
        public float? CONNECT2 { get; set; }
        public string ODBCZugriff2 { get; set; }
        public bool? RW2 { get; set; }
        public string Pfad3 { get; set; }
        public float? CONNECT3 { get; set; }
        public string ODBCZugriff3 { get; set; }
        public bool? RW3 { get; set; }
        public string PfadB { get; set; }
        public string PfadI { get; set; }
        /// <summary>
        /// KatZAktiv and KatBAktiv are strings, not bool, so any test on them compares text.
        /// </summary>
        public string KatZAktiv { get; set; }
        public string KatBAktiv { get; set; }
        /// <summary>
        /// KatZ1 to KatZ10 alternate with KatB1 to KatB10 in declaration order. SqlSugar maps
        /// columns by name, so the order of these properties does not matter to it.
        /// </summary>
        public string KatZ1 { get; set; }
        public string KatB1 { get; set; }
        public string KatZ2 { get; set; }
        public string KatB2 { get; set; }
        public string KatZ3 { get; set; }
        public string KatB3 { get; set; }
        public string KatZ4 { get; set; }
        public string KatB4 { get; set; }
        public string KatZ5 { get; set; }
        public string KatB5 { get; set; }
        public string KatZ6 { get; set; }
        public string KatB6 { get; set; }
        public string KatZ7 { get; set; }
        public string KatB7 { get; set; }
        public string KatZ8 { get; set; }
        public string KatB8 { get; set; }
        public string KatZ9 { get; set; }
        public string KatB9 { get; set; }
        public string KatZ10 { get; set; }
        public string KatB10 { get; set; }
        public string VVerwaltung { get; set; }
        public string KatAdr1 { get; set; }
        public string KatAdr2 { get; set; }
        public string KatAdr3 { get; set; }
        public string KatAdr4 { get; set; }
        public string KatAdr5 { get; set; }
        public string KatAdr6 { get; set; }
        public string KatAdr7 { get; set; }
        public string KatAdr8 { get; set; }
        public string KatAdr9 { get; set; }
        public string KatAdr10 { get; set; }
        public string KatalogGruppe1 { get; set; }
        public string KatalogGruppe2 { get; set; }
        public string KatalogGruppe3 { get; set; }
        public string KatalogGruppe4 { get; set; }
        public string KatalogGruppe5 { get; set; }
        public string KatalogGruppe6 { get; set; }
        public string KatalogGruppe7 { get; set; }
        public string KatalogGruppe8 { get; set; }
        public string KatalogGruppe9 { get; set; }
        public string KatalogGruppe10 { get; set; }
        /// <summary>
        /// Bild1 to Bild10 are byte arrays mapped like any other column. A query that loads whole
        /// KATALOG entities therefore reads all ten of them unless its select names fewer columns;
        /// null means nothing is stored.
        /// </summary>
        public byte[] Bild1 { get; set; }
        public byte[] Bild2 { get; set; }
        public byte[] Bild3 { get; set; }
        public byte[] Bild4 { get; set; }
        public byte[] Bild5 { get; set; }
        public byte[] Bild6 { get; set; }
        public byte[] Bild7 { get; set; }
        public byte[] Bild8 { get; set; }
        public byte[] Bild9 { get; set; }
        public byte[] Bild10 { get; set; }
        /// <summary>
        /// EditUser1 to EditUser10 and EditDate1 to EditDate10 are two separate runs of ten. This
        /// class never sets them, so they hold whatever the caller or the database writes.
        /// </summary>
        public string EditUser1 { get; set; }
        public string EditUser2 { get; set; }
        public string EditUser3 { get; set; }
        public string EditUser4 { get; set; }
        public string EditUser5 { get; set; }
        public string EditUser6 { get; set; }
        public string EditUser7 { get; set; }
        public string EditUser8 { get; set; }
        public string EditUser9 { get; set; }
        public string EditUser10 { get; set; }
        public DateTime? EditDate1 { get; set; }
        public DateTime? EditDate2 { get; set; }
        public DateTime? EditDate3 { get; set; }
        public DateTime? EditDate4 { get; set; }
        public DateTime? EditDate5 { get; set; }
        public DateTime? EditDate6 { get; set; }
        public DateTime? EditDate7 { get; set; }
        public DateTime? EditDate8 { get; set; }
        public DateTime? EditDate9 { get; set; }
        public DateTime? EditDate10 { get; set; }
        /// <summary>
        /// OCI1 to OCI10 are bool?, so each slot has three states: true, false and null.
        /// </summary>
        public bool? OCI1 { get; set; }
        public bool? OCI2 { get; set; }
        public bool? OCI3 { get; set; }
        public bool? OCI4 { get; set; }
        public bool? OCI5 { get; set; }
        public bool? OCI6 { get; set; }
        public bool? OCI7 { get; set; }
        public bool? OCI8 { get; set; }
        public bool? OCI9 { get; set; }
        public bool? OCI10 { get; set; }
        /// <summary>
        /// OCIKennung, OCIUSERName, OCIPasswort and OCIKDNummer each come as ten plain string
        /// columns, and this class applies no conversion to any of them.
        /// </summary>
        public string OCIKennung1 { get; set; }
        public string OCIKennung2 { get; set; }
        public string OCIKennung3 { get; set; }
        public string OCIKennung4 { get; set; }
        public string OCIKennung5 { get; set; }
        public string OCIKennung6 { get; set; }
        public string OCIKennung7 { get; set; }
        public string OCIKennung8 { get; set; }
        public string OCIKennung9 { get; set; }
        public string OCIKennung10 { get; set; }
        public string OCIUSERName1 { get; set; }
        public string OCIUSERName2 { get; set; }
        public string OCIUSERName3 { get; set; }
        public string OCIUSERName4 { get; set; }
        public string OCIUSERName5 { get; set; }
        public string OCIUSERName6 { get; set; }
        public string OCIUSERName7 { get; set; }
        public string OCIUSERName8 { get; set; }
        public string OCIUSERName9 { get; set; }
        public string OCIUSERName10 { get; set; }
        public string OCIPasswort1 { get; set; }
        public string OCIPasswort2 { get; set; }
        public string OCIPasswort3 { get; set; }
        public string OCIPasswort4 { get; set; }
        public string OCIPasswort5 { get; set; }
        public string OCIPasswort6 { get; set; }
        public string OCIPasswort7 { get; set; }
        public string OCIPasswort8 { get; set; }
        public string OCIPasswort9 { get; set; }
        public string OCIPasswort10 { get; set; }
        public string OCIKDNummer1 { get; set; }
        public string OCIKDNummer2 { get; set; }
        public string OCIKDNummer3 { get; set; }
        public string OCIKDNummer4 { get; set; }
        public string OCIKDNummer5 { get; set; }
        public string OCIKDNummer6 { get; set; }
        public string OCIKDNummer7 { get; set; }
        public string OCIKDNummer8 { get; set; }
        public string OCIKDNummer9 { get; set; }
        public string OCIKDNummer10 { get; set; }
        /// <summary>
        /// Datenaustausch1 to Datenaustausch10 are int?. This class defines no constants or enum
        /// for them, so the numbers are stored exactly as given.
        /// </summary>
        public int? Datenaustausch1 { get; set; }
        public int? Datenaustausch2 { get; set; }
        public int? Datenaustausch3 { get; set; }
        public int? Datenaustausch4 { get; set; }
        public int? Datenaustausch5 { get; set; }
        public int? Datenaustausch6 { get; set; }
        public int? Datenaustausch7 { get; set; }
        public int? Datenaustausch8 { get; set; }
        public int? Datenaustausch9 { get; set; }
        public int? Datenaustausch10 { get; set; }
    }
}
