/*
 * Value type of a UGL field: text or number.
 */
namespace EinkaufsMonitor.BL.UGL.Processor.Definition;

public enum UglFeldTyp
{
    Text,
    Nummer
};
