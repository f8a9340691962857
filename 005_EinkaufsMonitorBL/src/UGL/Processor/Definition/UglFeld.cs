namespace EinkaufsMonitorBL.UGL.Processor.Definition;

/// <summary>
/// The letter codes describe the field content: N numeric, C date, X free text.
/// </summary>
public enum UglFeldTyp
{
    // ReSharper disable InconsistentNaming
    N,//numerisch
    C,//Datum
    X //Zeichen Schriftfeld
    // ReSharper restore InconsistentNaming
}

/// <summary>
/// Von and Laenge give a field's position and width within a record; Nachkommastellen gives the
/// decimal places of numeric fields.
/// </summary>
public record UglFeld(int Von, int Laenge, UglFeldTyp FeldTyp, int Nachkommastellen, string Inhalt, string Bedeutung)
{
    public override string ToString()
    {
        return $"{Bedeutung};Von {Von}; Länge {Laenge}; NKS {Nachkommastellen}; Typ {FeldTyp}";
    }
}
