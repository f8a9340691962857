/*
 * Manages Grosshaendler records: the enabled list, loading all, saving, deleting, lookup by
 * creditor or customer number, and a change event.
 */
using System;
using System.Collections.Generic;
using EinkaufsMonitorBL.Data.Types;

namespace EinkaufsMonitorBL.Services;

public interface IGHService
{
    List<Grosshaendler> EnabledGHs { get; }

    event EventHandler<GHsChangedArgs>? GHsChanged;

    void DeleteGh(Grosshaendler gh);

    List<Grosshaendler> GetAllGhs();

    void SaveGh(Grosshaendler gh);

    Grosshaendler? GetGhByKreditorNr(string kreditorNr);

    Grosshaendler? GetGhByKundenNr(string kundenNr);

    void InvokeGHsChanged();
}
