/*
 * Pulls an embedded XML invoice out of a PDF with PdfSharp. Both public entry points open the
 * document and hand it to GetXmlStreamFromDocument. For each catalog entry, that method looks for
 * a key containing "Embedded" and uses TryGetArrayElements to find a name array shaped like
 * [string, reference, ...]. It then picks the file whose name ends in .xml and follows its /EF and
 * /F entries to the stream object. The stream bytes are wrapped in a MemoryStream; the first match
 * is returned, or null when nothing is found.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Advanced;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog;
using Newtonsoft.Json;

namespace EinkaufsMonitorBL.ZugFerd
{
    public static class PDFtoXML
    {
        public static Stream GetXmlStream(string pdfFilePath)
        {
            var document = PdfReader.Open(pdfFilePath);
            return GetXmlStreamFromDocument(document);
        }

        public static Stream GetXmlStreamFromByteArray(byte[] pdfData)
        {
            var document = PdfReader.Open(new MemoryStream(pdfData));
            return GetXmlStreamFromDocument(document);
        }

        private static Stream GetXmlStreamFromDocument(PdfSharp.Pdf.PdfDocument document)
        {
            var outputStreams = new List<MemoryStream>();
            var dictionary = document.Internals.Catalog;

            foreach (var item in dictionary)
            {
                // Catalog entries may be dictionaries or references to them; anything else is
                // skipped.
                PdfDictionary? pdfDictionary = GetPdfDictionary(item.Value);
                if (pdfDictionary == null) continue;
                var embeddedFile = pdfDictionary.Elements.FirstOrDefault(e => e.Key.Contains("Embedded"));
                if (embeddedFile.Value == null) continue;
                // The value under the Embedded key is searched depth-first through nested
                // dictionaries, arrays and references for a name array.
                var embeddedFileArray = TryGetArrayElements(embeddedFile.Value);

                if (embeddedFileArray is PdfArray embeddedFileArrayElements)
                {
                    var embeddedFiles = embeddedFileArrayElements.Elements;
                    string? filename = "ZUGFeRD-invoice.xml";
                    // The array alternates names and references, so the element after the first
                    // .xml name is taken as its file specification; e.g. [(a.pdf) 5 0 R
                    // (invoice.xml) 7 0 R] picks 7 0 R. Without an .xml name, the first reference
                    // to a dictionary is used under the default name.
                    var fileNameIndex = embeddedFiles.ToList().FindIndex(e => e is PdfString && (e as PdfString)!.Value.ToLower().EndsWith(".xml"));
                    PdfReference? objectReference = null;
                    if (fileNameIndex >= 0)
                    {
                        filename = (embeddedFiles[fileNameIndex] as PdfString)?.Value;
                        objectReference = embeddedFiles[fileNameIndex + 1] as PdfReference;
                    }
                    else
                    {
                        objectReference = embeddedFiles.ToList().FirstOrDefault(e => e is PdfReference && (e as PdfReference)!.Value is PdfDictionary) as PdfReference;
                    }

                    if (objectReference == null) continue;
                    // The file specification holds the embedded stream under /EF and then /F; a
                    // missing step skips this catalog entry instead of failing.
                    var fileDictionary = GetPdfDictionary((objectReference.Value as PdfDictionary)!.Elements["/EF"]);
                    if (fileDictionary == null) continue;
                    var embedddedFile = fileDictionary.Elements["/F"] as PdfReference;
                    if (embedddedFile == null) continue;
                    var xmlContent = document.Internals.GetObject(new PdfObjectID(embedddedFile.ObjectNumber)) as PdfDictionary;
                    if (xmlContent == null) continue;



                    if (filename.ToLower().EndsWith(".xml") || filename.ToLower().Contains("zugferd"))
                    {
                        try
                        {
                            var outputStream = new MemoryStream(xmlContent.Stream.UnfilteredValue);
                            outputStreams.Add(outputStream);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Fehler beim Auslesen der ZUGfERD-XML aus PDF-Datei");
                            // An error reading one stream returns null for the whole document,
                            // even if an earlier entry already produced a stream.
                            return null;
                        }

                    }
                }
            }
            // Only the first collected stream is returned; later ones are read but dropped.
            return outputStreams.Count > 0 ? outputStreams.First() : null;
        }

        /// <summary>
        /// Resolves a reference to its dictionary or accepts a dictionary given directly; other
        /// items and references to non-dictionaries give null.
        /// </summary>
        private static PdfDictionary? GetPdfDictionary(PdfItem item)
        {
            PdfDictionary? catalog = null;
            if (item is PdfReference reference)
            {
                catalog = reference.Value as PdfDictionary;
            }
            if (catalog == null && item is PdfDictionary)
            {
                catalog = item as PdfDictionary;
            }
            return catalog;
        }

        /// <summary>
        /// Follows the first value of dictionaries and the first element of arrays until it reaches
        /// a reference, e.g. [[5 0 R]] gives 5 0 R; other item kinds give null.
        /// </summary>
        private static PdfReference? getPdfReference(PdfItem item)
        {
            PdfReference? pdfReference = null;
            if (item is PdfReference)
            {
                pdfReference = item as PdfReference;
            }
            var pdfDictionary = item as PdfDictionary;
            if (pdfDictionary != null)
            {
                return getPdfReference(pdfDictionary.Elements.Values.FirstOrDefault(e => true));
            }
            var pdfArray = item as PdfArray;
            if (pdfArray != null)
            {
                return getPdfReference((pdfArray).Elements[0]);
            }
            return pdfReference;
        }

        /// <summary>
        /// Returns a valid array as is; an invalid array has each element searched, dictionaries
        /// have each value searched, and references are followed to their target. The first array
        /// CheckValidArray accepts wins, else null.
        /// </summary>
        private static PdfItem? TryGetArrayElements(PdfItem item)
        {
            if (item == null)
                return null;

            if (item is PdfArray array)
            {
                // CheckValidArray fills elementsArray for any PdfArray even when it returns false,
                // so the loop has elements to walk.
                if (!CheckValidArray(item, out var elementsArray))
                {
                    foreach (var arrayItem in elementsArray)
                    {
                        var foundItem = TryGetArrayElements(arrayItem);
                        if (CheckValidArray(foundItem, out var foundItemElement))
                        {
                            return foundItem;
                        }
                    }
                }
                else
                {
                    return array;
                }
            }

            if (item is PdfDictionary dict)
            {
                foreach (var key in dict.Elements)
                {
                    var foundItem = TryGetArrayElements(key.Value);
                    if (CheckValidArray(foundItem, out var foundItemElement))
                    {
                        return foundItem;
                    }
                }
            }
            if (item is PdfReference pdfRef)
            {
                var foundItem = TryGetArrayElements(pdfRef.Value);
                if (CheckValidArray(foundItem, out var foundItemElement))
                {
                    return foundItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts arrays with at least two elements whose first is a string and second a
        /// reference, e.g. [(invoice.xml) 12 0 R]; elements is null only when item is not an array.
        /// </summary>
        private static bool CheckValidArray(PdfItem? item, out PdfArray.ArrayElements? elements)
        {
            elements = null;
            if (item is not PdfArray array)
                return false;

            elements = array.Elements;
            if (elements.Count < 2)
                return false;
            if (elements[0] is not PdfString)
                return false;
            if (elements[1] is not PdfReference)
                return false;
            return true;
        }




    }


}
