/*
 * Produces PDF streams that carry a source file, declared as text/xml, as an embedded attachment.
 * CreatePdfFromBeleg first renders a Beleg as an invoice PDF, while AddAttachmentToPdf starts from
 * a given PDF. Both then write the PDF and the attachment to GUID-named files in a temp folder and
 * let QuestPDF's DocumentOperation embed the attachment into a new file. That file is copied into
 * a MemoryStream rewound to the start, and the temp files are deleted. The caller owns the
 * returned stream; the input streams are not disposed here.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using EinkaufsMonitor.ViewModels.Data;
using EinkaufsMonitor.BL.Data.Types.HT;
using EinkaufsMonitor.BL.ZugFerd;
using s2industries.ZUGFeRD;
using System;
using System.Collections.Generic;
using System.IO;
using SolmeRo.Common.Misc;

namespace EinkaufsMonitor.BL.PDF;

	public class OrderItem
	{
		public string Name { get; set; }
		public decimal Price { get; set; }
		public int Quantity { get; set; }
	}

	public class Address
	{
		public string CompanyName { get; set; }
		public string Street { get; set; }
		public string City { get; set; }
	}

	public static class PdfFromBeleg
	{
		/// <summary>
		/// The attachment stream must be seekable, since it is rewound without checking CanSeek
		/// before copying.
		/// </summary>
		public static Stream CreatePdfFromBeleg(Beleg beleg, Stream fileToAttach, string fileNameToAttach)
		{
			var model = new BelegData(beleg);
			var document = new InvoiceDocument(model);

			// Every call uses fresh GUID file names, so concurrent calls sharing the EM_PDF folder
			// do not overwrite each other's files.
			var ApplicationTempDirectory = Path.Combine(Path.GetTempPath(), "EM_PDF");
			FileEx.EnsureDirectoryExists(ApplicationTempDirectory);

			//Erstellung des PDFs als ein Temp-File
			var pdfTempFileName = Path.Combine(ApplicationTempDirectory, $"{Guid.NewGuid():N}.pdf");
			document.GeneratePdf(pdfTempFileName);
			
			//Schreiben des Attachments als FileStream in eine Temp-Datei
			var xmlTempFileName = Path.Combine(ApplicationTempDirectory, $"{Guid.NewGuid():N}.xml"); // das Original von ByteArray im mem-Stream nach File
			var xmlFileName = Path.GetFileName(xmlTempFileName);
			using (var source = new FileStream(xmlTempFileName, FileMode.Create, FileAccess.Write))
			{
				fileToAttach.Seek(0, SeekOrigin.Begin);
				fileToAttach.CopyTo(source);
			}

			//Erstelen der Outputdatei mit Attachment
			string outputPdfTempFileName = Path.Combine(ApplicationTempDirectory, $"{Guid.NewGuid():N}.pdf");
			// The attachment shows in the PDF under fileNameToAttach, not the temp file name, and
			// is marked as an alternative representation of the document.
			QuestPDF.Fluent.DocumentOperation.DocumentAttachment attachment = new QuestPDF.Fluent.DocumentOperation.DocumentAttachment()
			{
				Key = "Belegquelle",
				FilePath = xmlTempFileName,
				AttachmentName = fileNameToAttach,
				MimeType = "text/xml",
				Description = "Belegquelle",
				Relationship = QuestPDF.Fluent.DocumentOperation.DocumentAttachmentRelationship.Alternative,
				CreationDate = DateTime.UtcNow,
                ModificationDate = DateTime.UtcNow
			};
			// DocumentOperation works on file paths, which is why the PDF and the attachment were
			// written to disk first.
			QuestPDF.Fluent.DocumentOperation.LoadFile(pdfTempFileName).AddAttachment(attachment).Save(outputPdfTempFileName);

			//Ausgabe der Outputdatei in einen MemeoryStream
			var outputStream = new MemoryStream();
			using (var source = new FileStream(outputPdfTempFileName, FileMode.Open, FileAccess.Read))
			{
				source.CopyTo(outputStream);
			}
			// Rewound so the caller reads the PDF from its first byte.
			outputStream.Seek(0, SeekOrigin.Begin);

			//Aufräumen
			FileEx.Delete(outputPdfTempFileName);
			FileEx.Delete(pdfTempFileName);
			FileEx.Delete(xmlTempFileName);

			return outputStream;
		}


		/// <summary>
		/// Same flow as CreatePdfFromBeleg, but the PDF comes from pdfFileStream. Each input stream
		/// is rewound only when it supports seeking; otherwise copying starts at its current
		/// position.
		/// </summary>
		public static Stream AddAttachmentToPdf(Stream pdfFileStream, Stream fileToAttachStream, string fileNameToAttach)
		{
			var ApplicationTempDirectory = Path.Combine(Path.GetTempPath(), "EM_PDF");
			FileEx.EnsureDirectoryExists(ApplicationTempDirectory);

			//Datenstream in Temporäre Eingabedatei kopieren
			var pdfTempFileName = Path.Combine(ApplicationTempDirectory, $"{Guid.NewGuid():N}.pdf");

			//Schreiben des Attachments als FileStream in eine Temp-Datei
			var xmlTempFileName = Path.Combine(ApplicationTempDirectory, $"{Guid.NewGuid():N}.xml"); // das Original von ByteArray im mem-Stream nach File
			using (var source = new FileStream(xmlTempFileName, FileMode.Create, FileAccess.Write))
			{
				if (fileToAttachStream.CanSeek)
					fileToAttachStream.Seek(0, SeekOrigin.Begin);
				fileToAttachStream.CopyTo(source);
			}

			// The input PDF goes to a temp file because DocumentOperation.LoadFile reads from a
			// path.
			using (var eingabeDatei = new FileStream(pdfTempFileName, FileMode.Create, FileAccess.Write))
			{
				if (pdfFileStream.CanSeek)
					pdfFileStream.Seek(0, SeekOrigin.Begin);
				pdfFileStream.CopyTo(eingabeDatei);
			}

			//Erstellen der Ausgabedatei mit Attachment
			string outputPdfTempFileName = Path.Combine(ApplicationTempDirectory, $"{Guid.NewGuid():N}.pdf");
			QuestPDF.Fluent.DocumentOperation.DocumentAttachment attachment = new QuestPDF.Fluent.DocumentOperation.DocumentAttachment()
			{
				Key = "Belegquelle",
				FilePath = xmlTempFileName,
				AttachmentName = fileNameToAttach,
				MimeType = "text/xml",
				Description = "Belegquelle",
				Relationship = QuestPDF.Fluent.DocumentOperation.DocumentAttachmentRelationship.Alternative,
				CreationDate = DateTime.UtcNow,
				ModificationDate = DateTime.UtcNow
			};
			QuestPDF.Fluent.DocumentOperation.LoadFile(pdfTempFileName).AddAttachment(attachment).Save(outputPdfTempFileName);

			//Ausgabe der Ausgabedatei in einen MemoryStream
			var outputStream = new MemoryStream();
			using (var source = new FileStream(outputPdfTempFileName, FileMode.Open, FileAccess.Read))
			{
				source.CopyTo(outputStream);
			}
			outputStream.Seek(0, SeekOrigin.Begin);

			//Aufräumen
			FileEx.Delete(outputPdfTempFileName);
			FileEx.Delete(pdfTempFileName);
			FileEx.Delete(xmlTempFileName);

			return outputStream;
		}
	}
