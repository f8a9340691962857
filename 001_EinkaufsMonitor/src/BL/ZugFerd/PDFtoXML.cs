/*
 * Uses PdfSharp to pull the embedded ZUGFeRD invoice XML out of a PDF, opened from a path or from
 * bytes. GetXmlStreamFromDocument inspects each catalog entry and uses TryGetArrayElements to find
 * a name/reference pair array under a key containing "Embedded". It then picks the file
 * specification for an .xml name, or else the first reference to a dictionary, and follows /EF and
 * /F to the embedded stream. The decoded bytes of each match go into memory streams, and the first
 * one is returned. Null means that nothing qualified or that reading a stream failed.
 */
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace EinkaufsMonitor.BL.ZugFerd
{
    public static class PDFtoXML
    {
        public static Stream? GetXmlStream(string pdfFilePath)
        {
            return GetXmlStreamFromDocument(PdfReader.Open(pdfFilePath));
        }

        public static Stream? GetXmlStreamFromByteArray(byte[] pdfData)
        {
            return GetXmlStreamFromDocument(PdfReader.Open(new MemoryStream(pdfData)));
        }

        private static Stream? GetXmlStreamFromDocument(PdfDocument document)
        {
            var resultStreams = new List<MemoryStream>();

            // Catalog entries that are neither dictionaries nor references to one are skipped. In
            // a PDF with attachments, the /Names entry holds /EmbeddedFiles.
            foreach (var pdfTreeItem in document.Internals.Catalog)
            {
                var treeItemValue = GetPdfDictionary(pdfTreeItem.Value);
                if (treeItemValue == null)
                {
                    continue;
                }

                // The key is matched by substring, so the first key containing "Embedded", such as
                // /EmbeddedFiles, is taken.
                var embeddingfilesRef = treeItemValue.Elements.FirstOrDefault(e => e.Key.Contains("Embedded"));
                if (embeddingfilesRef.Value == null)
                {
                    continue;
                }

                // Descends through arrays, dictionaries and references until it reaches an array
                // that starts with a string followed by a reference. This is the shape of a name
                // tree's /Names array.
                var embeddingfilesValueItem = TryGetArrayElements(embeddingfilesRef.Value);
                if (embeddingfilesValueItem == null)
                {
                    continue;
                }

                // The cast holds, because TryGetArrayElements returns only items that passed
                // CheckValidArray, which requires a PdfArray.
                var embeddingfilesArray = (PdfArray)embeddingfilesValueItem;
                var elements = embeddingfilesArray.Elements;

                // Default name for the case without an .xml entry, so that the fallback reference
                // still passes the name check further down.
                string entryEinbettenderDateiname = "ZUGFeRD-invoice.xml";

                // Name tree arrays alternate name and value, so the reference to the file
                // specification is expected directly after the matching .xml name.
                var xmlFileIndex = elements.ToList().FindIndex((e) =>
                    e is PdfString pdfString && pdfString.Value.ToLower().EndsWith(".xml")
                );
                PdfReference? entryItemReference = null;
                if (xmlFileIndex >= 0)
                {
                    entryEinbettenderDateiname = (elements[xmlFileIndex] as PdfString)?.Value;
                    entryItemReference = elements[xmlFileIndex + 1] as PdfReference;
                }
                else
                {
                    // Without an .xml name, the first reference that resolves to a dictionary is
                    // taken as the file specification.
                    entryItemReference =
                        elements.ToList().FirstOrDefault(e => e is PdfReference pdfReference && pdfReference.Value is PdfDictionary) as PdfReference;
                }

                if (entryItemReference == null)
                {
                    continue;
                }

                // /EF holds the embedded file streams of the file specification, and /F within it
                // holds the stream for the file.
                var pdfEmbedded = GetPdfDictionary((entryItemReference.Value as PdfDictionary).Elements["/EF"]);
                if (pdfEmbedded == null)
                {
                    continue;
                }

                var pdfEmbeddedFReference = pdfEmbedded.Elements["/F"] as PdfReference;
                if (pdfEmbeddedFReference == null)
                {
                    continue;
                }

                // Fetches the stream object from the document's object table by the reference's
                // object number.
                var pdfObject = document.Internals.GetObject(new PdfObjectID(pdfEmbeddedFReference.ObjectNumber));
                if (pdfObject is not PdfDictionary pdfEmbeddedDict)
                {
                    continue;
                }

                // Skips entries whose name neither ends in .xml nor contains "zugferd", ignoring
                // case. The default name always passes.
                if (!entryEinbettenderDateiname.ToLower().EndsWith(".xml")
                    && !entryEinbettenderDateiname.ToLower().Contains("zugferd"))
                {
                    continue;
                }

                try
                {
                    // UnfilteredValue yields the decoded bytes. A failure here ends the whole
                    // search with null, even if an earlier entry already matched.
                    var stream = new MemoryStream(pdfEmbeddedDict.Stream.UnfilteredValue);
                    resultStreams.Add(stream);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Fehler beim Auslesen der ZUGfERD-XML aus PDF-Datei");
                    return null;
                }
            }

            if (resultStreams.Count > 0)
            {
                // Only the first match in catalog order is returned.
                return resultStreams.First();
            }

            return null;
        }

        /// <summary>
        /// Resolves an item to a dictionary, either directly or through one reference; anything
        /// else gives null.
        /// </summary>
        private static PdfDictionary? GetPdfDictionary(PdfItem item)
        {
            PdfDictionary? dict = null;
            if (item is PdfReference reference)
            {
                dict = reference.Value as PdfDictionary;
            }

            if (dict == null && item is PdfDictionary)
            {
                dict = item as PdfDictionary;
            }

            return dict;
        }

        /// <summary>
        /// Follows the first value of dictionaries and the first element of arrays until it reaches
        /// a reference. It returns null when the chain ends at another item type.
        /// </summary>
        private static PdfReference? getPdfReference(PdfItem item)
        {
            PdfReference? pdfReference = null;
            if (item is PdfReference)
            {
                pdfReference = item as PdfReference;
            }

            if (item is PdfDictionary dictionary)
            {
                return getPdfReference(dictionary.Elements.Values.FirstOrDefault(e => true));
            }

            if (item is PdfArray pdfArray)
            {
                return getPdfReference(pdfArray.Elements[0]);
            }

            return pdfReference;
        }

        /// <summary>
        /// Depth-first search: a valid array is returned at once. Otherwise the elements of an
        /// invalid array, a dictionary's values or a reference's target are searched, and the first
        /// valid array found wins.
        /// </summary>
        private static PdfItem? TryGetArrayElements(PdfItem? item)
        {
            if (item == null)
            {
                return null;
            }

            if (item is PdfArray pdfArray)
            {
                if (CheckValidArray(item, out _) == false)
                {
                    var subPdfArray = pdfArray.Elements;
                    foreach (var subItem in subPdfArray)
                    {
                        var el = TryGetArrayElements(subItem);
                        if (CheckValidArray(el, out _))
                        {
                            return el;
                        }
                    }
                }
                else
                {
                    return pdfArray;
                }
            }

            if (item is PdfDictionary pdfDictionary)
            {
                foreach (var entry in pdfDictionary.Elements)
                {
                    var el = TryGetArrayElements(entry.Value);

                    if (CheckValidArray(el, out _))
                    {
                        return el;
                    }
                }
            }

            if (item is PdfReference reference)
            {
                var pdfItem = TryGetArrayElements(reference.Value);

                if (CheckValidArray(pdfItem, out _))
                {
                    return pdfItem;
                }
            }

            return null;
        }

        /// <summary>
        /// An item is valid when it is a PdfArray of at least two elements whose first element is a
        /// string and second a reference. The elements are set whenever the item is an array, even
        /// when the check then fails.
        /// </summary>
        private static bool CheckValidArray(PdfItem? item, out PdfArray.ArrayElements? elements)
        {
            elements = null;
            if (item is not PdfArray pdfArray)
            {
                return false;
            }

            elements = pdfArray.Elements;
            if (elements.Count < 2)
            {
                return false;
            }

            if (elements[0] is not PdfString fileNameItem)
            {
                return false;
            }

            if (elements[1] is not PdfReference reference)
            {
                return false;
            }

            return true;
        }
    }
}
