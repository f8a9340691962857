using System;
using SqlSugar;

namespace EinkaufsMonitorBL.Data.KWP.Types
{
    /// <summary>
    /// Represents the "adrAdressen" table in the database.
    ///
    /// Addresses: Address part of the master data
    /// </summary>
    [SugarTable("adrAdressen")]
    public class adrAdressen
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public adrAdressen()
        {
            // The table has no key attribute here, so SqlSugar cannot identify rows for updates or
            // deletes by primary key.
            ;
        }

        /// <summary>
        /// Gets or sets the AdrNrGes value.
        /// </summary>
        public string AdrNrGes { get; set; }

        /// <summary>
        /// Gets or sets the AdrNrA value.
        /// </summary>
        public string AdrNrA { get; set; }

        /// <summary>
        /// Gets or sets the AdrNrN value.
        /// </summary>
        public short? AdrNrN { get; set; }

        /// <summary>
        /// Gets or sets the AdressArt value.
        /// </summary>
        public short? AdressArt { get; set; }

        /// <summary>
        /// Gets or sets the Anrede value.
        /// </summary>
        public int? Anrede { get; set; }

        /// <summary>
        /// Gets or sets the Name value.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Vorname value.
        /// </summary>
        public string Vorname { get; set; }

        /// <summary>
        /// Gets or sets the Zusatz value.
        /// </summary>
        public string Zusatz { get; set; }

        /// <summary>
        /// Gets or sets the Strasse value.
        /// </summary>
        public string Strasse { get; set; }

        /// <summary>
        /// Gets or sets the StrassePstf value.
        /// </summary>
        public string StrassePstf { get; set; }

        /// <summary>
        /// Gets or sets the Ort value.
        /// </summary>
        public int? Ort { get; set; }

        /// <summary>
        /// Gets or sets the OrtPstf value.
        /// </summary>
        public int? OrtPstf { get; set; }

        /// <summary>
        /// Gets or sets the SperrVermerk value.
        /// </summary>
        public int? SperrVermerk { get; set; }

        /// <summary>
        /// Gets or sets the SperrVermerkText value.
        /// </summary>
        public string SperrVermerkText { get; set; }

        /// <summary>
        /// Gets or sets the Hinweis value.
        /// </summary>
        public string Hinweis { get; set; }

        /// <summary>
        /// Gets or sets the Briefanrede value.
        /// </summary>
        public int? Briefanrede { get; set; }

        /// <summary>
        /// Gets or sets the Selekt1 value.
        /// </summary>
        public int? Selekt1 { get; set; }

        /// <summary>
        /// Gets or sets the Selekt2 value.
        /// </summary>
        public int? Selekt2 { get; set; }

        /// <summary>
        /// Gets or sets the DebitKreditNr value.
        /// </summary>
        public double? DebitKreditNr { get; set; }

        /// <summary>
        /// Gets or sets the MahnSperre value.
        /// </summary>
        public bool MahnSperre { get; set; }

        /// <summary>
        /// Gets or sets the MwStPflicht value.
        /// </summary>
        public bool MwStPflicht { get; set; }

        /// <summary>
        /// Gets or sets the Waehrung value.
        /// </summary>
        public string Waehrung { get; set; }

        /// <summary>
        /// Gets or sets the AbteilungsNr value.
        /// </summary>
        public int? AbteilungsNr { get; set; }

        /// <summary>
        /// Gets or sets the KST value.
        /// </summary>
        public string KST { get; set; }

        /// <summary>
        /// Gets or sets the SonderFaktor value.
        /// </summary>
        public short? SonderFaktor { get; set; }

        /// <summary>
        /// Gets or sets the GenerellerNachlass value.
        /// </summary>
        public float? GenerellerNachlass { get; set; }

        /// <summary>
        /// Gets or sets the ZahlungsKondition value.
        /// </summary>
        public short? ZahlungsKondition { get; set; }

        /// <summary>
        /// Gets or sets the UserErfasst value.
        /// </summary>
        public string UserErfasst { get; set; }

        /// <summary>
        /// Gets or sets the DatumErfasst value.
        /// </summary>
        public DateTime? DatumErfasst { get; set; }

        /// <summary>
        /// Gets or sets the UserAenderung value.
        /// </summary>
        public string UserAenderung { get; set; }

        /// <summary>
        /// Gets or sets the DatumAenderung value.
        /// </summary>
        public DateTime? DatumAenderung { get; set; }

        /// <summary>
        /// Gets or sets the UserLetzterZugriff value.
        /// </summary>
        public string UserLetzterZugriff { get; set; }

        /// <summary>
        /// Gets or sets the DatumLetzterZugriff value.
        /// </summary>
        public DateTime? DatumLetzterZugriff { get; set; }

        /// <summary>
        /// Gets or sets the SyncDate value.
        /// </summary>
        public string SyncDate { get; set; }

        /// <summary>
        /// Gets or sets the Kontakt1 value.
        /// </summary>
        public int? Kontakt1 { get; set; }

        /// <summary>
        /// Gets or sets the Kontakt2 value.
        /// </summary>
        public int? Kontakt2 { get; set; }

        /// <summary>
        /// Gets or sets the Kontakt3 value.
        /// </summary>
        public int? Kontakt3 { get; set; }

        /// <summary>
        /// Gets or sets the UmsatzSteuerID value.
        /// </summary>
        public string UmsatzSteuerID { get; set; }

        /// <summary>
        /// Gets or sets the EigeneKundenNr value.
        /// </summary>
        public string EigeneKundenNr { get; set; }

        /// <summary>
        /// Gets or sets the KreditLimit value.
        /// </summary>
        public decimal? KreditLimit { get; set; }

        /// <summary>
        /// Gets or sets the Bank value.
        /// </summary>
        public int? Bank { get; set; }

        /// <summary>
        /// Gets or sets the KtoNr value.
        /// </summary>
        public string KtoNr { get; set; }

        /// <summary>
        /// Gets or sets the KtoNrN value.
        /// </summary>
        public string KtoNrN { get; set; }

        /// <summary>
        /// Gets or sets the InfoText value.
        /// </summary>
        public string InfoText { get; set; }

        /// <summary>
        /// Gets or sets the BenutzerFeld1 value.
        /// </summary>
        public string BenutzerFeld1 { get; set; }

        /// <summary>
        /// Gets or sets the BenutzerFeld2 value.
        /// </summary>
        public string BenutzerFeld2 { get; set; }

        /// <summary>
        /// Gets or sets the BenutzerFeld3 value.
        /// </summary>
        public string BenutzerFeld3 { get; set; }

        /// <summary>
        /// Gets or sets the BenutzerFeld4 value.
        /// </summary>
        public string BenutzerFeld4 { get; set; }

        /// <summary>
        /// Gets or sets the BenutzerFeld5 value.
        /// </summary>
        public string BenutzerFeld5 { get; set; }

        /// <summary>
        /// Gets or sets the FibuStatus value.
        /// </summary>
        public short? FibuStatus { get; set; }

        /// <summary>
        /// Gets or sets the Latitude value.
        /// </summary>
        public double? Latitude { get; set; }

        /// <summary>
        /// Gets or sets the Longitude value.
        /// </summary>
        public double? Longitude { get; set; }

        /// <summary>
        /// Gets or sets the AusgenommeneKostenarten value.
        /// </summary>
        public string AusgenommeneKostenarten { get; set; }

        /// <summary>
        /// Gets or sets the IBAN value.
        /// </summary>
        public string IBAN { get; set; }
    }
}
