/*
 * Review-status filter choices numbered 0 to 6, with Alle as default zero.
 */
namespace EinkaufsMonitor.ViewModels;

public enum StatusFilterTypes
{    Alle = 0,    NurUngeprueft = 1,    UngeprueftOderNichtFreigegeben = 2,    NichtFreigegeben = 3,    NurFreigegebenMitAnmerkung = 4,    NurFreigegeben = 5,    NurInKlaerung = 6}
