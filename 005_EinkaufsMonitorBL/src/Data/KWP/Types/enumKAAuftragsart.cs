namespace EinkaufsMonitorBL.Data.KWP.Types;

/// <summary>
/// Vorgangs-/Bezugsart eines KWP-Archiveintrags (ArchivHeader.HVorgangsArtWartung,
/// HBezugsArtWartung1/2). The numbers are stored in the KWP database, so keep them fixed.
/// </summary>
public enum enumKAAuftragsart
{
    Lieferant = 2
}
