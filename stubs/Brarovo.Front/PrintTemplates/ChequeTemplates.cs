// Stand-in for the Front's cheque templates (Brarovo.Front.PrintTemplates.Cheques.*.TemplateModels,
// Brarovo.Front.Views.Cheques): the braratroCard template models and the markup made from them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.PrintTemplates.Cheques.Razor.TemplateModels;
using Brarovo.Front.PrintTemplates.Cheques.Xslt.TemplateModels;

namespace Brarovo.Front.PrintTemplates.Cheques.Xslt.TemplateModels
{
    public interface IBraratroCardShort
    {
        string OperationName { get; }

        string CardNumber { get; }

        string CardOwner { get; }

        string OperationId { get; }

        decimal Amount { get; }

        string Error { get; }

        IEnumerable<KeyValuePair<string, decimal>> Rows { get; }
    }
}

namespace Brarovo.Front.PrintTemplates.Cheques.Razor.TemplateModels
{
    public interface IBraratroCardShortCheque : IBraratroCardShort
    {
    }
}

namespace Brarovo.Front.Views.Cheques
{
    public sealed class ChequeCommonData
    {
    }

    public static class ChequeTemplates
    {
        public static XElement GetBraratroCardShortChequeMarkup(Lazy<IBraratroCardShort> xsltModel, Lazy<IBraratroCardShortCheque> razorModel)
        {
            var model = xsltModel.Value;
            var doc = new XElement("doc",
                new XElement("f1", "braratroCard: " + model.OperationName),
                Pair("Карта", model.CardNumber),
                Pair("Владелец", model.CardOwner));
            if (string.IsNullOrEmpty(model.Error))
            {
                doc.Add(Pair("Операция", model.OperationId), Pair("Сумма", Money(model.Amount)));
                doc.Add(model.Rows.Select(r => Pair(r.Key, Money(r.Value))));
            }
            else
            {
                doc.Add(new XElement("f0", "Ошибка: " + model.Error));
            }
            return doc;
        }

        private static XElement Pair(string left, string right)
        {
            return new XElement("pair", new XAttribute("left", left ?? string.Empty), new XAttribute("right", right ?? string.Empty));
        }

        private static string Money(decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
