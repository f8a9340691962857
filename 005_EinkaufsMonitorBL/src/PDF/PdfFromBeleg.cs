/*
 * Builds PDFs that carry an embedded XML source file by passing everything through temporary files
 * in an EM_PDF folder under the system temp directory. One entry point renders a new PDF from a
 * Beleg through BelegData and InvoiceDocument. The other copies an existing PDF stream to disk.
 * Both then write the attachment stream to a temp .xml file and let DocumentOperation load the
 * PDF, embed that file under the key "Belegquelle" and save to a third temp file. That file is
 * read back into a MemoryStream rewound to the start, and all three temp files are deleted.
 */
using System;
using System.IO;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Collections.Generic;
using EinkaufsMonitorBL.Data.Types.HT;
using SolmeRo.CommonBL.Helper;
using DocumentAttachment = QuestPDF.Fluent.DocumentOperation.DocumentAttachment;
using DocumentAttachmentRelationship = QuestPDF.Fluent.DocumentOperation.DocumentAttachmentRelationship;

namespace EinkaufsMonitorBL.PDF;

public class OrderItem
{
    public string Name { get; set; } = null!;
    public decimal Price { get; set; }
    public int Quantity { get; set; }
}

public class Address
{
    public string CompanyName { get; set; } = null!;
    public string Street { get; set; } = null!;
    public string City { get; set; } = null!;
}

public static class PdfFromBeleg
{
    public static Stream? CreatePdfFromBeleg(
        Beleg beleg,
        Stream fileToAttach,
        string fileNameToAttach)
    {
        // Both methods share this scratch folder; it is created if absent so the FileStreams below
        // can open paths inside it.
        var tempDir = Path.Combine(Path.GetTempPath(), "EM_PDF");
        FileEx.EnsureDirectoryExists(tempDir);

        // The "N" format gives 32 hex digits without hyphens, so each intermediate file gets its
        // own name and concurrent calls do not overwrite each other's files.
        var basePdfPath = Path.Combine(tempDir, $"{Guid.NewGuid():N}.pdf");

        var belegData = new BelegData(beleg);
        // The base PDF is written to disk because DocumentOperation below loads its input from a
        // file path.
        new InvoiceDocument(belegData).GeneratePdf(basePdfPath);

        var tempAttachmentPath            = Path.Combine(tempDir, $"{Guid.NewGuid():N}.xml");

        using (var fs = new FileStream(tempAttachmentPath, FileMode.Create, FileAccess.Write))
        {
            // Rewinds so the whole attachment is copied even if the caller has already read it;
            // here the stream must support seeking.
            fileToAttach.Seek(0, SeekOrigin.Begin);
            fileToAttach.CopyTo(fs);
        }

        var resultWithAttachmentPath = Path.Combine(tempDir, $"{Guid.NewGuid():N}.pdf");
        
        // Embeds the XML temp file as a Source attachment under the caller's file name and saves
        // to a new path instead of over the base PDF.
        DocumentOperation.LoadFile(basePdfPath)
            .AddAttachment(new DocumentAttachment
            {
                Key = "Belegquelle",
                FilePath = tempAttachmentPath,
                AttachmentName = fileNameToAttach,
                MimeType = "text/xml",
                Description = "Belegquelle",
                Relationship = DocumentAttachmentRelationship.Source,
                CreationDate = DateTime.UtcNow,
                ModificationDate = DateTime.UtcNow,
            })
            .Save(resultWithAttachmentPath);

        // The result is copied into memory so the temp files can be deleted before returning; the
        // caller owns and disposes the stream.
        var ms = new MemoryStream();
        using (var fs = new FileStream(resultWithAttachmentPath, FileMode.Open, FileAccess.Read))
        {
            fs.CopyTo(ms);
        }
        ms.Seek(0, SeekOrigin.Begin);

        FileEx.Delete(resultWithAttachmentPath);
        FileEx.Delete(basePdfPath);
        FileEx.Delete(tempAttachmentPath);

        return ms;
    }
    
    /// <summary>
    /// Runs the same pipeline as CreatePdfFromBeleg, starting from an existing PDF; each input
    /// stream is rewound only when seekable, otherwise it is copied from its current position.
    /// </summary>
    public static Stream? AddAttachmentToPdf(Stream pdfFileStream, Stream fileToAttachStream, string fileNameToAttach)
    {
        var tempDir = Path.Combine(Path.GetTempPath(), "EM_PDF");
        FileEx.EnsureDirectoryExists(tempDir);

        
        var tempPdfPath = Path.Combine(tempDir, $"{Guid.NewGuid():N}.pdf");
        var tempAttachmentPath = Path.Combine(tempDir, $"{Guid.NewGuid():N}.xml");
       
        using (var fs = new FileStream(tempAttachmentPath, FileMode.Create, FileAccess.Write))
        {
            if (fileToAttachStream.CanSeek)
            {
                fileToAttachStream.Seek(0, SeekOrigin.Begin);
            }
            fileToAttachStream.CopyTo(fs);
        }
        
        using (var fs = new FileStream(tempPdfPath, FileMode.Create, FileAccess.Write))
        {
            if (pdfFileStream.CanSeek)
            {
                pdfFileStream.Seek(0, SeekOrigin.Begin);
            }
            pdfFileStream.CopyTo(fs);
        }

        var resultWithAttachmentPath = Path.Combine(tempDir, $"{Guid.NewGuid():N}.pdf");
        
        DocumentOperation.LoadFile(tempPdfPath)
            .AddAttachment(new DocumentAttachment
            {
                Key = "Belegquelle",
                FilePath = tempAttachmentPath,
                AttachmentName = fileNameToAttach,
                MimeType = "text/xml",
                Description = "Belegquelle",
                Relationship = DocumentAttachmentRelationship.Source,
                CreationDate = DateTime.UtcNow,
                ModificationDate = DateTime.UtcNow,
            })
            .Save(resultWithAttachmentPath);

        var ms = new MemoryStream();
        using (var fs = new FileStream(resultWithAttachmentPath, FileMode.Open, FileAccess.Read))
        {
            fs.CopyTo(ms);
        }
        // Rewinds so the caller reads from the first byte.
        ms.Seek(0, SeekOrigin.Begin);

        FileEx.Delete(resultWithAttachmentPath);
        FileEx.Delete(tempPdfPath);
        FileEx.Delete(tempAttachmentPath);

        return ms;
    }
}
