/*
 * Renders a payment-terms block with QuestPDF in small type: a heading and rule, the net due date,
 * an optional cash-discount line and an optional direct-debit note. ShowEntire keeps the whole
 * block together on one page.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using EinkaufsMonitor.ViewModels.Data;
using EinkaufsMonitor.BL.Data.Types.HT;
using static EinkaufsMonitor.BL.Data.Types.HT.HTappEnums;

namespace EinkaufsMonitor.BL.PDF;

    public class ZKComponent : IComponent
    {
		private readonly BelegData _beleg;

		public ZKComponent(BelegData beleg)
		{
			_beleg = beleg;
		}

		public void Compose(IContainer container)
        {
            var smallFontSize = 8;

            container.ShowEntire().Column(column =>
            {
                column.Spacing(2);
                column.Item().Text($"Zahlungskonditionen").SemiBold().FontSize(smallFontSize);
				column.Item().PaddingBottom(2).LineHorizontal(1);

				// Dates use the short date format and amounts the currency format of the current
				// culture.
				var netoDateString = $"Netto bis zum {_beleg.FaelligkeitsDatum:d}";
                column.Item().Text(netoDateString).FontSize(smallFontSize);

                // A set SkontoDatum1 requires SkontoProzent1 to be set as well, since its Value is
                // read without a check.
                if (_beleg.SkontoDatum1 != null)
                {
                    column.Item().Text($"Skonto {_beleg.SkontoProzent1!.Value:F}% / {_beleg.SkontoBetrag1:C} bis zum {_beleg.SkontoDatum1!.Value:d}").FontSize(smallFontSize);
				}

                if (_beleg.Abbuchung != null && _beleg.Abbuchung == true)
                {
					column.Item().Text($"Zahlung per Lastschrifteinzug.").FontSize(smallFontSize);
				}
			});
        }        
    }
