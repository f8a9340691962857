/*
 * Prepares an outgoing email with the given files attached and leaves it open for the user to
 * finish and send. PrepareEmailAsync first validates the file list and fills in a default subject.
 * It then tries an Outlook automation path on a worker thread. If that reports failure, it writes
 * a MIME .eml file to a temp folder and opens it with the shell's registered handler. Both paths
 * return an EmailPrepareResult naming the path taken, and successes and final failures are written
 * to the injected system log under EVENT_TYPE.
 */
using SolmeRo.CommonBL.Services;
using EinkaufsMonitorBL.Transfer;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EinkaufsMonitorBL.Transfer.EMail
{
    /// <summary>
    /// Outcome of one preparation attempt. Method is "Outlook" or "EML" once a path has been tried,
    /// and stays null when validation fails first; ErrorMessage is set only on failure.
    /// </summary>
    public class EmailPrepareResult
    {
        public bool Success { get; set; }
        public string Method { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class EmailPrepareService : IEmailPrepareService
    {
        /// <summary>
        /// Event type under which every entry of this service is written to the system log.
        /// </summary>
        public const string EVENT_TYPE = "EMAIL_PREPARE";

        private readonly ISysLogService _sysLogService;

        public EmailPrepareService(ISysLogService sysLogService)
        {
            _sysLogService = sysLogService;
        }

        /// <summary>
        /// Returns a failed result instead of throwing when the input is null or empty or any file
        /// is missing. For example, two files and no subject give the subject "Dokumente (2
        /// Dateien)". An Outlook error is only debug-logged, because the EML fallback runs right
        /// after it.
        /// </summary>
        public async Task<EmailPrepareResult> PrepareEmailAsync(IEnumerable<string> attachmentPaths, string subject = null, string body = null)
        {
            // Materialised once, so the checks and both send paths work on the same list without
            // enumerating the input again.
            var files = attachmentPaths?.ToList();
            if (files == null || files.Count == 0)
            {
                return new EmailPrepareResult { Success = false, ErrorMessage = "Keine Dateien zum Versenden angegeben." };
            }

            // Alle Dateien auf Existenz pruefen
            var missingFiles = files.Where(f => !File.Exists(f)).ToList();
            // All missing paths are collected before returning, so the message lists every one of
            // them, one per line.
            if (missingFiles.Count > 0)
            {
                var missingInfo = "Folgende Dateien wurden nicht gefunden:\n" + string.Join("\n", missingFiles);
                _sysLogService.Error(EVENT_TYPE, "Dateien nicht gefunden", missingInfo);
                return new EmailPrepareResult { Success = false, ErrorMessage = missingInfo };
            }

            // Only null falls back to the default; an empty string from the caller is kept as an
            // empty subject or body.
            string defaultSubject = subject ?? $"Dokumente ({files.Count} {(files.Count == 1 ? "Datei" : "Dateien")})";
            string defaultBody = body ?? "";

            // Methode 1: Outlook COM Interop
            var outlookResult = await Task.Run(() => TryOpenViaOutlook(files, defaultSubject, defaultBody));
            if (outlookResult.Success)
            {
                return outlookResult;
            }

            Log.Debug("Outlook COM Interop fehlgeschlagen: {Error}. Fallback auf EML.", outlookResult.ErrorMessage);

            // Methode 2: EML-Fallback
            return await Task.Run(() => TryOpenViaEml(files, defaultSubject, defaultBody));
        }

        /// <summary>
        /// Builds the draft through late-bound dynamic COM calls, so no Outlook interop types are
        /// referenced. Any exception, including COM errors from CreateItem or Attachments.Add,
        /// becomes a failed result instead of propagating.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private EmailPrepareResult TryOpenViaOutlook(List<string> files, string subject, string body)
        {
            try
            {
                // Null here means no COM class is registered under this ProgID on the machine.
                var outlookType = Type.GetTypeFromProgID("Outlook.Application");
                if (outlookType == null)
                {
                    return new EmailPrepareResult { Success = false, ErrorMessage = "Outlook ist nicht installiert." };
                }

                bool outlookStartedByUs = false;
                dynamic outlookApp;
                try
                {
                    // Attaching to an already running Outlook is tried first; when none is
                    // running, GetActiveObject throws COMException and a new instance is created
                    // from the ProgID type.
                    outlookApp = GetActiveOutlookInstance();
                }
                catch (COMException)
                {
                    if (!outlookStartedByUs)
                    {
                        outlookApp = Activator.CreateInstance(outlookType);
                    }
                    else
                    {
                        // Outlook-Prozess starten und auf COM-Instanz warten
                        Process.Start(new ProcessStartInfo("outlook.exe") { UseShellExecute = true });

                        int waited = 0;
                        const int pollIntervalMs = 500;
                        const int maxWaitMs = 30000;
                        outlookApp = null;

                        while (waited < maxWaitMs)
                        {
                            Thread.Sleep(pollIntervalMs);
                            waited += pollIntervalMs;

                            try
                            {
                                outlookApp = GetActiveOutlookInstance();
                                break;
                            }
                            catch (COMException)
                            {
                                // Noch nicht bereit, weiter warten
                            }
                        }

                        if (outlookApp == null)
                        {
                            return new EmailPrepareResult { Success = false, ErrorMessage = "Outlook konnte nicht gestartet werden." };
                        }
                    }
                }

                dynamic mailItem = outlookApp.CreateItem(0); // olMailItem
                mailItem.Subject = subject;
                mailItem.Body = body;

                foreach (var file in files)
                {
                    mailItem.Attachments.Add(file);
                }

                mailItem.Display(false); // false = non-modal (blockiert nicht die App)

                // Only file names, not full paths, go into the log text.
                _sysLogService.Info(EVENT_TYPE, "E-Mail via Outlook vorbereitet",
                    $"{files.Count} Anhänge: {string.Join(", ", files.Select(Path.GetFileName))}");

                return new EmailPrepareResult { Success = true, Method = "Outlook" };
            }
            catch (Exception ex)
            {
                return new EmailPrepareResult { Success = false, Method = "Outlook", ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// Returns the running object registered for this class id as a raw COM object, which the
        /// caller then uses through dynamic.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static object GetActiveOutlookInstance()
        {
            // GetActiveObject via oleaut32.dll P/Invoke
            var clsid = new Guid("0006F03A-0000-0000-C000-000000000046");
            // With PreserveSig = false, a failing HRESULT is raised as an exception rather than
            // returned, and the caller relies on that COMException to detect that no instance is
            // running.
            GetActiveObject(clsid, IntPtr.Zero, out var obj);
            return obj;
        }

        /// <summary>
        /// Declares the OLE Automation GetActiveObject function; the Guid is marshalled as a
        /// pointer to a CLSID and the result as an IUnknown.
        /// </summary>
        [DllImport("oleaut32.dll", PreserveSig = false)]
        private static extern void GetActiveObject(
            [MarshalAs(UnmanagedType.LPStruct)] Guid clsid,
            IntPtr reserved,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppunk);

        /// <summary>
        /// Fallback path. Any failure here, such as reading an attachment or having no handler for
        /// .eml, is logged as an error and returned with a message saying both paths failed.
        /// </summary>
        private EmailPrepareResult TryOpenViaEml(List<string> files, string subject, string body)
        {
            try
            {
                string emlContent = BuildEmlContent(files, subject, body);

                // Fixed folder under the user's temp path; CreateDirectory does nothing if it
                // already exists.
                string tempDir = Path.Combine(Path.GetTempPath(), "SolmeRo", "EinkaufsMonitor", "EmailExport");
                Directory.CreateDirectory(tempDir);

                // The file name is taken from the local time, to the second.
                string emlPath = Path.Combine(tempDir, $"Mail_{DateTime.Now:yyyyMMdd_HHmmss}.eml");
                File.WriteAllText(emlPath, emlContent, Encoding.UTF8);

                // UseShellExecute opens the file with the program registered for .eml instead of
                // trying to run it as an executable.
                var psi = new ProcessStartInfo(emlPath) { UseShellExecute = true };
                Process.Start(psi);

                _sysLogService.Info(EVENT_TYPE, "E-Mail via EML vorbereitet",
                    $"EML-Datei: {emlPath}, {files.Count} Anhänge: {string.Join(", ", files.Select(Path.GetFileName))}");

                return new EmailPrepareResult { Success = true, Method = "EML" };
            }
            catch (Exception ex)
            {
                string errorMsg = "E-Mail konnte weder über Outlook noch als EML-Datei erstellt werden: " + ex.Message;
                _sysLogService.Error(EVENT_TYPE, "E-Mail-Vorbereitung fehlgeschlagen", errorMsg);
                return new EmailPrepareResult { Success = false, Method = "EML", ErrorMessage = errorMsg };
            }
        }

        /// <summary>
        /// Builds a multipart/mixed MIME message as text. It writes the headers, then one
        /// plain-text part for the body, then one base64 part per file. Each part starts with the
        /// boundary line, and the message ends with the boundary followed by two dashes. Every file
        /// is read fully into memory.
        /// </summary>
        private static string BuildEmlContent(List<string> files, string subject, string body)
        {
            // A fresh GUID in the boundary keeps it from also appearing in the body or in the
            // encoded data.
            string boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
            var sb = new StringBuilder();

            sb.AppendLine("MIME-Version: 1.0");
            sb.AppendLine($"Subject: {subject}");
            // X-Unsent: 1 asks mail clients that honour it to open the message as an editable
            // draft rather than as a received mail.
            sb.AppendLine("X-Unsent: 1");
            sb.AppendLine($"Content-Type: multipart/mixed; boundary=\"{boundary}\"");
            sb.AppendLine();

            // Body
            sb.AppendLine($"--{boundary}");
            sb.AppendLine("Content-Type: text/plain; charset=utf-8");
            // 8bit matches the UTF-8 body, which is written below without any transfer encoding.
            sb.AppendLine("Content-Transfer-Encoding: 8bit");
            sb.AppendLine();
            sb.AppendLine(body);
            sb.AppendLine();

            // Attachments
            foreach (string filePath in files)
            {
                string fileName = Path.GetFileName(filePath);
                byte[] fileBytes = File.ReadAllBytes(filePath);
                // InsertLineBreaks wraps the base64 text every 76 characters, which keeps lines
                // within MIME's length limit.
                string base64 = Convert.ToBase64String(fileBytes, Base64FormattingOptions.InsertLineBreaks);

                sb.AppendLine($"--{boundary}");
                sb.AppendLine($"Content-Type: application/octet-stream; name=\"{fileName}\"");
                sb.AppendLine("Content-Transfer-Encoding: base64");
                sb.AppendLine($"Content-Disposition: attachment; filename=\"{fileName}\"");
                sb.AppendLine();
                sb.AppendLine(base64);
                sb.AppendLine();
            }

            // The closing delimiter ends the multipart body after the last attachment.
            sb.AppendLine($"--{boundary}--");

            return sb.ToString();
        }
    }
}
