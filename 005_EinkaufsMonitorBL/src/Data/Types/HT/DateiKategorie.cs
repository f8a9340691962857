/*
 * Kind of attached file: a viewing document, structured data, or both combined, numbered 0 to 2.
 */
namespace EinkaufsMonitorBL.Data.Types.HT;

public enum DateiKategorie
{
    Anschauungsdokument = 0,
    StrukturierteDaten = 1,
    BeidesKombiniert = 2
}
