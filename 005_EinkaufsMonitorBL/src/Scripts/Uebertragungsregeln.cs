using System.Collections.Generic;

namespace EinkaufsMonitorBL.Scripts
{
    /// <summary>
    /// Container-Klasse für mehrere Regeln.
    /// Diese Klasse repräsentiert beispielsweise die Gesamtsammlung
    /// aller Übertragungsregeln, die per JSON gelesen oder geschrieben werden.
    /// </summary>
    public class UebertragungsRegeln
    {
        /// <summary>
        /// Liste der einzelnen Regeln (Bedingung + Aktionen).
        /// </summary>
        public List<Regel> Regeln { get; set; } = new List<Regel>();
    }

    /// <summary>
    /// Repräsentiert eine einzelne Übertragungsregel.
    /// Enthält eine Bedingung sowie eine Liste von Aktionen.
    /// </summary>
    public class Regel
    {
        /// <summary>
        /// Die auszuwertende Bedingung in C#-Expression-Syntax.
        /// </summary>
        public string Bedingung { get; set; } = string.Empty;

        /// <summary>
        /// Liste der Aktionen, die ausgeführt werden sollen, wenn die Bedingung erfüllt ist.
        /// </summary>
        public List<Aktion> Aktionen { get; set; } = new List<Aktion>();
    }

    /// <summary>
    /// Repräsentiert eine einzelne Aktion.
    /// Enthält die Ziel-Eigenschaft (Feld) sowie den auszuwertenden Wert (C#-Ausdruck).
    /// </summary>
    public class Aktion
    {
        /// <summary>
        /// Ziel-Eigenschaft, z.B. "Beleg.Ursprungsland".
        /// </summary>
        public string Feld { get; set; } = string.Empty;

        /// <summary>
        /// Ausdruck zur Ermittlung des Zielwerts.
        /// </summary>
        public string Wert { get; set; } = string.Empty;
    }
}
