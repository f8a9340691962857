using System.Data;
using EinkaufsMonitor.BL.Data.Types.UGL;
using EinkaufsMonitor.BL.UGL.Processor.Definition;

namespace EinkaufsMonitor.BL.UGL.Processor.Export
{
    /// <summary>
    /// This class builds one fixed-width UGL record per DTO, one method per record type. Each field
    /// is formatted through its UglFeld definition, then the whole line is padded to the record
    /// length for the version.
    /// </summary>
    public class DtoToUgl
    {
        /// <summary>
        /// Fields are appended in the order of ADR_Definiton, and i walks that array. Reordering or
        /// skipping a call misaligns every later field with its definition.
        /// </summary>
        public static string DtoToAdr(Adresse adr, Version uglVersion)
        {
            var line = string.Empty;
            var i = 0;

            // ADR

            // Adressart
            // immer 'ADR'	

            line += SetString("ADR", UglFormat.ADR_Definiton[i++]);

            // NameZ1
            // Der Name der Firma (Zeile 1) und der erweiterte Firmenname wird für Abstimmung benötigt.	

            line += SetString(adr.Name1, UglFormat.ADR_Definiton[i++]);

            // KontaktZ2	
            line += SetString(adr.Name2, UglFormat.ADR_Definiton[i++]);
            // NameZ3
            // Der Name der Firma (Zeile 3) und der erweiterte Firmenname wird für Abstimmung benötigt.	
            line += SetString(adr.Name3, UglFormat.ADR_Definiton[i++]);

            // Strasse		
            line += SetString(adr.Strasse, UglFormat.ADR_Definiton[i++]);

            // LandKennz
            // Landkennzeichen gemäß DIN 53238,

            line += SetString(adr.Land, UglFormat.ADR_Definiton[i++]);

            // PLZ
            // Postleizahl wird aus dem Plan-Stamm geholt. Wenn PLZ nicht vorhanden oder die Ausfüllung nach DIN nicht gegeben ist, dann hat PLZ gedruckt zu werden.	

            line += SetString(adr.PLZ, UglFormat.ADR_Definiton[i++]);

            // Ort
            // Ort ist Firmensitz des z.Zt. bearbeitenden Werkes, auch wenn eventuell der Bedarf von einem anderen Ort angegeben ist. 	

            line += SetString(adr.Ort, UglFormat.ADR_Definiton[i++]);

            // Versions below 5 stop after Ort. The four trailing fields exist only from version 5
            // on, so the definition array must hold them at the end.
            if (uglVersion.Major < 5)
            {
                line = SetToFixedLength(line, uglVersion);
                return line;
            }
            else
            {
                // Koordinaten
                line += SetString(adr.GPS, UglFormat.ADR_Definiton[i++]);

                // Format
                line += SetString(adr.Format, UglFormat.ADR_Definiton[i++]);

                // Lieferkontakt
                line += SetString(adr.Lieferkontakt, UglFormat.ADR_Definiton[i++]);

                // Lieferhinweis
                line += SetString(adr.Lieferhinweis, UglFormat.ADR_Definiton[i++]);

                line = SetToFixedLength(line, uglVersion);
                return line;
            }
        }

        public static string DtoToEnd(Ende end, Version uglVersion)
        {
            var line = string.Empty;
            var i = 0;

            // Remarks
            // gesetzt bei Ende der Übertragung
            line += SetString("END", UglFormat.END_Definition[i++]);

            // Zusatztext1
            line += SetString(end.Zusatztext1, UglFormat.END_Definition[i++]);

            // Zusatztext2
            line += SetString(end.Zusatztext2, UglFormat.END_Definition[i++]);

            // Zusatztext3
            line += SetString(end.Zusatztext3, UglFormat.END_Definition[i++]);

            // Zusatztext4
            line += SetString(end.Zusatztext4, UglFormat.END_Definition[i++]);

            return SetToFixedLength(line, uglVersion);
        }

        public static string DtoToKop(Kopf kop, Version uglVersion)
        {
            var line = string.Empty;
            var i = 0;

            // Remarks
            // Satzart: KOP
            line += SetString("KOP", UglFormat.KOP_Definiton[i++]);

            // Remarks
            // Kunden-Nummer: 
            line += SetString(kop.KundenNr, UglFormat.KOP_Definiton[i++]);

            // Remarks
            // Lieferanten-Nummer: 
            line += SetString(kop.LieferantenNr, UglFormat.KOP_Definiton[i++]);

            // Remarks
            line += SetString(kop.AnfrageArt, UglFormat.KOP_Definiton[i++]);

            // Remarks
            // Kundenauftragsnummer
            line += SetString(kop.KundenauftragsNr, UglFormat.KOP_Definiton[i++]);

            // Remarks
            // Auftragstext vom HW übertragen oder Auftragsnummer beim Kunden
            line += SetString(kop.Kundenauftragstext, UglFormat.KOP_Definiton[i++]);

            // Remarks
            // Vorgangsnummer: 
            line += SetString(kop.VorgangsNr, UglFormat.KOP_Definiton[i++]);

            // Remarks
            // Lieferdatum: Wunschtermin des HW
            line += SetString(kop.LieferDatum, UglFormat.KOP_Definiton[i++]);

            // Remarks
            // Währung: 
            line += SetString(kop.Waehrung, UglFormat.KOP_Definiton[i++]);

            // Remarks
            // Versionsnummer: 
            line += SetString(kop.VersionsNr, UglFormat.KOP_Definiton[i++]);

            // Remarks
            // Sachbearbeiter
            // ( bei Nicht-schreiben muß im Nachtrag mitgeteilt werden)([vom HW übertragen](nicht bei Preisazfrage))	
            line += SetString(kop.Sachbearbeiter, UglFormat.KOP_Definiton[i++]);

            // Remarks
            // Vorgangdatum: bei Lieferschein-Final das LFS / Abrechnungsdatum
            line += SetString(kop.VorgangsDatum, UglFormat.KOP_Definiton[i++]);

            // The last three fields are appended only for major version 5 and up. Older versions
            // end after VorgangsDatum.
            if (uglVersion.Major < 5)
            {
                line = SetToFixedLength(line, uglVersion);
                return line;
            }
            else
            {
                // Besteller
                line += SetString(kop.Besteller, UglFormat.KOP_Definiton[i++]);

                // Komplett
                line += SetString(kop.Komplett, UglFormat.KOP_Definiton[i++]);

                // Kommision
                line += SetString(kop.Kommision, UglFormat.KOP_Definiton[i++]);
                line = SetToFixedLength(line, uglVersion);
                return line;
            }
        }

        public static string DtoToPoa(Position poa, Version uglVersion)
        {
            var line = string.Empty;
            var i = 0;

            // Remarks
            // delimited / Aufspaltung
            line += SetString("POA", UglFormat.POA_Definition[i++]);

            // Remarks
            // Positions-Nummer 
            line += SetNumber(poa.PosNrHw, UglFormat.POA_Definition[i++]);

            // Remarks
            // Positions-Nummer 
            line += SetNumber(poa.PosNrGH, UglFormat.POA_Definition[i++]);

            // Remarks
            // Besteller-Artikel-Nummer		
            line += SetString(poa.ArtikelNr, UglFormat.POA_Definition[i++]);

            // Remarks
            // Auftragsmenge
            line += SetNumber(poa.AuftragsMenge, UglFormat.POA_Definition[i++]);

            // Remarks
            // Artikel-Bezeichnung		
            line += SetString(poa.ArtikelBezeichnung1, UglFormat.POA_Definition[i++]);

            // Remarks
            // Artikel-Bezeichnung the Erweiterung des vorhergegangenen Textes		
            line += SetString(poa.ArtikelBezeichnung2, UglFormat.POA_Definition[i++]);

            // Remarks
            // Preis pro Preiseinheit inkl MwSt	
            line += SetNumber(poa.EinzelpreisBruttoJePE, UglFormat.POA_Definition[i++]);

            // Remarks
            // Preiseinheit		
            line += SetString(poa.Preiseinheit, UglFormat.POA_Definition[i++]);

            // Remarks
            // Nettowert Position ohne reduzierte Zuschläge
            line += SetNumber(poa.NettoPosWertGes, UglFormat.POA_Definition[i++]);

            // Remarks
            // Rabatt in % (1. Zeile auf Button: "Rabatt" und "%" )
            line += SetNumber(poa.Rabatt1, UglFormat.POA_Definition[i++]);

            // Remarks
            // Rabatt in % (2. Zeile auf Button: "B" und "%" )
            line += SetNumber(poa.Rabatt2, UglFormat.POA_Definition[i++]);

            // Remarks
            // Leistungsverzeichnisnummer des Kunden
            line += SetString(poa.LeistungsVerzeichnisNr, UglFormat.POA_Definition[i++]);

            // Remarks
            // Positions-Kennzeichen
            // erlaubt sind Eingabe sind:	
            line += SetString(poa.PositionsKennzeichen, UglFormat.POA_Definition[i++]);

            // Remarks
            // Positionstyp
            // erlaubt sind Eingabe sind:	
            line += SetString(poa.PositionsTyp, UglFormat.POA_Definition[i++]);

            // Remarks
            // Technische Klärung
            // erlaubt sind Eingabe sind:	
            line += SetString(poa.TechnischeKlaerung, UglFormat.POA_Definition[i++]);

            // Remarks
            // Mengeneinheitc
            line += SetString(poa.Mengeneinheit, UglFormat.POA_Definition[i++]);

            // Remarks
            // Preiskennzeichen	
            // erlaubt sind Eingabe sind:	
            line += SetString(poa.PreisKennzeichen, UglFormat.POA_Definition[i++]);

            // Remarks
            // Lagerungskennzeichen	
            // erlaubt sind Eingabe sind:	
            line += SetString(poa.LagerKennzeichen, UglFormat.POA_Definition[i++]);

            // MwSTProzent and Abschlagskennzeichen are written only for major version 5 and up.
            if (uglVersion.Major < 5)
            {
                line = SetToFixedLength(line, uglVersion);
                return line;
            }
            else
            {
                // MwSTProzent
                line += SetNumber(poa.MwSTProzent, UglFormat.POA_Definition[i++]);

                // Abschlagskennzeichen
                line += SetString(poa.Abschlagskennzeichen, UglFormat.POA_Definition[i++]);
                line = SetToFixedLength(line, uglVersion);
                return line;
            }
        }

        public static string DtoToPot(PositionText pot, Version uglVersion)
        {
            var line = string.Empty;
            var i = 0;
            // This is the same pattern as the other records in a single expression. The operands
            // are evaluated left to right, so i still advances in field order.
            return SetToFixedLength(
                line + SetString("POT", UglFormat.POT_Definition[i++]) +
                SetNumber(pot.PosNrHw, UglFormat.POT_Definition[i++]) +
                SetNumber(pot.PosNrGH, UglFormat.POT_Definition[i++]) +
                SetString(pot.Infotext1, UglFormat.POT_Definition[i++]) +
                SetString(pot.Infotext2, UglFormat.POT_Definition[i++]) +
                SetString(pot.Infotext3, UglFormat.POT_Definition[i++]) +
                SetString(pot.LeistungsverzeichnisNummer, UglFormat.POT_Definition[i++]) +
                SetString(pot.KennzeichnungTextanfang, UglFormat.POT_Definition[i++]), uglVersion);
        }

        public static string DtoToPoz(PositionZuschlag poz, Version uglVersion)
        {
            var line = string.Empty;
            var i = 0;
            return SetToFixedLength(
                line + SetString("POZ", UglFormat.POZ_Definition[i++]) +
                SetNumber(poz.PosNrHw, UglFormat.POZ_Definition[i++]) +
                SetNumber(poz.PosNrGH, UglFormat.POZ_Definition[i++]) +
                SetString(poz.Zuschlagstyp, UglFormat.POZ_Definition[i++]) +
                SetString(poz.Zuschlagsbezeichnung, UglFormat.POZ_Definition[i++]) +
                SetNumber(poz.Tagespreis, UglFormat.POZ_Definition[i++]) +
                SetNumber(poz.NettoPositionswert, UglFormat.POZ_Definition[i++]), uglVersion);
        }

        public static string DtoToRgd(Rechnung rgd, Version uglVersion)
        {
            var line = string.Empty;
            var i = 0;

            // Remarks
            // Satzart für Rechnung
            line += SetString("RGD", UglFormat.RGD_Definition[i++]);

            // Remarks
            // 6 The Rechnung Nummer von dem Company	
            line += SetString(rgd.RechnungsNrGH, UglFormat.RGD_Definition[i++]);

            // Remarks
            // Belegart		
            line += SetString(rgd.Belegart, UglFormat.RGD_Definition[i++]);

            // Remarks
            // Systemdatum		
            line += SetString(rgd.Belegdatum, UglFormat.RGD_Definition[i++]);

            // Remarks
            // Währung Nummer is ISO 3		
            line += SetString(rgd.WaehrungKennzeichen, UglFormat.RGD_Definition[i++]);

            // Remarks
            // Betrag inkl MwSt		
            line += SetNumber(rgd.BruttoRechnungsBetrag, UglFormat.RGD_Definition[i++]);

            // Remarks
            // Ust-Betrag		
            line += SetNumber(rgd.MWSTBetrag, UglFormat.RGD_Definition[i++]);

            // Remarks
            // Umsatzsteuer in Prozent
            if (uglVersion.Major > 4)
            {
                line += SetString( "", UglFormat.RGD_Definition[i++]);
            }
            else
            {
                line += SetNumber(rgd.MWSTProzent, UglFormat.RGD_Definition[i++]);
            }

            // Remarks
            // Warenwert [Netto] nach reduzierte Zuschläge Abzug
            line += SetNumber(rgd.NettoWarenwert, UglFormat.RGD_Definition[i++]);

            // Remarks
            // SkontoBetrag1
            line += SetNumber(rgd.SkontoBetrag1, UglFormat.RGD_Definition[i++]);

            // Remarks
            // SkontoProzent1
            line += SetNumber(rgd.SkontoProzent1, UglFormat.RGD_Definition[i++]);

            // Remarks
            // SkontoDatum1
            line += SetString(rgd.SkontoDatum1, UglFormat.RGD_Definition[i++]);

            // Remarks
            // SkontoBetrag2
            line += SetNumber(rgd.SkontoBetrag2, UglFormat.RGD_Definition[i++]);

            // Remarks
            // SkontoProzent2
            line += SetNumber(rgd.SkontoProzent2, UglFormat.RGD_Definition[i++]);

            // Remarks
            // SkontoDatum2
            line += SetString(rgd.SkontoDatum2, UglFormat.RGD_Definition[i++]);

            // Remarks
            // NettoFaelligkeitsdatum
            line += SetString(rgd.NettoFaelligkeitsDatum, UglFormat.RGD_Definition[i++]);

            // Remarks
            // Skontofaehigerbetrag
            line += SetNumber(rgd.SkontofaehigerBetrag, UglFormat.RGD_Definition[i++]);

            line = SetToFixedLength(line, uglVersion);
            return line;
        }

        /// <summary>
        /// Every DtoTo method ends here, so each record it returns has one fixed width for the
        /// given version.
        /// </summary>
        private static string SetToFixedLength(string zeile, Version uglVersion)
        {
            // Version 4 and earlier use 200 characters per record, and major version 5 and up use
            // 350. The version in the request type table has no effect here.
            var maxlaenge = 200;
            if (uglVersion.Major >= 5)
            {
                maxlaenge = 350;
            }
            // The error fires only when the line is too long. A shorter line is padded on the
            // right with spaces, never cut.
            if (zeile.Length > maxlaenge)
            {
                throw new DataException($"Zeilenlänge überschreitet erlaubtes Maximum von {maxlaenge}");
            }
            // Every record is padded on the right with spaces to exactly maxlaenge characters,
            // e.g. 200 under version 4 and 350 under version 5. A line of exactly maxlaenge
            // characters passes the check above and keeps that length after padding.
            return string.Format($"{{0,-{maxlaenge}}}", zeile);
        }

        /// <summary>
        /// Text formatting and number formatting are delegated per field, using the field's length,
        /// type and decimal places.
        /// </summary>
        private static string SetString(string wert, UglFeld uglFeld) => Tools.WriteUglDatenText(wert, uglFeld);

        private static string SetNumber(decimal wert, UglFeld uglFeld) => Tools.WriteUglDatenNummer(wert, uglFeld);
    }
}
