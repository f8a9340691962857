/*
 * Code-behind for a partial control class whose constructor only loads its XAML-declared layout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Shapes;
using System.Runtime.InteropServices.WindowsRuntime;


namespace SolmeRo.Common.Views.Base
{
    public partial class MasterBaseControl
    {
        public MasterBaseControl()
        {
            this.InitializeComponent();
        }

    }
}
