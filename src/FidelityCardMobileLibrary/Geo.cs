/*
 * Computes the great-circle distance between two latitude/longitude points given in degrees, in
 * kilometres ('K'), nautical miles ('N') or, for any other unit, statute miles.
 */
using System;

namespace FidelityCardMobileLibrary
{
	public class Geo
	{
		private static double DegsToRadians(double degrees){
			return (Math.PI / 180) * degrees;
		}

		public static double Distance(double lat1, double lon1, double lat2, double lon2, char unit = 'K') {
			double theta = lon1 - lon2;
			double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
			// Rounding can push the cosine slightly outside [-1, 1], where Acos returns NaN, so it
			// is clamped first.
			dist = Math.Acos(Math.Max(-1, Math.Min(1, dist)));
			dist = rad2deg(dist);
			// Degrees of arc to statute miles: 60 nautical miles per degree times 1.1515. Two
			// equator points 1° apart give 1° of arc, 69.09 miles, then 111.19 km for 'K'.
			dist = dist * 60 * 1.1515;
			if (unit == 'K') {
				dist = dist * 1.609344;
			} else if (unit == 'N') {
				dist = dist * 0.8684;
			}
			return (dist);
		}

		private static double deg2rad(double deg) {
			return (deg * Math.PI / 180.0);
		}

		private static double rad2deg(double rad) {
			return (rad / Math.PI * 180.0);
		}
	}
}
