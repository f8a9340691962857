/*
 * Renders a titled address block for QuestPDF documents. It draws a semibold title with a rule
 * beneath it, then the company name, street and city, each on its own line.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace EinkaufsMonitorBL.PDF
{
    public class AddressComponent : IComponent
    {
        string Title { get; }
        Address Address { get; }

        public AddressComponent(string title, Address address)
        {
            Title = title;
            Address = address;
        }

        public void Compose(IContainer container)
        {
            // ShowEntire keeps the whole block on one page instead of letting it split across a
            // page break.
            container.ShowEntire().Column(column =>
            {
                column.Spacing(2);

                column.Item().Text(Title).SemiBold();
                column.Item().PaddingBottom(5).LineHorizontal(1);
                column.Item().Text(Address.CompanyName);
                column.Item().Text(Address.Street);
                column.Item().Text(Address.City ?? "");
            });
        }
    }

}
