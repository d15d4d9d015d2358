// Stand-in for the Front's common UI library (Brarovo.Front.Common[.Ui[.Core|.MvcFramework...]]): message box
// results, tasks rethrown to the UI thread, the home path, views, models, and the magnetic card parser.
using System;
using System.Threading.Tasks;
using System.Windows;
using Brarovo.Framework.Common.CardProcessor;

namespace Brarovo.Front.Common
{
    public static class MessageBox
    {
        public enum DialogResult
        {
            OK,
        }
    }
}

namespace Brarovo.Front.Common.Ui
{
    public static class TaskExtensions
    {
        public static void RethrowExceptionToUiThread(this Task task)
        {
            // Only writes the fault to standard error once the task fails; nothing is rethrown and
            // no UI thread is involved.
            task.ContinueWith(t => Console.Error.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}

namespace Brarovo.Front.Common.Ui.Core
{
    public static class HomePathHelper
    {
        public static string HomePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("BRAROVO_HOME")
                    ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brarovo", "Front");
            }
        }
    }
}

namespace Brarovo.Front.Common.Ui.Core.CardProcessor.CardParser
{
    public sealed class MagnetCardParser : ICardParser
    {
        public string CardType => "magnet";

        public ICardInfo Parse(string track)
        {
            return string.IsNullOrEmpty(track) ? null : new MagnetCard(track);
        }

        private sealed class MagnetCard : ICardInfo
        {
            public MagnetCard(string track)
            {
                Track = track;
            }

            public string Track { get; private set; }
        }
    }
}

namespace Brarovo.Front.Common.Ui.MvcFramework
{
    public class View
    {
        public object DataContext { get; set; }
    }

    public abstract class ModelBase<T> : DependencyObject where T : ModelBase<T>
    {
    }

    public sealed class ModelFactory
    {
        public ModelInterfaces.ValueInput.INumberValueInputModel GetNumberValueInput(ModelInterfaces.ValueInput.NumberValueInputModelMode mode, decimal maxValue, decimal minValue, int decimalPlaces)
        {
            // Mode, maxValue, minValue and decimalPlaces are ignored here, so the returned model
            // applies no range or rounding.
            return new ModelInterfaces.ValueInput.NumberValueInputModel();
        }
    }
}

namespace Brarovo.Front.Common.Ui.MvcFramework.ModelInterfaces.ValueInput
{
    public enum NumberValueInputModelMode
    {
        InputNumber,
    }

    public interface INumberValueInputModel : IDisposable
    {
        decimal DecimalValue { get; set; }
    }

    internal sealed class NumberValueInputModel : INumberValueInputModel
    {
        public decimal DecimalValue { get; set; }

        public void Dispose()
        {
        }
    }
}

namespace Brarovo.Front.Model
{
    public sealed class ModelFactoryBase
    {
        public static ModelFactoryBase Instance { get; } = new ModelFactoryBase();

        public void UpdateOrders()
        {
        }
    }
}
