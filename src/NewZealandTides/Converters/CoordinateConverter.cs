/*
 * Turns a GeoCoordinate into display text, either through data binding or through the static
 * Format and FormatDecimal helpers, which build a converter and call Convert. With the parameter
 * "decimal" in any case it returns rounded decimal degrees. Otherwise it returns hemisphere
 * letters with degrees, minutes and seconds. In both forms the horizontal accuracy decides how
 * many digits are kept. Unknown coordinates give "Unknown", other values pass through, and
 * converting back is not supported.
 */
using System;
using System.Device.Location;
using System.Windows.Data;

namespace NewZealandTides.Converters
{
    public class CoordinateConverter : IValueConverter
    {
        const double MeanEarthRadius = 6367449;
        const double MeanEarthCircumference = 40007862.0001015;//2 * Math.PI * MeanEarthRadius;

        static public string Format(GeoCoordinate coord)
        {
            CoordinateConverter cc = new CoordinateConverter();
            return (string)cc.Convert(coord, typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture);
        }
        static public string FormatDecimal(GeoCoordinate coord)
        {
            CoordinateConverter cc = new CoordinateConverter();
            return (string)cc.Convert(coord, typeof(string), "decimal", System.Globalization.CultureInfo.CurrentUICulture);
        }


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is GeoCoordinate)
            {
                GeoCoordinate coord = value as GeoCoordinate;
                if (coord.IsUnknown)
                    return "Unknown";

                double lat = coord.Latitude;
                double lon = coord.Longitude;

                if (parameter is string && string.Compare("decimal", parameter as string, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // longitude depends on latitude
                    // 1 degree of latitude = 111km at the equator. 1 degree longitude at the equator is the same, but shrinks to 0 at the poles.
                    int latDecimalPlaces = 7;
                    int lonDecimalPlaces = 7;

                    // Latitude thresholds: an accuracy over 400 m keeps 5 places, over 40 m keeps
                    // 6, and anything else keeps 7. A NaN accuracy fails both tests and keeps 7.
                    int LatitudeLongitudeRatioMetres = 4;

                    if (coord.HorizontalAccuracy > LatitudeLongitudeRatioMetres * 100)
                    {
                        latDecimalPlaces = 5;
                    }
                    else if (coord.HorizontalAccuracy > LatitudeLongitudeRatioMetres * 10)
                    {
                        latDecimalPlaces = 6;
                    }

                    // Recomputed for longitude from the cosine of the latitude. At 0° it is
                    // floor(40007862 / 10000000) = 4, and at 60° it is floor(2.0004) = 2. From
                    // about 76° on it is 0, so any accuracy above 0 m gives 5 places.
                    LatitudeLongitudeRatioMetres = (int)Math.Floor((Math.Cos((lat / 180) * Math.PI) * MeanEarthCircumference) / 10000000);

                    if (coord.HorizontalAccuracy > LatitudeLongitudeRatioMetres * 100)
                    {
                        lonDecimalPlaces = 5;
                    }
                    else if (coord.HorizontalAccuracy > LatitudeLongitudeRatioMetres * 10)
                    {
                        lonDecimalPlaces = 6;
                    }
                    return string.Format("{0}°,{1}°", Math.Round(lat, latDecimalPlaces), Math.Round(lon, lonDecimalPlaces));
                }

                // Zero counts as N or E. Example: latitude -41.2865 gives 'S' and 41°. The minutes
                // are 0.2865 × 60 = 17.19, so 17, and the seconds are 0.19 × 60 = 11.4, giving
                // S41°17'11.4".
                char latDirection = (lat < 0) ? 'S' : 'N';
                char lonDirection = (lon < 0) ? 'W' : 'E';
                lon = Math.Abs(lon);
                lat = Math.Abs(lat);
                double lonDegrees = Math.Floor(lon);
                double latDegrees = Math.Floor(lat);

                double lonMinutesDecimal = (lon - lonDegrees) * 60;
                double latMinutesDecimal = (lat - latDegrees) * 60;

                double lonMinutes = Math.Floor(lonMinutesDecimal);
                double latMinutes = Math.Floor(latMinutesDecimal);

                // Seconds keep one decimal unless the accuracy is worse than 30 m. A NaN accuracy
                // keeps one decimal.
                int decimalPlaces = 1;
                if (coord.HorizontalAccuracy > 30)
                    decimalPlaces = 0;
                double lonSeconds = Math.Round((lonMinutesDecimal - lonMinutes) * 60, decimalPlaces);
                double latSeconds = Math.Round((latMinutesDecimal - latMinutes) * 60, decimalPlaces);


                return string.Format("{0}{1}°{2}'{3}\" {4}{5}°{6}'{7}\"", latDirection, latDegrees, latMinutes, latSeconds, lonDirection, lonDegrees, lonMinutes, lonSeconds);
            }
            // Anything that is not a GeoCoordinate, null included, is returned as given.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
