/*
 * Maps one wholesaler's settings to the Grosshaendler table: an activation flag, catalog and
 * address identifiers, text encodings for both transfer directions, (S)FTP connection data and
 * directories, and customer, supplier and VAT numbers.
 */
using SolmeRo.Common.Data;
using SolmeRo.Common.Data.Types;
using Newtonsoft.Json;
using SqlSugar;

namespace EinkaufsMonitor.BL.Data.Types;

[SugarTable("Grosshaendler", "Grosshaendler", IsDisabledDelete = true)]
public class Grosshaendler : Base
{
	public bool Aktiv { get; set; }

	/// <summary>
	/// Stored in column Kurzbezeichnung, so the property name and the database column differ;
	/// AdrKuerzel likewise lives in column Name.
	/// </summary>
	[SugarColumn(ColumnName = "Kurzbezeichnung")]
	public string KatalogName { get; set; }

	[SugarColumn(ColumnName = "Name")]
	public string AdrKuerzel { get; set; }

	[SugarColumn(IsNullable = true)]
	public string? Info { get; set; }

	public string VomGHEncoding { get; set; } = "850";
	public string ZumGHEncoding { get; set; } = "850";

	public bool SFTP { get; set; }
	[SugarColumn(IsNullable = true)]
	public string? FTPServer { get; set; }
	[SugarColumn(IsNullable = true)]
	public string? FTPUser { get; set; }
	[SugarColumn(IsNullable = true)]
	public string? FTPPassword { get; set; }

	[SugarColumn(IsNullable = true)]
	public string? FTPDownloadDirectory { get; set; }

	[SugarColumn(IsNullable = true)]
	public string? FTPUploadDirectory { get; set; }

	[SugarColumn(IsNullable = true)]
	public string? ZugFerdDownloadDirectory { get; set; }

	[SugarColumn(IsNullable = true)]
	public string? KundenNrHW { get; set; }
	
	[SugarColumn(IsNullable = true)]
	public string? LieferantenNrGH { get; set; }

	/// <summary>
	/// Neither stored nor serialized. Reading decodes FTPPassword through PasswordHelper, and
	/// writing stores the encoded value there, so only FTPPassword reaches the database.
	/// </summary>
	[SugarColumn(IsIgnore = true)]
	[JsonIgnore]
	public string? FTPPasswordDecoded
	{
		get { return PasswordHelper.Decode(FTPPassword); }
		set { FTPPassword = PasswordHelper.Encode(value); }
	}

	[SugarColumn(IsNullable = true)]
	public string? UsStId { get; set; }

	[SugarColumn(IsNullable = true)]
	public bool KWP_eRechnungskontrolle { get; set; }
}
