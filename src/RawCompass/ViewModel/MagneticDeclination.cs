/*
 * Holds the magnetic declination and its yearly change for a location as strings, and raises
 * PropertyChanged so that bound views refresh. GetForecast picks a source from the app-wide
 * CalibratedCompassApp.App.MagneticDeclinationModelValue. For offline IGRF or WMM it loads a
 * bundled coefficient file and computes the values at once. For online IGRF it sends an
 * asynchronous web request, and the callback parses the XML reply and sets the properties through
 * the dispatcher. Network and number-format failures on the online path are shown in message boxes
 * instead of being thrown. ForecastUpdateState carries the request and response between the two
 * halves of that request.
 */
using System;
using System.ComponentModel;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Resources;
using System.Xml.Linq;
using System.Linq;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using System.Net.NetworkInformation;


namespace RawCompass.ViewModel
{
    public class MagneticDeclination : INotifyPropertyChanged
    {
        private DateTime _date;
        private GeoCoordinate _location;
        private String _declination;
        private String _declinationSv;
        const double MaxZoomLevel = 21;
        const double MinZoomLevel = 1;

        /// <summary>
        /// Sample property that returns a date.
        /// </summary>
        /// <returns>A date.</returns>
        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                // Each setter here follows the same pattern: it notifies only when the value
                // really changes, so assigning the same value again sends nothing.
                if (value != _date)
                {
                    _date = value;
                    NotifyPropertyChanged("Date");
                }
            }
        }

        /// <summary>
        /// GeoPosition of the coordinates being reported.
        /// </summary>
        public GeoCoordinate Location
        {
            get
            {
                return _location;
            }
            set
            {
                if (value != _location)
                {
                    _location = value;
                    NotifyPropertyChanged("Location");
                }
            }
        }

        /// <summary>
        /// Elevation units that the data is using
        /// </summary>
        public string Elevationunits
        {
            // This is a plain auto-property, so setting it raises no PropertyChanged, unlike the
            // other properties.
            get;
            set;
        }

        /// <summary>
        /// Magnetic declination from the true north pole.
        /// </summary>
        public String Declination
        {
            get { return _declination; }
            set
            {
                if (value != _declination)
                {
                    _declination = value;
                    NotifyPropertyChanged("Declination");
                    // DeclinationBinding is derived from this string, so its listeners are told as
                    // well.
                    NotifyPropertyChanged("DeclinationBinding");
                }
            }
        }
        public double DeclinationBinding
        {
            get
            {
                // Null gives 0.0. Otherwise the trimmed text is parsed with the current culture,
                // which matches how both paths write it with ToString(); for example "12.5"
                // becomes 12.5. Text that is not a number in that culture makes Double.Parse
                // throw.
                if (_declination == null)
                    return 0.0;
                else
                    return Double.Parse(_declination.Trim());
            }
        }
        public String DeclinationSv
        {
            get { return _declinationSv; }
            set
            {
                if (value != _declinationSv)
                {
                    _declinationSv = value;
                    NotifyPropertyChanged("DeclinationSv");
                }
            }
        }

        public MagneticDeclination()
        {
        }
        public MagneticDeclination(GeoCoordinate location)
        {
            Location = location;
        }

        /// <summary>
        /// Get the forecast for the current page.
        /// </summary>
        /// <param name="location">Location that you are currently at</param>
        public void GetForecast(GeoCoordinate location)
        {
            // A NaN latitude skips all work and leaves the current values as they are.
            if (!Double.IsNaN(location.Latitude))
            {
                StreamResourceInfo coefficientFile = null;
                // The setting that App restores at launch and activation defaults to offline IGRF
                // when nothing is stored.
                switch (CalibratedCompassApp.App.MagneticDeclinationModelValue)
                {
                    case MagneticVariationModel.MagneticDeclinationModel.Online_IGRF:
                        OnlineIGRF(location);
                        // Return here because the online result arrives later in
                        // HandleForecastResponse, not below.
                        return;
                    case MagneticVariationModel.MagneticDeclinationModel.Offline_IGRF:
                        coefficientFile = Application.GetResourceStream(new Uri("Data/IGRF11.COF", UriKind.Relative));
                        break;
                    case MagneticVariationModel.MagneticDeclinationModel.WMM:
                        coefficientFile = Application.GetResourceStream(new Uri("Data/WMM2010.COF", UriKind.Relative));
                        break;
                }
                MagneticVariationModel model = new MagneticVariationModel(coefficientFile);
                // The offline model is evaluated for the current moment and for the location's
                // latitude, longitude and altitude.
                MagneticVariationModel.MAGVARRESULT result = model.Calc_MagVar(DateTime.Now, location.Latitude, location.Longitude, location.Altitude);
                Declination = result.Declination.ToString();
                DeclinationSv = result.DecChangeYear.ToString();
            }
        }
        private void OnlineIGRF(GeoCoordinate location)
        {

            // Without a network the user is told and no request is made, so the properties keep
            // their old values.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show("A network connection is required to check the online magnetic declination. Check settings for supported offline modes.", "Network", MessageBoxButton.OK);
                return;
            }

            var forecastUri = new UriBuilder("http://www.ngdc.noaa.gov/geomag-web/calculators/calculateDeclination?lat1=40&lon1=-105.25&resultFormat=xml");
            // The whole query is replaced, so the template's fixed coordinates never reach the
            // service. The invariant culture keeps '.' as the decimal separator whatever the
            // phone's culture; for example, -41.29 and 174.78 give
            // lat1=-41.29&lon1=174.78&resultFormat=xml.
            forecastUri.Query = "lat1=" + location.Latitude.ToString(CultureInfo.InvariantCulture) + "&lon1=" + location.Longitude.ToString(CultureInfo.InvariantCulture) + "&resultFormat=xml";
            var forecastAsync = (HttpWebRequest)HttpWebRequest.Create(forecastUri.Uri);

            var forecastState = new ForecastUpdateState();
            forecastState.AsyncRequest = forecastAsync;

            // The callback runs off the UI thread. That is why HandleForecastResponse shows each
            // message and sets each property through the dispatcher.
            forecastAsync.BeginGetResponse(HandleForecastResponse, forecastState);
        }

        public static void Stop()
        {
        }
        /// <summary>
        /// Handle response to MagneticDeclination Service
        /// </summary>
        private void HandleForecastResponse(IAsyncResult asyncResult)
        {
            // Retrieve prior state
            var forecastState = (ForecastUpdateState)asyncResult.AsyncState;
            var forecastAsync = forecastState.AsyncRequest;

            try
            {
                // EndGetResponse throws when the request failed. Any such error becomes a message
                // box, and the handler stops.
                forecastState.AsyncResponse = (HttpWebResponse)forecastAsync.EndGetResponse(asyncResult);
            }
            catch (Exception)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                     MessageBox.Show("Network request failed", "Magnetic Declination", MessageBoxButton.OK);
                });
                return;
            }

            // Only a FormatException from the number parsing below is caught here.
            try
            {
                XElement response;
                using (var stream = forecastState.AsyncResponse.GetResponseStream())
                {
                    response = XElement.Load(stream);
                }
                // The first result element anywhere in the reply is used. Without one, the reply
                // counts as a failure.
                var forecast = response.Descendants("result").FirstOrDefault();
                if (forecast == null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show("Web service request failed", "Magnetic Declination", MessageBoxButton.OK);
                    });
                    return;
                }
                string dateString = (string)forecast.Element("date");
                dateString = dateString.Trim();
                double latitude = Double.Parse((string)forecast.Element("latitude"), CultureInfo.InvariantCulture);
                double longitude = Double.Parse((string)forecast.Element("longitude"), CultureInfo.InvariantCulture);
                string elevationunits = "0";
                // The service's numbers are read in its own format and kept in this device's, as
                // the offline models keep them.
                string declination = Double.Parse((string)forecast.Element("declination"), CultureInfo.InvariantCulture).ToString();
                string declination_sv = Double.Parse((string)forecast.Element("declination_sv"), CultureInfo.InvariantCulture).ToString();
                // Location is replaced with the coordinate the service echoes back, without
                // altitude, instead of the one passed in.
                GeoCoordinate location = new GeoCoordinate(latitude, longitude);

                // Dispatch to main thread to update
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Move to the main thread to update the UI
                    this.Location = location;
                    this.Elevationunits = elevationunits;
                    this.Declination = declination;
                    this.DeclinationSv = declination_sv;
                });
            }
            catch (FormatException)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("Web service request failed", "Magnetic Declination", MessageBoxButton.OK);
                });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged on the calling thread. With no subscribers, nothing happens.
        /// </summary>
        private void NotifyPropertyChanged(String property)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// Passed as the AsyncState of BeginGetResponse. AsyncRequest is set before the call, and
    /// AsyncResponse is set by the callback once EndGetResponse succeeds.
    /// </summary>
    public class ForecastUpdateState
    {
        public HttpWebRequest AsyncRequest { get; set; }
        public HttpWebResponse AsyncResponse { get; set; }
    }
}
