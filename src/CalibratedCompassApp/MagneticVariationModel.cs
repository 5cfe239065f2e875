using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Resources;

/// <summary>
/// A spherical-harmonic model of the main geomagnetic field (IGRF or WMM), read from a coefficient
/// file: a header line (epoch, model name), then "n m g h dg dh" rows of Schmidt semi-normalised
/// Gauss coefficients in nT and their change in nT a year, ended by a row of 9s.
/// </summary>
public class MagneticVariationModel
{
    public enum MagneticDeclinationModel
    {
        Offline_IGRF,
        WMM,
        Online_IGRF,
        IGRF = Offline_IGRF,
        Woolf = Online_IGRF,
    }

    public struct MAGVARRESULT
    {
        /// <summary>Degrees, east positive.</summary>
        public double Declination;

        /// <summary>Arc-minutes a year.</summary>
        public double DecChangeYear;
    }

    // WGS-84 ellipsoid and the model's reference radius, in kilometres.
    private const double A = 6378.137;
    private const double B = A * (1 - 1 / 298.257223563);
    private const double ReferenceRadius = 6371.2;

    private readonly double epoch;
    private readonly int maxDegree;
    private readonly double[,] g, h, dg, dh;

    public MagneticVariationModel(StreamResourceInfo coefficients)
    {
        using (var reader = new StreamReader(coefficients.Stream))
        {
            this.epoch = double.Parse(reader.ReadLine().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[0], CultureInfo.InvariantCulture);
            var rows = new List<double[]>();
            string line;
            while ((line = reader.ReadLine()) != null && !line.TrimStart().StartsWith("9999", StringComparison.Ordinal))
            {
                rows.Add(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray());
            }
            this.maxDegree = (int)rows.Max(r => r[0]);
            int size = this.maxDegree + 1;
            this.g = new double[size, size];
            this.h = new double[size, size];
            this.dg = new double[size, size];
            this.dh = new double[size, size];
            foreach (var r in rows)
            {
                int n = (int)r[0], m = (int)r[1];
                this.g[n, m] = r[2];
                this.h[n, m] = r[3];
                this.dg[n, m] = r[4];
                this.dh[n, m] = r[5];
            }
        }
    }

    /// <summary>
    /// The declination at a geodetic (WGS-84) position, altitude in metres (sea level when the
    /// position's altitude is unknown, NaN), on the date, and its yearly change.
    /// </summary>
    public MAGVARRESULT Calc_MagVar(DateTime date, double latitude, double longitude, double altitude)
    {
        double days = DateTime.IsLeapYear(date.Year) ? 366 : 365;
        double dt = date.Year + (date.DayOfYear - 1 + date.TimeOfDay.TotalDays) / days - this.epoch;

        // Geodetic to geocentric: radius r, cos/sin of the colatitude, and the angle between the
        // two local verticals.
        double alt = double.IsNaN(altitude) ? 0 : altitude / 1000, lat = latitude * Math.PI / 180, lon = longitude * Math.PI / 180;
        double a2 = A * A, b2 = B * B, clat = Math.Cos(lat), slat = Math.Sin(lat);
        double q = Math.Sqrt(a2 * clat * clat + b2 * slat * slat);
        double q1 = alt * q;
        double q2 = ((q1 + a2) / (q1 + b2)) * ((q1 + a2) / (q1 + b2));
        double ct = slat / Math.Sqrt(q2 * clat * clat + slat * slat);
        double st = Math.Sqrt(1 - ct * ct);
        double r = Math.Sqrt(alt * alt + 2 * q1 + (a2 * a2 - (a2 * a2 - b2 * b2) * slat * slat) / (q * q));
        double ca = (alt + q) / r;
        double sa = (a2 - b2) * clat * slat / (r * q);

        // Schmidt semi-normalised associated Legendre functions and their derivatives in colatitude.
        int size = this.maxDegree + 1;
        var p = new double[size, size];
        var dp = new double[size, size];
        p[0, 0] = 1;
        for (int n = 1; n <= this.maxDegree; n++)
        {
            double k = n == 1 ? 1 : Math.Sqrt((2.0 * n - 1) / (2.0 * n));
            p[n, n] = k * st * p[n - 1, n - 1];
            dp[n, n] = k * (ct * p[n - 1, n - 1] + st * dp[n - 1, n - 1]);
            for (int m = 0; m < n; m++)
            {
                double back = 0, p2 = 0, dp2 = 0;
                if (n - 2 >= m)
                {
                    back = Math.Sqrt((n - 1.0) * (n - 1) - m * m);
                    p2 = p[n - 2, m];
                    dp2 = dp[n - 2, m];
                }
                double norm = Math.Sqrt(1.0 * n * n - m * m);
                p[n, m] = ((2 * n - 1) * ct * p[n - 1, m] - back * p2) / norm;
                dp[n, m] = ((2 * n - 1) * (ct * dp[n - 1, m] - st * p[n - 1, m]) - back * dp2) / norm;
            }
        }

        double x = 0, y = 0, z = 0, xDot = 0, yDot = 0, zDot = 0;
        for (int n = 1; n <= this.maxDegree; n++)
        {
            double ar = Math.Pow(ReferenceRadius / r, n + 2);
            for (int m = 0; m <= n; m++)
            {
                double cm = Math.Cos(m * lon), sm = Math.Sin(m * lon);
                double gnm = this.g[n, m] + dt * this.dg[n, m], hnm = this.h[n, m] + dt * this.dh[n, m];
                x += ar * (gnm * cm + hnm * sm) * dp[n, m];
                y += ar * m * (gnm * sm - hnm * cm) * p[n, m] / st;
                z -= ar * (n + 1) * (gnm * cm + hnm * sm) * p[n, m];
                xDot += ar * (this.dg[n, m] * cm + this.dh[n, m] * sm) * dp[n, m];
                yDot += ar * m * (this.dg[n, m] * sm - this.dh[n, m] * cm) * p[n, m] / st;
                zDot -= ar * (n + 1) * (this.dg[n, m] * cm + this.dh[n, m] * sm) * p[n, m];
            }
        }

        // From the geocentric to the geodetic north; the east component is the same in both.
        double north = x * ca + z * sa;
        double northDot = xDot * ca + zDot * sa;
        var result = new MAGVARRESULT();
        result.Declination = Math.Atan2(y, north) * 180 / Math.PI;
        result.DecChangeYear = (north * yDot - y * northDot) / (north * north + y * y) * 180 / Math.PI * 60;
        return result;
    }
}
