/*
 * Watches whichever TextBox inside this label-template control has focus, and runs the
 * controller's RefreshCommand when that box's text has changed and the user presses Enter or moves
 * focus away.
 */
using System.Windows.Controls;
using Selvania.Model;
using MelveLor.ViewModel.Print;
using Message = System.Windows.Forms.MessageBox;
using System.Windows.Input;
using System.Windows;

namespace MelveLor.View.Print
{
    public sealed partial class PrintTemplateOfLabel : UserControl
    {
        PrintTemplateOfLabelController controller;
        /// <summary>
        /// The focused TextBox and its text when it got focus or at the last Enter refresh; a
        /// refresh needs the two to differ.
        /// </summary>
        TextBox input;
        string text;

        public PrintTemplateOfLabel(PrinterTemplateType type)
        {
            InitializeComponent();

            controller = new PrintTemplateOfLabelController(type);
            controller.Attach<PrintTemplateOfLabel>(this);
            this.AddHandler(GotFocusEvent, new RoutedEventHandler(OnTextBoxGotFocus));
            this.AddHandler(LostFocusEvent, new RoutedEventHandler(OnTextBoxLostFocus));
        }

        void RefreshExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            controller.RefreshCommand.Execute(null);
        }

        void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Unhooks the previous box first, so only one box at a time carries the KeyDown
            // handler.
            if (input != null)
                input.KeyDown -= OnTextBoxKeyDown;//取消事件注册避免可能抛出异常

            if (e.OriginalSource is TextBox box)
            {
                input = box;
                text = input.Text;
                input.KeyDown += OnTextBoxKeyDown;
            }
        }

        void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Focus leaving some other element, or an unchanged text, causes no refresh.
            if (e.OriginalSource == input && input.Text != text)
                controller.RefreshCommand.Execute(null);
        }

        void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // The snapshot is updated before refreshing, so pressing Enter again without editing
            // does nothing.
            if (e.Key == Key.Return && input.Text != text)
            {
                text = input.Text;
                controller.RefreshCommand.Execute(null);
            }
        }
    }
}
