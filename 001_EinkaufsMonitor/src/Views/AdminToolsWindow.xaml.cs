/*
 * Offers a window of admin tools, each started by its own click handler, that read and write
 * documents through services resolved from the application's container. One pair of handlers works
 * in order: the first opens a picked SQLite file and counts its UGL records, and the second
 * converts each record into a document and saves it, both sharing the opened storage in
 * _dataStorage. Other handlers run bulk jobs over stored documents (cost-unit assignment, archive
 * transfer), import users and write a sample mandanten.json. The rest edit three rule scripts kept
 * as settings: they show metadata for sample objects, and they load, test and save each script.
 */
using Autofac;
using EinkaufsMonitorBL.Data.HT;
using EinkaufsMonitorBL.Data.KWP;
using EinkaufsMonitorBL.Data.KWP.Settings;
using EinkaufsMonitorBL.Data.KWP.Types;
using EinkaufsMonitorBL.Data.KWP.Workflow;
using EinkaufsMonitorBL.Data.Types.HT;
using EinkaufsMonitorBL.Import;
using EinkaufsMonitorBL.Mandanten;
using EinkaufsMonitorBL.Scripts;
using EinkaufsMonitorBL.Services;
using SolmeRo.Common;
using SolmeRo.Common.Views;
using SolmeRo.CommonBL.Data.SqlSugar;
using SolmeRo.CommonBL.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Newtonsoft.Json;
using SqlSugar;
using System.Globalization;
using System.Reflection;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT;
using WinRT.Interop;
using EinkaufsMonitorBL.Data.Types.UGL;
using Serilog;

namespace EinkaufsMonitor.Views
{
    public sealed partial class AdminToolsWindow : Microsoft.UI.Xaml.Window
    {
        /// <summary>
        /// Settings store for the rule scripts; each script's Load and Save handlers read and write
        /// the same key through it.
        /// </summary>
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Storage of the SQLite file picked last in ButtonBase_OnClick; it stays null until a file
        /// is picked, and ImportButton_OnClick reads its records from it.
        /// </summary>
        private DataStorageSqlSugar? _dataStorage;

        /// <summary>
        /// Window content used as the host for every modal dialog opened here.
        /// </summary>
        public FrameworkElement? MainRoot;

        public AdminToolsWindow()
        {
            this.InitializeComponent();

            // The import stays disabled until a picked file is found to hold at least one UGL
            // record.
            ImportButton.IsEnabled = false;
            MainRoot = Content as FrameworkElement;
            // Copies the main window's theme so this window matches it.
            Main.RequestedTheme = AppCommon.MainRoot.RequestedTheme;

            _settingsService = AppCommon.Container.Resolve<ISettingsService>();
        }

        private async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // A desktop WinUI picker has no core window of its own, so it must be tied to this
                // window's handle before it can be shown.
                var hwnd = WindowNative.GetWindowHandle(this);

                var openPicker = new FileOpenPicker();
                InitializeWithWindow.Initialize(openPicker, hwnd);

                // The "*" filter lets any file be picked; whether it is a SQLite database only
                // shows when it is opened below.
                openPicker.FileTypeFilter.Add("*");

                // A cancelled picker returns null, and then nothing changes.
                StorageFile? file = await openPicker.PickSingleFileAsync();
                if (file != null)
                {

                    // Every pick builds a new connection to the chosen file; IsAutoCloseConnection
                    // closes it after each query.
                    var connectionConfig = new ConnectionConfig()
                    {
                        ConnectionString =
                            "Data Source=" + file.Path,
                        DbType = DbType.Sqlite,
                        IsAutoCloseConnection = true,
                        LanguageType = LanguageType.English,
                    };

                    // Replaces any storage from an earlier pick, so the import reads the file
                    // picked last.
                    _dataStorage = new DataStorageSqlSugar();
                    _dataStorage.ConnectionConfig = connectionConfig;
                    // The configuration is set before Init, and Scope is queried only after Init.
                    _dataStorage.Init();

                    var anzahlUgl = _dataStorage.Scope.Queryable<UglDaten>().Count();
                    // Only a count above zero enables the import; no handler here disables it
                    // again.
                    if (anzahlUgl > 0)
                    {
                        ImportButton.IsEnabled = true;
                    }

                    InfoTextBlock.Text = $"Anzahl UGL Datensätze: {anzahlUgl}";
                }
            }
            catch (Exception ex)
            {
                // Errors from the picker, from opening the file or from the count query are
                // logged, and the window stays as it was.
                Log.Error(ex, "Fehler bei Dateiauswahl UGL-Import");
            }
        }

        /// <summary>
        /// Converts every UglDaten row of the picked file into a document and saves it on a worker
        /// thread, while the progress bar and text follow on the UI thread. The button can only be
        /// clicked after ButtonBase_OnClick has enabled it, and that handler also set _dataStorage.
        /// </summary>
        private async void ImportButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {

                var uglDbService = new UglDbService(_dataStorage);
                var belegService = AppCommon.Container.Resolve<IBelegDbService>();
                var ghService = AppCommon.Container.Resolve<IGHService>();
                // All records are read into memory on the UI thread before the loop, so
                // ProgressBarImport.Maximum can be set to their count.
                var uglList = _dataStorage.Scope.Queryable<UglDaten>().ToList();

                ProgressBarImport.Maximum = uglList.Count;
                ProgressBarImport.Value = 0;
                // Counts only records saved without error; it is written on the worker thread and
                // read by the queued UI updates.
                int count = 0;

                // The loop runs off the UI thread, so every control update inside it goes through
                // DispatcherQueue.
                await Task.Run(() =>
                {
                    // Wholesaler of the previous record, kept so that consecutive records with the
                    // same short code share one lookup. Example: codes A, A, B need two lookups,
                    // not three.
                    EinkaufsMonitorBL.Data.Types.Grosshaendler grosshaendler = null;
                    // The wholesaler list is fetched once for the whole import and then searched
                    // in memory for each record.
                    var ghList = ghService.GetAllGhs();

                    foreach (var uglDaten in uglList)
                    {

                        try
                        {
                            uglDbService.FillUglDaten(uglDaten);

                            if (grosshaendler == null || grosshaendler.AdrKuerzel != uglDaten.GHAdrKuerzel)
                            {
                                // If no wholesaler has the code, grosshaendler becomes null,
                                // FromUGL.Get receives null, and the next record looks the code up
                                // again.
                                grosshaendler = ghList.FirstOrDefault(g => g.AdrKuerzel == uglDaten.GHAdrKuerzel);
                            }

                            var beleg = FromUGL.Get(uglDaten, grosshaendler);
                            belegService.SaveBelegToDB(beleg, false);
                            // Incremented only after the save succeeded; a record that throws is
                            // logged and skipped, so with 10 records of which 2 fail, the text
                            // ends at 8/10.
                            count++;
                        }
                        catch (Exception exception)
                        {
                            Log.Error(exception, "Fehler DateiImport aus SQLite-DB.");
                        }

                        // Queued after every record, failed or not; the lambda reads count when it
                        // runs on the UI thread, so it may show a later value than the one current
                        // when it was queued.
                        this.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
                        {
                            ProgressBarImport.Value = count;
                            InfoTextBlock.Text = $"Importierte UGL Datensätze: {count}/{uglList.Count}";
                        });


                    }
                });
            }
            catch (Exception exception)
            {
                // Catches errors outside the per-record handler, such as reading the record list
                // or resolving the services.
                Log.Error(exception, "Fehler bei Datenimport UGL");
            }
        }


        /// <summary>
        /// Builds a KwpUserImport from three container services and awaits its import.
        /// </summary>
        private async void ImportKwpUser_OnClick(object sender, RoutedEventArgs e)
        {
            var userService = AppCommon.Container.Resolve<IUserService>();
            var kwpDataService = AppCommon.Container.Resolve<EinkaufsMonitorBL.Data.KWP.Data.IKwpDataService>();
            var userNotificationService = AppCommon.Container.Resolve<IUserNotificationService>();
            
            var kwpUserImporter = new EinkaufsMonitorBL.Data.KWP.Workflow.KwpUserImport(
                userService,
                kwpDataService,
                userNotificationService);

            await kwpUserImporter.DoImportAsync();
        }

        /// <summary>
        /// After the user confirms, retries cost-unit assignment for e-invoices and UGL documents
        /// whose project assignment is invalid. It then reports how many documents got a cost unit
        /// and how many were verified afterwards. The work runs on a worker thread, and the
        /// counters are read only after it ends.
        /// </summary>
        private async void AssignKostentraeger_OnClick(object sender, RoutedEventArgs e)
        {
            var analyse = AppCommon.Container.Resolve<IKostentraegerAnalyserService>();
            var belegeDb = AppCommon.Container.Resolve<IBelegDbService>();
            var kwpErService = AppCommon.Container.Resolve<IKwpErService>();

            var belegeList = GetBelegeMitDateiTyp(belegeDb);
            // Only e-invoices and UGL documents whose project assignment is not valid are offered
            // for assignment; other documents are never touched here.
            var belegeOhneZuordnung = belegeList
                .Where(b => (IstERechnung(b) || IstUgl(b)) && !b.KwpProjektValid)
                .ToList();

            string info = $"Es wurden {belegeOhneZuordnung.Count} Belege ohne korrekte Zuordnung gefunden.\r\n" +
                          $"Soll für diese nun die automatische Zuordnung versucht werden?\r\n";


            // Stops when the confirmation dialog returns no value.
            var result = await ModalView.ConfirmationDialogAsync(MainRoot, "Zuordnen", info);

            if (!result.HasValue)
            {
                return;
            }
            
            // index drives the progress text; hitCounter counts documents whose analysis found
            // data without throwing; kwpOkCounter counts those valid after HandleBeleg;
            // errorCounter counts thrown exceptions.
            int index = 0;
            int hitCounter = 0;
            int kwpOkCounter = 0;
            int errorCounter = 0;
            await Task.Run(() =>
            {
                foreach (var beleg in belegeOhneZuordnung)
                {
                    index++;
                    // The queued text reads index when it runs, so it may skip numbers while the
                    // loop runs ahead.
                    this.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
                    {
                        InfoTextBlockZuordnung.Text = $"Überprüfte Belege: {index}/{belegeOhneZuordnung.Count}";
                    });

                    try
                    {
                        // If loading the file or any analysis step throws, the document counts as
                        // an error and is skipped.
                        belegeDb.LoadDatei(beleg);

                        // A document enters at most one of the two branches, since IstERechnung
                        // and IstUgl need different file types.
                        if (IstERechnung(beleg))
                        {
                            analyse.AnalyzeZugferd(beleg);

                            // FoundData belongs to the shared analyser and reflects its last
                            // Analyze call, which here is the one just made for this document.
                            if (analyse.FoundData)
                            {
                                // The document is saved at once only if the handler reports a new
                                // assignment; the save after HandleBeleg stores it in any case.
                                var neuZugeordnet = analyse.HandleKostentraegerAnalyseResult(beleg);
                                if (neuZugeordnet)
                                {
                                    belegeDb.SaveBelegToDB(beleg);
                                }
                            }
                            else
                            {
                                // Without found data the document is skipped: no hit, no KWP step
                                // and no error are counted.
                                continue;
                            }
                        }

                        if (IstUgl(beleg))
                        {
                            analyse.AnalyzeUgl(beleg);
                            if (analyse.FoundData)
                            {
                                var neuZugeordnet = analyse.HandleKostentraegerAnalyseResult(beleg);
                                if (neuZugeordnet)
                                {
                                    belegeDb.SaveBelegToDB(beleg);
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        errorCounter++;
                        continue;
                    }

                    // Reached only when an analysis found data; the hit is counted even if the KWP
                    // step below then fails.
                    hitCounter++;
                    try
                    {
                        // HandleBeleg runs on the assigned document, which is then saved again;
                        // its outcome is judged by KwpProjektValid below.
                        kwpErService.HandleBeleg(beleg);
                        belegeDb.SaveBelegToDB(beleg);
                    }
                    catch (Exception exception)
                    {
                        errorCounter++;
                        continue;
                    }

                    // Counted only when the KWP step succeeded and left the project assignment
                    // valid.
                    if (beleg.KwpProjektValid)
                    {
                        kwpOkCounter++;
                    }
                }
            });

            // Example: 5 documents, 3 with found data, one of which fails in HandleBeleg and one
            // of which ends valid, give totals of 5, 3 and 1.
            info = $"Belege insgesamt: {belegeOhneZuordnung.Count}\r\n" +
                   $"Kostenträger für Belege gefunden: {hitCounter}\r\n" +
                   $"Kostenträger erfolgreich in KWP verifiziert: {kwpOkCounter}";

            await ModalView.MessageDialogAsync(MainRoot, "Zuordnen", info);
        }

        /// <summary>
        /// All documents with the type of their file (Datei.DateiTyp), which tells e-invoices from
        /// UGL documents: both carry the document's own BelegArt.
        /// </summary>
        private static List<BelegData> GetBelegeMitDateiTyp(IBelegDbService belegeDb)
        {
            // Every stored document is wrapped in BelegData, which carries the DateiTyp that the
            // filters need.
            var belege = belegeDb.GetAllBelege().Select(b => new BelegData(b)).ToList();
            // File types come in one call for all IDs; an ID without an entry leaves DateiTyp
            // null, and neither IstERechnung nor IstUgl accepts a null type.
            var dateiTypen = belegeDb.GetDateiTypenForBelegIds(belege.Select(b => b.ID));
            belege.ForEach(b => b.DateiTyp = dateiTypen.GetValueOrDefault(b.ID));
            return belege;
        }

        /// <summary>
        /// An invoice or credit note (what the ER export takes) from a ZUGFeRD or XRechnung file;
        /// an XRechnung is also kept as a PDF with its XML embedded (XRechnung_PDF), beside or in
        /// place of the XML file, so the file type read may be either.
        /// </summary>
        private static bool IstERechnung(BelegData beleg) =>
            (beleg.BelegArt == BelegArtHandler.FromBelegArt(BelegArt.Rechnung) || beleg.IsGutschrift)
            && beleg.DateiTyp?.ToLower() is "zugferd" or "xrechnung" or "xrechnung_pdf";

        /// <summary>
        /// The type is compared in lower case, so "UGL" and "ugl" both match; a null type never
        /// matches.
        /// </summary>
        private static bool IstUgl(BelegData beleg) => beleg.DateiTyp?.ToLower() == "ugl";

        /// <summary>
        /// After confirmation, writes a sample mandanten.json with two client entries into the
        /// configured data directory.
        /// </summary>
        private async void CreateMandantenFile_OnClick(object sender, RoutedEventArgs e)
        {
            var service = AppCommon.Container.Resolve<ISettingsService>();
            var mainDir = service.GetValue(EmKeys.DatenVerzeichnis, "");

            var info = "Es wird eine Beispiel-Datei (mandanten.json) für Mandanten angelegt.\r\n" +
                       $"Diese liegt dann im '{mainDir}' Verzeichnis.\r\n" +
                       $"Wenn die Datei angepasst wurde, muss sie in ein neues Unterverzeichnis\r\n" +
                       $"'EinkaufsMonitor\\Mandanten' eingefügt werden. Ab dem nächsten Start wird \r\n" +
                       $"dann diese eingelesen und beim Start der gewünschte Mandant abgefragt.\r\n" +
                       $"Soll die Datei jetzt erzeugt werden?\r\n";

            var result = await ModalView.ConfirmationDialogAsync(MainRoot, "Mandanten-Datei", info);

            if (!result.HasValue)
            {
                return;
            }

            // Mandanten is filled by a collection initializer without new, which adds to the
            // collection MandantenInfos already holds; that collection must therefore not be null.
            var content = new MandantenInfos
            {
                Mandanten =
                    {
                        new MandantenInfo()
                        {
                            // The first sample fills the detail infos and the supplier filter; the
                            // second sets only the id, the name and the database names.
                            MandantenId = "01",
                            MandantenName = "Mandant_Name_01",
                            EmDbName = "EinkaufsMonitor01",
                            KwpDbName = "BNWINS_01",
                            KwpDetailInfos = new KwpDetailInfo
                            {
                                KwpAdressen = new KwpDetailInfoItem
                                {
                                    KwpDbName = "BNWINS_01",
                                    KwpTabellenName = "adrAdressen01",
                                },
                                KwpRegie = new KwpDetailInfoItem
                                {
                                    KwpDbName = "BNWINS_02",
                                    KwpTabellenName = "Regie",
                                    KwpDbUser = "BNWIN2000_user",
                                    KwpDbPassword = "<Passwort>",
                                    KwpSqlServer = "TEST-SQLSERVER\\KWP"
                                },
                            },
                            LieferantenInfo = new LieferantenInfo
                            {
                                FilterADR_KST = "01",
                            }
                        },
                        new MandantenInfo()
                        {
                            MandantenId = "02",
                            MandantenName = "Mandant_Name_02",
                            EmDbName = "EinkaufsMonitor_02",
                            KwpDbName = "BNWINS_02",
                        }
                }
            };

            // Indented output keeps the sample readable for editing by hand.
            var jsonString = JsonConvert.SerializeObject(content, Formatting.Indented);
            var filename = Path.Combine(mainDir, "mandanten.json");
            // WriteAllText replaces an existing mandanten.json in that directory without asking.
            File.WriteAllText(filename, jsonString);
        }

        /// <summary>
        /// Finds transferred e-invoices whose archive entry is recorded as not done, asks for
        /// confirmation, and then archives them one by one on the UI thread.
        /// </summary>
        private async void ArchivTransfer_OnClick(object sender, RoutedEventArgs e)
        {
            var belegeDb = AppCommon.Container.Resolve<IBelegDbService>();
            var kwpErService = AppCommon.Container.Resolve<IKwpErService>();
            var belegeList = GetBelegeMitDateiTyp(belegeDb);
            // Only e-invoices already transferred whose archive flag exists and is false are
            // selected; a missing flag (no value) excludes the document.
            var belegeNichtImArchiv = belegeList
                .Where(b =>
                {
                    if (IstERechnung(b))
                    {
                        if (b.GetKwpErTransfered())
                        {
                            if (b.GetKwpArchivEintragErfolgt().HasValue)
                            {
                                return !b.GetKwpArchivEintragErfolgt().Value;
                            }
                        }
                    }
                    return false;
                })
                .ToList();

            string info = string.Empty;
            // When nothing is found, the user is told so and no confirmation is asked.
            if (belegeNichtImArchiv.Count <= 0)
            {
                info = "Es wurden keine Belege zum nachträglichen Übertragen in das Archiv gefunden!";

                await ModalView.MessageDialogAsync(MainRoot, "Archiv Übertragung", info);
                return;
            }

            info =
                $"Es wurden {belegeNichtImArchiv.Count} Belege zum nachträglichen Übertragen in das Archiv gefunden!\r\n" +
                $"Sollen diese jetzt übertragen werden?";

            var result = await ModalView.ConfirmationDialogAsync(MainRoot, "Archiv Übertragung", info);
            if (!result.HasValue)
            {
                return;
            }

            // Each document is loaded, archived and saved in that order before the next one
            // begins; an exception ends the loop, and documents handled before it stay archived.
            foreach (var beleg in belegeNichtImArchiv)
            {
                belegeDb.LoadDatei(beleg);
                kwpErService.BelegToArchiv(beleg);
                belegeDb.SaveBelegToDB(beleg);
            }

            return;
        }

        /// <summary>
        /// Shows the metadata the KwpEingangsrechnungFeld1 script can use, built from sample
        /// objects: the document and invoice in the first set, rebBemerkung in the second. The Test
        /// handler validates against the same two sets.
        /// </summary>
        private async void MetaKwpEingangsrechnungFeld1_OnClick(object sender, RoutedEventArgs e)
        {
            // Beispiel-Objekte erstellen
            var beleg = new BelegData(new Beleg
            {
                NettoGesamtBetrag = 75000m,
                BelegDatum = new DateTime(2025, 07, 05),
            });

            var bemerkung = new rebBemerkung();
            var rechnung = new rebEinRechnung();

            // Metadaten für das Skript "KwpEingangsrechnungFeld1" generieren
            var metadataText = RuleMetadataGenerator.GenerateMetadata(
                new object[] { beleg, rechnung },
                new object[] { bemerkung });

            // Ergebnis anzeigen
            var messageCaption = $"Die Metadaten für das Skript KwpEingangsrechnungFeld1:{Environment.NewLine}{metadataText}";
            await ModalView.MessageScrollDialogAsync(MainRoot,"Metadaten", messageCaption, "Schließen");
        }

        private void LoadKwpEingangsrechnungFeld1_OnClick(object sender, RoutedEventArgs e)
        {
            // The key is the KwpKeys constant with "_Skript" appended, the same key
            // SaveKwpEingangsrechnungFeld1_OnClick writes.
            var script = _settingsService.GetValue(KwpKeys.KwpEingangsrechnungFeld1 + "_Skript", "");

            this.TextBoxKwpEingangsrechnungFeld1_Skript.Text = script;
        }

        /// <summary>
        /// Tests the edited text in two steps, each ending with a message on failure: deserializing
        /// the JSON into UebertragungsRegeln, then running RuleValidator against the sample objects
        /// the metadata view uses. The rules are only checked, not applied.
        /// </summary>
        private async void TestKwpEingangsrechnungFeld1_OnClick(object sender, RoutedEventArgs args)
        {
            var script = this.TextBoxKwpEingangsrechnungFeld1_Skript.Text;

            // Erstelle Test-Parameter mit tatsächlichen Werten
            var testBeleg = new BelegData(new Beleg
            {
                NettoGesamtBetrag = 75000m,
                BelegDatum = new DateTime(2025, 07, 05),
            });
            var testBemerkung = new rebBemerkung();
            var testRechnung = new rebEinRechnung();

            UebertragungsRegeln? rules = null;
            string? info;

            try
            {
                // Malformed JSON throws here and is reported with the parser's message, and the
                // validation step is not reached.
                rules = JsonConvert.DeserializeObject<UebertragungsRegeln>(script);
            }
            catch (Exception ex)
            {
                info = "Fehler! Die JSON-Datei konnte nicht eingelesen werden. Auf Syntax-Fehler prüfen!";
                info += Environment.NewLine + ex.Message;

                await ModalView.MessageDialogAsync(MainRoot, "Test Skript", info);

                return;
            }

            try
            {
                RuleValidator.ValidateRules(rules, new object[] { testBeleg, testRechnung }, new object[] { testBemerkung });
            }
            catch (Exception ex)
            {
                info = "Fehler! Die Prüfung des Skripts ist fehlgeschlagen!";
                info += Environment.NewLine + ex.Message;

                await ModalView.MessageDialogAsync(MainRoot, "Test Skript", info);

                return;
            }

            // Success means both deserialization and validation passed; testing saves nothing.
            info = "Erfolg! Die Prüfung des Skripts war syntaktisch in Ordnung!";

            await ModalView.MessageDialogAsync(MainRoot, "Test Skript", info);
        }

        private async void SaveKwpEingangsrechnungFeld1_OnClick(object sender, RoutedEventArgs e)
        {
            var script = this.TextBoxKwpEingangsrechnungFeld1_Skript.Text;
            // Stored under the same key the Load handler reads; "Standard" is passed as the third
            // argument, as in every save here.
            _settingsService.SetValue(KwpKeys.KwpEingangsrechnungFeld1 + "_Skript", script, "Standard");

            var info = $"Das Skript wurde gespeichert!";
            await ModalView.MessageDialogAsync(MainRoot, "Skript", info);
        }

        /// <summary>
        /// Metadata view for KwpQuelleProjektleitung, with five sample objects in the first set and
        /// the document alone in the second.
        /// </summary>
        private async void MetaKwpQuelleProjektleitungSkriptOnClick(object sender, RoutedEventArgs e)
        {
            // Beispiel-Objekte erstellen
            var beleg = new BelegData(new Beleg
                {
                    NettoGesamtBetrag = 75000m,
                    BelegDatum = new DateTime(2025, 07, 05),
                }); 
            var kwpBestellung = new Bestellung();
            var kwpProjekt = new Projekt();
            var kwpRegie = new Regie();
            var lieferantenInfos = new EinkaufsMonitorBL.Data.Types.LieferantInfos();

            // Metadaten für das Skript "KwpQuelleProjektleitung" generieren
            var metadataText = RuleMetadataGenerator.GenerateMetadata(
                new object[] { beleg, kwpBestellung, kwpProjekt, kwpRegie, lieferantenInfos },
                new object[] { beleg });

            // Ergebnis anzeigen
            var messageCaption = $"Die Metadaten für das Skript KwpQuelleProjektleitung:{Environment.NewLine}{metadataText}";
            await ModalView.MessageScrollDialogAsync(MainRoot,"Metadaten", messageCaption, "Schließen");
        }

        private void LoadKwpQuelleProjektleitungSkriptOnClick(object sender, RoutedEventArgs e)
        {
            // The key is built the same way as for the other KwpKeys script, the constant plus
            // "_Skript", and is shared with the save handler.
            var script = _settingsService.GetValue(KwpKeys.KwpQuelleProjektleitung + "_Skript", "");

            this.TextBoxKwpQuelleProjektleitung.Text = script;

        }

        /// <summary>
        /// Same two-step test as for KwpEingangsrechnungFeld1, using the five objects of the
        /// KwpQuelleProjektleitung metadata view; the document appears in both sets.
        /// </summary>
        private async void TestKwpQuelleProjektleitung_Skript_OnClick(object sender, RoutedEventArgs args)
        {
            var script = this.TextBoxKwpQuelleProjektleitung.Text;

            // Erstelle Test-Parameter mit tatsächlichen Werten
            var beleg = new BelegData(new Beleg
            {
                NettoGesamtBetrag = 75000m,
                BelegDatum = new DateTime(2025, 07, 05),
            });
            var kwpBestellung = new Bestellung();
            var kwpProjekt = new Projekt();
            var kwpRegie = new Regie();
            var lieferantenInfos = new EinkaufsMonitorBL.Data.Types.LieferantInfos();

            UebertragungsRegeln? rules = null;
            string? info;

            try
            {
                rules = JsonConvert.DeserializeObject<UebertragungsRegeln>(script);
            }
            catch (Exception ex)
            {
                info = "Fehler! Die JSON-Datei konnte nicht eingelesen werden. Auf Syntax-Fehler prüfen!";
                info += Environment.NewLine + ex.Message;

                await ModalView.MessageDialogAsync(MainRoot, "Test Skript", info);

                return;
            }

            try
            {
                // The arrays match those in MetaKwpQuelleProjektleitungSkriptOnClick, so a script
                // written from that listing is validated against the same types.
                RuleValidator.ValidateRules(rules,
                    new object[] { beleg, kwpBestellung, kwpProjekt, kwpRegie, lieferantenInfos },
                    new object[] { beleg });
            }
            catch (Exception ex)
            {
                info = "Fehler! Die Prüfung des Skripts ist fehlgeschlagen!";
                info += Environment.NewLine + ex.Message;

                await ModalView.MessageDialogAsync(MainRoot, "Test Skript", info);

                return;
            }

            info = "Erfolg! Die Prüfung des Skripts war syntaktisch in Ordnung!";

            await ModalView.MessageDialogAsync(MainRoot, "Test Skript", info);
        }

        private async void SaveKwpQuelleProjektleitung_Skript_OnClick(object sender, RoutedEventArgs e)
        {
            var script = this.TextBoxKwpQuelleProjektleitung.Text;
            // Same key that LoadKwpQuelleProjektleitungSkriptOnClick reads.
            _settingsService.SetValue(KwpKeys.KwpQuelleProjektleitung + "_Skript", script, "Standard");

            var info = $"Das Skript wurde gespeichert!";
            await ModalView.MessageDialogAsync(MainRoot, "Skript", info);
        }

        /// <summary>
        /// Metadata view for the AutoSachlichFreigabe script, with the document and an order in the
        /// first set and the document in the second.
        /// </summary>
        private async void MetaAutoSachlichFreigabeSkriptOnClick(object sender, RoutedEventArgs e)
        {
            // Beispiel-Objekte erstellen
            var beleg = new BelegData(new Beleg
                {
                    NettoGesamtBetrag = 10000m,
                    BelegDatum = new DateTime(2026, 01, 15),
                }); 
            var kwpBestellung = new Bestellung();

            // Metadaten für das Skript "AutoSachlichFreigabe" generieren
            var metadataText = RuleMetadataGenerator.GenerateMetadata(
                new object[] { beleg, kwpBestellung },
                new object[] { beleg });

            // Ergebnis anzeigen
            var messageCaption = $"Die Metadaten für das Skript AutoSachlichFreigabe:{Environment.NewLine}{metadataText}";
            await ModalView.MessageScrollDialogAsync(MainRoot,"Metadaten", messageCaption, "Schließen");
        }

        private void LoadAutoSachlichFreigabeSkriptOnClick(object sender, RoutedEventArgs e)
        {
            // Unlike the two other scripts, this one has its own EmKeys key with no suffix
            // appended.
            var script = _settingsService.GetValue(EmKeys.AutomatischeSachlicheFreigabe_Skript, "");

            this.TextBoxAutoSachlichFreigabe.Text = script;
        }

        /// <summary>
        /// Besides checking the script, this test sets sample values from TextBoxTestParameter,
        /// applies the rules and shows the result. A malformed line, a bad value or a failed step
        /// shows a message and stops before the rules run.
        /// </summary>
        private async void TestAutoSachlichFreigabe_Skript_OnClick(object sender, RoutedEventArgs args)
        {
            var script = this.TextBoxAutoSachlichFreigabe.Text;

            // Erstelle Test-Parameter mit tatsächlichen Werten
            var beleg = new BelegData(new Beleg
            {
                BelegDatum = new DateTime(2026, 01, 15),
            });
            // Both test objects start from their defaults apart from the document date; the
            // parameter lines below are the only way to give them values.
            var kwpBestellung = new Bestellung();

            // ✅ Lese Test-Werte aus der TextBox (Format: Beleg.NettoGesamtBetrag=75000)
            var testParamsText = TextBoxTestParameter.Text;
            // Empty lines are dropped by the split; the check in the loop also skips lines
            // holding only whitespace.
            var lines = testParamsText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
    
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
        
                // TrimEntries strips spaces around the name and the value, and a line with a
                // second '=' gives three parts and is rejected. Example: " Beleg.NettoGesamtBetrag
                // = 75000 " yields "Beleg.NettoGesamtBetrag" and "75000".
                var parts = line.Split('=', StringSplitOptions.TrimEntries);
                if (parts.Length != 2)
                {
                    await ModalView.MessageDialogAsync(MainRoot, "Fehler", 
                        $"Ungültiges Format in Zeile: {line}\nErwartet: Objekt.Property=Wert");
                    return;
                }
        
                var propertyPath = parts[0].Trim(); // z.B. "Beleg.NettoGesamtBetrag"
                var valueStr = parts[1].Trim();     // z.B. "75000"
        
                // ✅ Setze den Wert per Reflection
                try
                {
                    // Lines are applied in order, so a later line for the same property overwrites
                    // an earlier one.
                    SetPropertyValue(beleg, kwpBestellung, propertyPath, valueStr);
                }
                catch (Exception ex)
                {
                    await ModalView.MessageDialogAsync(MainRoot, "Fehler", 
                        $"Fehler beim Setzen des Parameters: {line}\n{ex.Message}");
                    return;
                }
            }

            // Skript als Objekt deserialisieren
            UebertragungsRegeln? rules = null;
            // The script is parsed only after all parameters are set, so parameter errors are
            // reported first.
            try
            {
                rules = JsonConvert.DeserializeObject<UebertragungsRegeln>(script);
            }
            catch (Exception ex)
            {
                var info2 = "Fehler! Die JSON-Datei konnte nicht eingelesen werden. Auf Syntax-Fehler prüfen!";
                info2 += Environment.NewLine + ex.Message;

                await ModalView.MessageDialogAsync(MainRoot, "Test Skript", info2);

                return;
            }

            try
            {
                RuleValidator.ValidateRules(rules, new object[] { beleg, kwpBestellung }, new object[] { beleg });
            }
            catch (Exception ex)
            {
                var info2 = "Fehler! Die Prüfung des Skripts ist fehlgeschlagen!";
                info2 += Environment.NewLine + ex.Message;

                await ModalView.MessageDialogAsync(MainRoot, "Test Skript", info2);

                return;
            }

            // ✅ Rule Engine ausführen
            var engine = new RuleEngine();
            // Unlike the other tests, this applies the rules to the test objects and changes them;
            // ApplyRules gets the same two sets the validator checked.
            var result = engine.ApplyRules(rules, new object[] { beleg, kwpBestellung }, new object[] { beleg });

            // StatusSachlich is read after ApplyRules, so it shows the state the rules left on the
            // test document.
            var status = beleg.StatusSachlich.Item1;

            // ✅ Ergebnis anzeigen
            var info =
                $"Erfolg! Die Prüfung des Skripts war syntaktisch in Ordnung!{Environment.NewLine}" +
                $"Test-Ergebnis: Regel angewendet={result}, Status={status}{Environment.NewLine}{Environment.NewLine}";
            // Only these three values are listed, whatever lines were given; they are read after
            // the rules ran, so they show what the rules left.
            info +=
                $"Verwendete Parameter:{Environment.NewLine}" +
                $"- Beleg.NettoGesamtBetrag={beleg.NettoGesamtBetrag}{Environment.NewLine}" +
                $"- Bestellung.SummeBestellWert={kwpBestellung.SummeBestellWert}{Environment.NewLine}" +
                $"- Bestellung.BestellFortschritt={kwpBestellung.BestellFortschritt}";

            await ModalView.MessageDialogAsync(MainRoot, "Test Skript", info);
        }

        /// <summary>
        /// Setzt den Wert einer Property basierend auf dem Pfad (z.B. "Beleg.NettoGesamtBetrag")
        /// </summary>
        private void SetPropertyValue(BelegData beleg, Bestellung bestellung, string propertyPath, string value)
        {
            // Exactly one dot is allowed: "Beleg.NettoGesamtBetrag" passes, while "Beleg" and
            // "Beleg.Datei.Name" are rejected.
            var pathParts = propertyPath.Split('.');
            if (pathParts.Length != 2)
            {
                throw new ArgumentException($"Ungültiges Format: '{propertyPath}'. Erwarte 'Objekt.Property'");
            }

            // The object name is matched case-sensitively by the switch below, so "beleg" is
            // rejected.
            var objectName = pathParts[0];  // "Beleg" oder "Bestellung"
            var propertyName = pathParts[1]; // "NettoGesamtBetrag"

            // Wähle das richtige Objekt
            object targetObject = objectName switch
            {
                "Beleg" => beleg,
                "Bestellung" => bestellung,
                _ => throw new ArgumentException($"Unbekanntes Objekt: '{objectName}'. Erlaubt: Beleg, Bestellung")
            };

            // Finde die Property
            var propertyInfo = targetObject.GetType().GetProperty(propertyName);
            // GetProperty(string) finds only public properties and matches names case-sensitively,
            // so "nettogesamtbetrag" is not found.
            if (propertyInfo == null)
            {
                throw new ArgumentException($"Property '{propertyName}' existiert nicht in '{objectName}'");
            }

            // Properties without a setter are rejected before any conversion is tried.
            if (!propertyInfo.CanWrite)
            {
                throw new ArgumentException($"Property '{propertyName}' in '{objectName}' ist read-only");
            }

            // Konvertiere den Wert in den richtigen Typ
            try
            {
                // One branch sets convertedValue; types not listed go through Convert.ChangeType
                // with a nullable's underlying type, so DateTime? converts as DateTime.
                object convertedValue;

                // A type and its nullable form share one parser, and the boxed plain value is
                // accepted by SetValue for the nullable property too.
                if (propertyInfo.PropertyType == typeof(decimal) || propertyInfo.PropertyType == typeof(decimal?))
                {
                    // Decimal and double are parsed with the invariant culture, so the dot is the
                    // decimal separator: "75000.5" gives 75000.5 whatever the system culture.
                    convertedValue = decimal.Parse(value, CultureInfo.InvariantCulture);
                }
                else if (propertyInfo.PropertyType == typeof(int) || propertyInfo.PropertyType == typeof(int?))
                {
                    // int.Parse uses the current culture; bool.Parse below accepts "true" or
                    // "false" in any letter case.
                    convertedValue = int.Parse(value);
                }
                else if (propertyInfo.PropertyType == typeof(double) || propertyInfo.PropertyType == typeof(double?))
                {
                    convertedValue = double.Parse(value, CultureInfo.InvariantCulture);
                }
                else if (propertyInfo.PropertyType == typeof(bool) || propertyInfo.PropertyType == typeof(bool?))
                {
                    convertedValue = bool.Parse(value);
                }
                else if (propertyInfo.PropertyType == typeof(string))
                {
                    convertedValue = value;
                }
                else
                {
                    // Versuche generische Konvertierung
                    convertedValue = Convert.ChangeType(value, Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType);
                }

                propertyInfo.SetValue(targetObject, convertedValue);
            }
            catch (Exception ex)
            {
                // Every conversion or assignment failure becomes an ArgumentException that names
                // the value, the property and its type; the caller shows its message and stops the
                // test.
                throw new ArgumentException($"Fehler beim Konvertieren von '{value}' für Property '{propertyName}' (Typ: {propertyInfo.PropertyType.Name}): {ex.Message}");
            }
        }
        
        private async void SaveAutoSachlichFreigabe_Skript_OnClick(object sender, RoutedEventArgs e)
        {
            var script = this.TextBoxAutoSachlichFreigabe.Text;
            // Same EmKeys key that LoadAutoSachlichFreigabeSkriptOnClick reads.
            _settingsService.SetValue(EmKeys.AutomatischeSachlicheFreigabe_Skript, script, "Standard");

            var info = $"Das Skript wurde gespeichert!";
            await ModalView.MessageDialogAsync(MainRoot, "Skript", info);
        }
    }
}
