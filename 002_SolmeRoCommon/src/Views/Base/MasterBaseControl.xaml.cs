/*
 * Code-behind for a XAML user control that, unlike the sealed detail control, can be derived from;
 * its content comes from paired markup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.Foundation.Collections;

// 要了解“用户”项用户控件模板，请访问 https://go.microsoft.com/fwlink/?LinkId=234236

namespace SolmeRo.Common.Views.Base
{
    /// <summary>
    /// MasterBaseControl 继承 UserControl
    /// </summary>
    public partial class MasterBaseControl: UserControl
    {
        public MasterBaseControl()
        {
            // Builds the element tree from the paired XAML before the control is used.
            this.InitializeComponent();
        }
    }
}
