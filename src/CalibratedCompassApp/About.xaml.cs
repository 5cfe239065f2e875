/*
 * A phone page whose constructor only loads its XAML-declared content through InitializeComponent,
 * with nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace CalibratedCompassApp
{
    public partial class About : PhoneApplicationPage
    {
        // Constructor
        public About()
        {
            InitializeComponent();
        }
    }
}
