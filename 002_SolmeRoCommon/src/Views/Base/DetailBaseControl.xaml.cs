/*
 * Code-behind for a sealed XAML user control that adds no members; everything it shows comes from
 * its paired markup file.
 */
using SolmeRo.Common.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.Foundation.Collections;

// 要了解“用户”项用户控件模板，请访问 https://go.microsoft.com/fwlink/?LinkId=234236

namespace SolmeRo.Common.Views.Base
{
    /// <summary>
    /// DetailBaseControl 继承 UserControl
    /// </summary>
    public sealed partial class DetailBaseControl : UserControl
    {
        public DetailBaseControl()
        {
            // Loads the paired XAML; without this call the control renders empty.
            this.InitializeComponent();
        }
    }
}
