using Selvania.Frame.Mvvm;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Selvania.Interfaces
{
    /// <summary>
    /// A payment method shown on the settlement page (see <see cref="ISettleViewModel.PaymentMethods"/>).
    /// Raises PropertyChanged, because the page renames shown methods in place.
    /// </summary>
    public class PaymentInfo : PropertyChangedBase
    {
        private string name;
        /// <summary>
        /// Name of the payment method; also the parameter of the pay commands.
        /// </summary>
        public string Name { get { return this.name; } set { this.Set(ref this.name, value, q => q.Name); } }

        private BitmapImage image;
        /// <summary>
        /// Icon.
        /// </summary>
        public BitmapImage Image { get { return this.image; } set { this.Set(ref this.image, value, q => q.Image); } }

        private Thickness marginOfImage;
        /// <summary>
        /// Margin of the icon.
        /// </summary>
        public Thickness MarginOfImage { get { return this.marginOfImage; } set { this.Set(ref this.marginOfImage, value, q => q.MarginOfImage); } }
    }
}
