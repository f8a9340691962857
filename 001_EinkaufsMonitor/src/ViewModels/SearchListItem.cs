/*
 * Bundles a name, a SearchType and a function that turns a string into a list of Beleg.
 */
using EinkaufsMonitorBL.Data.Types.HT;
using System;
using System.Collections.Generic;

namespace EinkaufsMonitor.ViewModels
{
    public class SearchListItem
    {
        public string Name { get; set; }
        public Func<string, List<Beleg>> Func { get; set; }
        public SearchType Typ { get; set; }
    }
   
}
