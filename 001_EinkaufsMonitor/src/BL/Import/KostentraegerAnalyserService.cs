/*
 * Scans an invoice document for cost-carrier references and writes the longest project and order
 * numbers found back into the Beleg. The references are project, Regie and order numbers, plus
 * configured general cost-carrier words. Each Analyze call resets AnalyseInfos, stores the Beleg
 * in a field and checks its file type. It then extracts the text to scan and runs AnalyseString,
 * whose search formats come from the settings service. ZUGFeRD and XRechnung files are scanned as
 * their XML text, and UGL documents through their customer order number and text. Results stay in
 * AnalyseInfos until the next call, and FoundData reads them from there.
 */
using EinkaufsMonitor.BL.Data.Types.HT;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DynamicExpresso;
using EinkaufsMonitor.BL.ZugFerd;
using SolmeRo.Common.Interfaces;
using EinkaufsMonitor.BL.Data.KWP.Settings;

namespace EinkaufsMonitor.BL.Import;

	public class KostentraegerAnalyserService : IKostentraegerAnalyserService
	{
		private readonly ISettingsService _settingsService;
		/// <summary>
		/// Beleg of the current Analyze call; every helper reads it, so helpers may only run after
		/// SetCurrentBeleg.
		/// </summary>
		private Beleg _beleg;

		/// <summary>
		/// Null until the first Analyze call, so FoundData must not be read before one has run.
		/// </summary>
		public KtAnalyseInfos AnalyseInfos { get; private set; }
		public KostentraegerAnalyserService(ISettingsService settingsService)
		{
			_settingsService = settingsService;
		}

		public void AnalyzeZugferd(Beleg beleg)
		{
			// Reset first so that an early return below leaves no results from a previous Beleg.
			AnalyseInfos = new KtAnalyseInfos();

			SetCurrentBeleg(beleg);
			if (!CheckBelegZugferd())
				return;
			var analyseInfos = GetAnalyseInfosZugferd();
			// A null from the extractor (no XML found or empty text) still leaves an empty result
			// rather than null.
			AnalyseInfos = analyseInfos ?? new KtAnalyseInfos();
			SetAnalyseInfosToBeleg();
		}

		public void AnalyzeUgl(Beleg beleg)
		{
			AnalyseInfos = new KtAnalyseInfos();

			SetCurrentBeleg(beleg);
			if (!CheckBelegUgl())
				return;
			var analyseInfos = GetAnalyseInfosUgl();
			AnalyseInfos = analyseInfos ?? new KtAnalyseInfos();
			SetAnalyseInfosToBeleg();
		}

		/// <summary>
		/// True when the last analysis found at least one project or order number.
		/// </summary>
		public bool FoundData => AnalyseInfos.ProjektNrListFixed.Any() | AnalyseInfos.BestellNrListFixed.Any();

		private void SetAnalyseInfosToBeleg()
		{
			//Wenn möglich das längst Element etzen: ersetzt 123 z.B. optimal mit 2023 123
			if (AnalyseInfos.BestellNrListFixed.Any())
				_beleg.BestellNummer = AnalyseInfos.BestellNrListFixed.MaxBy((b => b.Length));
			// An empty list leaves the Beleg's existing ProjektNummer, and likewise BestellNummer,
			// unchanged.
			if (AnalyseInfos.ProjektNrListFixed.Any())
				_beleg.ProjektNummer = AnalyseInfos.ProjektNrListFixed.MaxBy((p => p.Length));

			// Only the longest value is written to the Beleg, so any further ones are only logged.
			if (AnalyseInfos.BestellNrListFixed.Count > 1)
				Log.Information("Mehrere Bestellnummern: " + String.Join("; ", AnalyseInfos.BestellNrListFixed) + " ;");
			if (AnalyseInfos.ProjektNrListFixed.Count > 1)
				Log.Information("Mehrere Projektnummern: " + String.Join("; ", AnalyseInfos.ProjektNrListFixed));
		}

		private KtAnalyseInfos GetAnalyseInfosZugferd()
		{
			KtAnalyseInfos infos = new KtAnalyseInfos();
			string text = string.Empty;
			// Type checks compare in lowercase, so "ZUGFeRD" and "zugferd" are treated alike.
			if (_beleg.Datei.DateiTyp.ToLower() == "zugferd")
			{
				// ZUGFeRD: the XML is taken out of the PDF bytes; no stream or empty text ends the
				// analysis with null.
				Stream xmlStream = PDFtoXML.GetXmlStreamFromByteArray(_beleg.Datei.DateiDaten);
				if (xmlStream == null)
					return null;
				text = GetTextFromStream(xmlStream);
				if (string.IsNullOrEmpty(text))
					return null;
			}
			if (_beleg.Datei.DateiTyp.ToLower() == "xrechnung")
			{
				// XRechnung: the file bytes are the XML itself and are read as UTF-8.
				var stream= new MemoryStream(_beleg.Datei.DateiDaten);
				text = GetTextFromStream(stream);
				if (string.IsNullOrEmpty(text))
					return null;
			}

			AnalyseString(text, ref infos);
			infos.Xml = text;

			return infos;
		}

		private KtAnalyseInfos GetAnalyseInfosUgl()
		{
			KtAnalyseInfos infos = new KtAnalyseInfos();
			Stream XmlStream = new MemoryStream(_beleg.Datei.DateiDaten);
			if (XmlStream == null)
				return null;
			// UGL analysis scans the Beleg's customer order number and text, joined by "; ", not
			// the file bytes.
			string text=_beleg.KundenauftragsNummer+"; "+_beleg.KundenauftragsText;
			if (string.IsNullOrEmpty(text))
				return null;

			AnalyseString(text, ref infos);
			infos.Xml = text;

			return infos;
		}

		private string GetTextFromStream(Stream xmlStream)
		{
			var xml = string.Empty;
			// Disposing the reader also closes the passed stream, so it cannot be reused
			// afterwards.
			using (StreamReader reader = new StreamReader(xmlStream, Encoding.UTF8))
			{
				xml = reader.ReadToEnd();
			}

			return xml;
		}

		/// <summary>
		/// Analysiert den übergebenen Text auf Projekte, Bestellnummern und baut das Resultat in das KtAnalyseInfos-Return ein.
		/// Die Formate für die Suche kommen aus den Settings.
		/// </summary>
		/// <param name="text">Das zu analysierende Text</param>
		/// <param name="infos">Für das Return benutzt das Info-Objekt</param>
		private void AnalyseString(string text, ref KtAnalyseInfos infos)
		{
			//Formatierung in den Settings vorgegeben, z.B: 123-2023, 100.1000- oder 123.456 oder -
			string _mask = _settingsService.GetValue(EmKeys.ProjektNrFormat, "");
			// Matches of the project and the Regie format both go into ProjektNrListFixed.
			// Duplicates are removed per format only, so a number found by both formats appears
			// twice.
			List<string> foundMatches;
			if (!string.IsNullOrEmpty(_mask))
			{
				foundMatches = GetMatchesFromFormat(text, _mask);
				infos.ProjektNrListFixed.AddRange(foundMatches);
			}

			_mask = _settingsService.GetValue(EmKeys.RegieNrFormat, "");
			if (!string.IsNullOrEmpty(_mask))
			{
				foundMatches = GetMatchesFromFormat(text, _mask);
				infos.ProjektNrListFixed.AddRange(foundMatches);
			}

			_mask = _settingsService.GetValue(EmKeys.BestellNrFormat, "");
			if (!string.IsNullOrEmpty(_mask))
			{
				foundMatches = GetMatchesFromFormat(text, _mask);
				infos.BestellNrListFixed.AddRange(foundMatches);
			}

			// The setting is a semicolon-separated word list. A word is added in its configured
			// spelling when the text contains it, ignoring case, or, for words longer than three
			// characters, a variant with one extra character.
			string _target = _settingsService.GetValue(EmKeys.AllgemeineKostentraeger, "");
			if (!string.IsNullOrEmpty(_target))
			{
				var words = _target.Split(';');
				foreach (var word in words)
				{
					//aktuelle Suchmaske
					var w = word.Trim();
					if (string.IsNullOrEmpty(w))
						continue;
					//z.B. für NEB: \b(N.?EB|NE.?B|NEB)\b
					var wPatter = GetAllgemeinKostenPattern(w);
					var foundVals = Regex.Matches(text, wPatter, RegexOptions.IgnoreCase).Select(m => m.Value).ToList();
					if (foundVals.Any())
					{
						// Each configured word is added at most once, however often it occurs in
						// the text.
						infos.ProjektNrListFixed.Add(w);
					}
				}
			}
		}

		/// <summary>
		/// Words of up to three characters must match exactly as whole words and are not
		/// regex-escaped. Longer words also accept one extra character between any two letters:
		/// "ABCD" gives \b(A.?BCD|AB.?CD|ABC.?D)\b, which matches "ABCD", "AB-CD" or "AB CD".
		/// </summary>
		private string GetAllgemeinKostenPattern(string word)
		{
			//Erstellung des Patterns für z.B NEB:ist dabei der Aufbau
			//\b(N.?EB|NE.?B|NEB)\b
			if (word.Length <= 3)
			{
				return @"\b(" + word + @")\b";
			}
			var patternParts = new string[word.Length - 1];
			for (int i = 1; i <= word.Length - 1; i++)
			{
				var before = Regex.Escape(word.Substring(0, i));
				var after = Regex.Escape(word.Substring(i));
				patternParts[i-1] = before + ".?" + after;
			}
			return @"\b(" + string.Join("|", patternParts) + @")\b";
		}

		private List<string> GetMatchesFromFormat(string xml, string format)
		{
			// The HashSet drops duplicate formatted matches before the list is returned.
			var matchedStrings = new HashSet<string>(PatternMatcher.FindMatches(xml, format));
			return new List<string>(matchedStrings);
		}

		private void SetCurrentBeleg(Beleg beleg)
		{
			_beleg = beleg;
		}

		//prüfe ob valide beleg und Dateidaten da
		private bool CheckBeleg()
		{
			if (_beleg == null)
				return false;

			if (_beleg.Datei == null)
				return false;

			if (_beleg.Datei.DateiDaten == null)
				return false;

			return true;
		}

		/// <summary>
		/// Accepts only files typed zugferd or xrechnung, in any letter case.
		/// </summary>
		private bool CheckBelegZugferd()
		{
			if (!CheckBeleg())
				return false;

			//prüfen ob Zugferd oder Xrechnung
			if (_beleg.Datei.DateiTyp.ToLower() != "zugferd" &&
				_beleg.Datei.DateiTyp.ToLower() != "xrechnung")
				return false;

			return true;
		}

		/// <summary>
		/// Accepts only files typed ugl, in any letter case.
		/// </summary>
		private bool CheckBelegUgl()
		{
			if (!CheckBeleg())
				return false;

			//prüfen ob UGL
			if (_beleg.Datei.DateiTyp.ToLower() != "ugl")
				return false;

			return true;
		}
	}
