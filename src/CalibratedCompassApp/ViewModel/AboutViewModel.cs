/*
 * View model for the about page; on construction it fills its text properties, by name, from the
 * static properties of AppResources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;


using Microsoft.Phone.Tasks;
using GalaSoft.MvvmLight.Command;


namespace CalibratedCompassApp.ViewModel
{
    public class AboutViewModel : RagDollPhysics.ViewModel.AboutViewModelBase
    {
        public AboutViewModel()
        {
            LoadValuesFromResource<AppResources>();
        }
    }
}
