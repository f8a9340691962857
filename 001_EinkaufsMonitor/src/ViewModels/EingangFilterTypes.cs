/*
 * Inbox filter choices; explicit values differ from declaration order, and ZurPruefung is zero.
 */
namespace EinkaufsMonitor.ViewModels;

public enum EingangFilterTypes
{Alle = 100, FormalFehlerhaft = 10, Eingang = 1, ZurPruefung = 0}
