/*
 * Maps rows of the UglAccounts table to a SqlSugar entity, one property per column, and is read
 * through the accessor in KwpDataAccessAdressen.
 */
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.KWP.Types;

/// <summary>
/// From table UglAccounts
/// </summary>
[SugarTable("UglAccounts")]
public class UglAccounts
{
    /// <summary>
    /// A database-generated identity key, so SqlSugar leaves it out of inserts.
    /// </summary>
    [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
    public int UglAccountID { get; set; }

    /// <summary>
    /// Non-nullable members such as this one start as false or 0 on a new instance, while the
    /// nullable ones start as null.
    /// </summary>
    public bool KeepRemoteFilesAfterDownload { get; set; }

    public string? ServerAddress { get; set; }

    public int? Port { get; set; }

    public string? Username { get; set; }

    public string? Password { get; set; }

    public byte FileServerProtokoll { get; set; }

    public byte? FtpMode { get; set; }

    public byte? FtpSecure { get; set; }

    public string? RemoteDirIN { get; set; }

    public string? RemoteDirOUT { get; set; }

    public string? ValidForMandant { get; set; }

    public bool LoadOR { get; set; }

    public bool LoadPA { get; set; }

    public bool LoadAA { get; set; }

    public bool LoadAB { get; set; }

    public bool LoadLS { get; set; }

    public bool LoadLF { get; set; }

    public bool LoadRG { get; set; }

    public bool LoadMO { get; set; }

    public string? LocalDirIN { get; set; }

    public string? LocalDirOUT { get; set; }

    public string? AdrNrGes { get; set; }

    public bool CyclicDownloadDisabled { get; set; }

    public int DeleteUnloadedFilesAfterDays { get; set; }
}
