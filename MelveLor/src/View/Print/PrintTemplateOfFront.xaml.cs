/*
 * Watches whichever TextBox inside the template editor has focus, and runs the controller's
 * RefreshCommand once that box's text has changed and the user either presses Enter or leaves the
 * box. Clicks on document content in docViewer pass the clicked element's DataContext to the
 * controller's SetDisplay.
 */
using System.Windows.Controls;
using Selvania.Model;
using MelveLor.ViewModel.Print;
using Text = System.Windows.Documents.Paragraph;
using Message = System.Windows.Forms.MessageBox;
using System.Windows.Input;
using System.Windows;

namespace MelveLor.View.Print
{
    public sealed partial class PrintTemplateOfFront : UserControl
    {
        PrintTemplateOfFrontController controller;
        /// <summary>
        /// input is the TextBox that last got focus, and text is its value then or at the last
        /// Enter refresh. Comparing the two decides whether a refresh is needed.
        /// </summary>
        TextBox input;
        string text;

        public PrintTemplateOfFront(PrinterTemplateType type)
        {
            InitializeComponent();

            controller = new PrintTemplateOfFrontController(type);
            controller.Attach<PrintTemplateOfFront>(this);
            this.AddHandler(GotFocusEvent, new RoutedEventHandler(OnTextBoxGotFocus));
            this.AddHandler(LostFocusEvent, new RoutedEventHandler(OnTextBoxLostFocus));

            // Registered with handledEventsToo set to true, so the click still arrives when
            // docViewer has already handled it.
            docViewer.AddHandler(MouseLeftButtonDownEvent, new RoutedEventHandler(OnDocViewerMouseDown), true);
        }

        void RefreshExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            controller.RefreshCommand.Execute(null);
        }

        void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Only one box at a time carries the KeyDown handler, which moves from the old box to
            // the new one.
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
            // A refresh runs only when the box losing focus is the tracked one and its text
            // differs from the snapshot.
            if (e.OriginalSource == input && input.Text != text)
                controller.RefreshCommand.Execute(null);
        }

        void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && input.Text != text)
            {
                text = input.Text;
                controller.RefreshCommand.Execute(null);
            }
        }

        void OnDocViewerMouseDown(object sender, RoutedEventArgs e)
        {
            // Only FrameworkContentElement sources, such as paragraphs in the document, are
            // handled; clicks on anything else are ignored.
            if (!(e.Source is System.Windows.FrameworkContentElement fe)) return;

            controller.SetDisplay(fe.DataContext);
        }
    }
}
