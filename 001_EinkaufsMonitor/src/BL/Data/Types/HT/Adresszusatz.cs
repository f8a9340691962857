/*
 * Pairs a label with its content as one extra address line.
 */
namespace EinkaufsMonitor.BL.Data.Types.HT
{
    public class Adresszusatz
    {
        public string? Bezeichnung { get; set; }
        public string? Inhalt { get; set; }
    }
}
