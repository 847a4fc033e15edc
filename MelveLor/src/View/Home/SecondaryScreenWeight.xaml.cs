/*
 * Weight panel of a secondary screen that passes reading, weight changes and price changes to its
 * controller. Reading starts once in the constructor, right after the controller is attached.
 */
using MelveLor.ViewModel.Home;
using System.Windows.Controls;

namespace MelveLor.View.Home
{
    /// <summary>
    /// SecondaryScreenWeight.xaml 的交互逻辑
    /// </summary>
    public partial class SecondaryScreenWeight : UserControl
    {
        private SecondaryScreenWeightControler controler;

        public SecondaryScreenWeight()
        {
            InitializeComponent();

            this.controler = new SecondaryScreenWeightControler();
            this.controler.Attach(this);

            // Reading begins as soon as the control is built; the public AutoRead makes the same
            // call again when a caller needs it.
            this.controler.AutoRead();
        }

        public void AutoRead()
        {
            this.controler.AutoRead();
        }

        public void ModifyWeight(double weight)
        {
            this.controler.ModifyWeight(weight);
        }

        public void ChangePrice(double price)
        {
            this.controler.ChangePrice(price);
        }
    }
}
