/*
 * Analyses a Beleg from UGL or ZUGFeRD data, exposes a found flag and analysis infos, and handles
 * the result.
 */
using EinkaufsMonitorBL.Data.Types.HT;

namespace EinkaufsMonitorBL.Import;

public interface IKostentraegerAnalyserService
{
    bool FoundData { get; }

    void AnalyzeUgl(Beleg beleg);

    void AnalyzeZugferd(Beleg beleg);

    bool HandleKostentraegerAnalyseResult(Beleg beleg);

    KtAnalyseInfos AnalyseInfos { get; }
}
