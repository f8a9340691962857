/*
 * Describes one fixed-width UGL field: start, length, type, decimal places, content and meaning.
 */
namespace EinkaufsMonitor.BL.UGL.Processor.Definition
{
    public record UglFeld(int Von, int Laenge, UglFeldTyp FeldTyp, int Nachkommastellen, string Inhalt, string Bedeutung)
    {
        public override string ToString()
        {
            return $"{Bedeutung};Von {Von}; Länge {Laenge}; NKS {Nachkommastellen}; Typ {FeldTyp}";
        }
    }
}
