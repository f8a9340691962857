/*
 * Describes one search option: a display name, its type, the minimum input length, and a function
 * that narrows a BelegData list.
 */
using System;
using System.Collections.Generic;
using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitor.ViewModels;
public class RechnungSearchListItem
{
    public string Name { get; set; }
    public Func<List<BelegData>, List<BelegData>> Func { get; set; }
    public RechnungSearchType Typ { get; set; }
    public int MinSearchLength { get; set; }
}
