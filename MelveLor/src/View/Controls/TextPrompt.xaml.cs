/*
 * One-line text prompt control with no logic beyond loading its XAML.
 */
using Selvania.Interfaces;
using System.Windows.Controls;

namespace MelveLor.View.Controls
{
    /// <summary>
    /// TextPrompt.xaml 的交互逻辑：一行文字提示
    /// </summary>
    public sealed partial class TextPrompt : UserControl, ITextPrompt
    {
        public TextPrompt()
        {
            InitializeComponent();
        }
    }
}
