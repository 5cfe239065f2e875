/*
 * Bindable base view model for an about page. It holds string properties for titles, links and
 * support details, a trial-mode check and the app version, plus commands that launch phone tasks
 * such as email, browser and marketplace. Derived classes call LoadValuesFromResource with a
 * resource class to fill the strings by name. Every setter raises PropertyChanged so bound text
 * updates. The commands read the current property values only when they run, so values loaded
 * after binding are still used.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;
using System.ComponentModel;

namespace RagDollPhysics.ViewModel
{
    public class AboutViewModelBase : INotifyPropertyChanged
    {
        private string _appTitle;
        private string _about;
        private string _buy;
        private string _buyTheApp;
        private string _companyUrl;
        private string _twitterUrl;
        private string _supportUrl;
        private string _copyright;
        private string _review;
        private string _reviewTheApp;
        private string _otherApplications;
        private string _otherApplicationsBrief;
        private string _supportBrief;
        private string _support;
        private string _supportMessage;
        private string _supportEmail;
        public string _twitterHandle;
        /// <summary>
        /// This is null until IsTrialMode is first read, and then holds the cached license result.
        /// </summary>
        private bool? _trialMode;

        /// <summary>
        /// Copies values by reflection. For each public instance property of the runtime type,
        /// including ones declared on a derived class, it looks for a public static property of T
        /// with the same name and assigns its value. Properties with no match keep their current
        /// value. A match must be writable and of a compatible type, or SetValue throws. Read-only
        /// members such as ApplicationVersion or IsTrialMode would fail if T had properties with
        /// those names.
        /// </summary>
        public void LoadValuesFromResource<T>()
        {
            Type type = this.GetType();
            Type resources = typeof(T);

            foreach (var info in type.GetProperties())
            {
                var prop = resources.GetProperty(info.Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                if (prop != null)
                {
                    // The value goes through the setter, so each copied value also raises
                    // PropertyChanged.
                    info.SetValue(this, prop.GetValue(null, null),null);
                    
                }
            }
        }
        
        /// <summary>
        /// Each string property follows the same pattern: store the value, then raise
        /// PropertyChanged with the property's own name, which must match exactly for bindings to
        /// refresh.
        /// </summary>
        public string AppTitle
        {
            get { return _appTitle; }
            set
            {
                _appTitle = value;
                RaisePropertyChanged("AppTitle");
            }
        }

        public string About
        {
            get { return _about; }
            set
            {
                _about = value;
                RaisePropertyChanged("About");
            }
        }

        public string Buy
        {
            get { return _buy; }
            set
            {
                _buy = value;
                RaisePropertyChanged("Buy");
            }
        }

        public string BuyTheApp
        {
            get { return _buyTheApp; }
            set
            {
                _buyTheApp = value;
                RaisePropertyChanged("BuyTheApp");
            }
        }

        public string CompanyUrl
        {
            get { return _companyUrl; }
            set
            {
                _companyUrl = value;
                RaisePropertyChanged("CompanyUrl");
            }
        }

        public string TwitterUrl
        {
            get { return _twitterUrl; }
            set
            {
                _twitterUrl = value;
                RaisePropertyChanged("TwitterUrl");
            }
        }

        public string SupportUrl
        {
            get { return _supportUrl; }
            set
            {
                _supportUrl = value;
                RaisePropertyChanged("SupportUrl");
            }
        }

        public string Copyright
        {
            get { return _copyright; }
            set
            {
                _copyright = value;
                RaisePropertyChanged("Copyright");
            }
        }

        public string Review
        {
            get { return _review; }
            set
            {
                _review = value;
                RaisePropertyChanged("Review");
            }
        }

        public string ReviewTheApp
        {
            get { return _reviewTheApp; }
            set
            {
                _reviewTheApp = value;
                RaisePropertyChanged("ReviewTheApp");
            }
        }

        public string OtherApplications
        {
            get { return _otherApplications; }
            set
            {
                _otherApplications = value;
                RaisePropertyChanged("OtherApplications");
            }
        }

        public string OtherApplicationsBrief
        {
            get { return _otherApplicationsBrief; }
            set
            {
                _otherApplicationsBrief = value;
                RaisePropertyChanged("OtherApplicationsBrief");
            }
        }

        public string SupportBrief
        {
            get { return _supportBrief; }
            set
            {
                _supportBrief = value;
                RaisePropertyChanged("SupportBrief");
            }
        }

        public string Support
        {
            get { return _support; }
            set
            {
                _support = value;
                RaisePropertyChanged("Support");
            }
        }

        public string SupportMessage
        {
            get { return _supportMessage; }
            set
            {
                _supportMessage = value;
                RaisePropertyChanged("SupportMessage");
            }
        }

        public string SupportEmail
        {
            get { return _supportEmail; }
            set
            {
                _supportEmail = value;
                RaisePropertyChanged("SupportEmail");
            }
        }
        
        public string TwitterHandle
        {
            get { return _twitterHandle; }
            set
            {
                _twitterHandle = value;
                RaisePropertyChanged("TwitterHandle");
            }
        }

        /// <summary>
        /// The marketplace license is queried only on the first read; later reads return the cached
        /// answer, so this instance does not see later license changes.
        /// </summary>
        public bool IsTrialMode
        {
            get
            {
                if (_trialMode == null)
                {
                    var info = new Microsoft.Phone.Marketplace.LicenseInformation();
                    _trialMode = info.IsTrial();
                }
                return _trialMode.Value;
            }
        }

        public Visibility BuyPanelVisible
        {
            get
            {
                // The panel is visible when the app runs as a trial or is shown in a design tool;
                // otherwise it is collapsed.
                return (IsTrialMode || System.ComponentModel.DesignerProperties.IsInDesignTool ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        public string ApplicationVersion
        {
            get
            {
                // The design tool gets a fixed placeholder instead of a version read from the
                // assembly.
                if (System.ComponentModel.DesignerProperties.IsInDesignTool)
                {
                    return "version x.x.x";
                }
                else
                {
                    var asm = System.Reflection.Assembly.GetExecutingAssembly();
                    // The version is parsed out of the assembly's full name.
                    var name = new System.Reflection.AssemblyName(asm.FullName);
                    var version = name.Version;
                    
                    return version.ToString(3);

                }
            }
        }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand, and its action reads the
        /// current property values when it runs.
        /// </summary>
        public ICommand SupportQuestionCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var task = new Microsoft.Phone.Tasks.EmailComposeTask();
                    task.To = SupportEmail;
                    // For example, Support "Question", AppTitle "Compass" and version "1.2.3" give
                    // the subject "Question Compass 1.2.3".
                    task.Subject = Support + " " + AppTitle + " " + ApplicationVersion;
                    task.Show();
                });
            }
        }

        public ICommand BuyCommand
        {
            get { return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                // A detail task with no content identifier set opens the marketplace entry for the
                // running app.
                var task = new Microsoft.Phone.Tasks.MarketplaceDetailTask();
                task.Show();
            }
                ); }
        }

        public ICommand ReviewCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var task = new Microsoft.Phone.Tasks.MarketplaceReviewTask();
                    // Opens the marketplace review page for the running app.
                    task.Show();
                }

                );
            }
        }

        public ICommand DetailCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    // This does the same as BuyCommand.
                    var task = new Microsoft.Phone.Tasks.MarketplaceDetailTask();
                    task.Show();
                }
                );
            }
        }

        public ICommand ViewWebsiteCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var task = new Microsoft.Phone.Tasks.WebBrowserTask();
                    // new Uri throws if CompanyUrl is null or not an absolute address, so the URL
                    // resources must be full addresses.
                    task.Uri = new Uri(CompanyUrl);
                    task.Show();

                });
            }
        }

        public ICommand ViewTwitterCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var task = new Microsoft.Phone.Tasks.WebBrowserTask();
                    // The same rule as for the website command applies: TwitterUrl must be a full
                    // absolute address.
                    task.Uri = new Uri(TwitterUrl);
                    task.Show();

                });
            }
        }

        public ICommand ViewSupportCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var task = new Microsoft.Phone.Tasks.WebBrowserTask();
                    // SupportUrl must likewise be an absolute address.
                    task.Uri = new Uri(SupportUrl);
                    task.Show();

                });
            }
        }

        public ICommand OtherApplicationsCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    var task = new Microsoft.Phone.Tasks.MarketplaceSearchTask();
                    // Searches the marketplace for a fixed search term.
                    task.SearchTerms = "MitaBex";
                    task.Show();

                });
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    
}
