/*
 * Plain data classes with no behaviour of their own. A header row carries document identity, two
 * net totals and a list of line items; each line item pairs invoice and reference prices and
 * invoice and delivery-note quantities; a separate record holds one reference price per project,
 * supplier, article and kind.
 */
using Serilog;
using SqlSugar;
using System;
using System.Collections.Generic;

namespace EinkaufsMonitor.ViewModels
{
    public class PK_Zeile
    {
        public PK_Status Status { get; set; }
        public string StatusText { get; set; }
        public string Projekt { get; set; }
        public string Lieferant { get; set; }   
        public string RechnungsNr { get; set; }
        public string LieferscheinNr { get; set; }
        public DateTime Datum { get; set; }
        public decimal NettoBetragRechnung { get; set; }
        public decimal NettoBetragReferenz { get; set; }
        public Guid BelegId {  get; set; }
        /// <summary>
        /// Has no initializer, so it stays null until a list is assigned.
        /// </summary>
        public List<PK_Position> Positionen { get; set; }

    }

    public class PK_Position
    {

        public PK_Status Status { get; set; }
        public string StatusText { get; set; }
        public decimal Position { get; set; }
        public string Artikelnummer { get; set; }
        public string Artikelname { get; set; }
        public string Artikelbeschreibung { get; set; }
        public string  PreisReferenzArt { get; set; }   
        /// <summary>
        /// Kept beside the invoice price so each line carries both values for comparison.
        /// </summary>
        public decimal PreisAusReferenz { get; set; }
        public decimal PreisAusRechnung { get; set; }
        /// <summary>
        /// Invoice quantity and delivery-note quantity are stored separately.
        /// </summary>
        public decimal MengeAusRechnung { get; set; }
        public decimal MengeAusLieferschein { get; set; }
    }


    public class Preisreferenz
    {
        public string Projekt { get; set; }   
        public string Lieferant { get; set; } 
        public string Artikelnummer { get; set; }
        public string ReferenzArt { get; set; }
        public decimal Preis { get; set; }  


    }
}
