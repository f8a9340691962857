/*
 * Describes one fixed-width record field: start, length, text or number type, decimal places,
 * content and meaning.
 */
namespace EinkaufsMonitorBL.UGL.Processor.Definition;

public enum UglFeldTyp
{
    Text,
    Nummer
}

public record UglFeld(int Von, int Laenge, UglFeldTyp FeldTyp, int Nachkommastellen, string Inhalt, string Bedeutung)
{
    public override string ToString()
    {
        // Semicolon-separated summary, meaning first, suitable for logs.
        return $"{Bedeutung};Von {Von}; Länge {Laenge}; NKS {Nachkommastellen}; Typ {FeldTyp}";
    }
}
