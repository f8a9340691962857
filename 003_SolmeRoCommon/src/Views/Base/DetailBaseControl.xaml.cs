/*
 * Code-behind for a user control whose constructor only loads the content and layout declared in
 * its XAML.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;


namespace SolmeRo.Common.Views.Base
{
    public sealed partial class DetailBaseControl : UserControl
    {
        public DetailBaseControl()
        {
            this.InitializeComponent();
        }
    }
}
