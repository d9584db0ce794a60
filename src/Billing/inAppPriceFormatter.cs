/*
 * Resolves an ISO 4217 currency code to a CultureInfo. One way uses a fixed table that pairs each
 * code with a culture id and an expected culture name. The other scans the cultures the runtime
 * reports and matches each culture region's currency symbol. GetGeneratedCultureByISO4217 uses
 * only the table, while SearchCultureByISO4217 builds on GetCultures and takes the first culture
 * whose region uses the code.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Billing {
	public class InAppPriceFormatter  {
		public class CultureData {
			public int    Code     { get; private set; }
			public string ISO4217  { get; private set; }
			public string Name     { get; private set; }

			public CultureData(int code, string iso4217, string name) {
				Code    = code;
				ISO4217 = iso4217;
				Name    = name;
			}
		}
		
		/// <summary>
		/// Keys are upper-case currency codes, and ContainsKey is case-sensitive, so "usd" makes
		/// GetGeneratedCultureByISO4217 return null. The Name column is compared with the name of
		/// the culture built from the Code column.
		/// </summary>
		private static readonly Dictionary<string, CultureData> GeneratedCultures = new Dictionary<string, CultureData> {
			{ "HKD", new CultureData(3076, "HKD", "zh-HK") },
			{ "EUR", new CultureData(1031, "EUR", "de-DE") },
			{ "USD", new CultureData(1033, "USD", "en-US") },
			{ "HRK", new CultureData(1050, "HRK", "hr-HR") },
			{ "HUF", new CultureData(1038, "HUF", "hu-HU") },
			{ "IDR", new CultureData(1057, "IDR", "id-ID") },
			{ "ILS", new CultureData(1037, "ILS", "he-IL") },
			{ "ZAR", new CultureData(1078, "ZAR", "af-ZA") },
			{ "AUD", new CultureData(3081, "AUD", "en-AU") },
			{ "RON", new CultureData(1048, "RON", "ro-RO") },
			{ "RUB", new CultureData(1049, "RUB", "ru-RU") },
			{ "BGN", new CultureData(1026, "BGN", "bg-BG") },
			{ "JPY", new CultureData(1041, "JPY", "ja-JP") },
			{ "BRL", new CultureData(1046, "BRL", "pt-BR") },
			{ "SEK", new CultureData(1053, "SEK", "sv-SE") },
			{ "SGD", new CultureData(4100, "SGD", "zh-SG") },
			{ "CAD", new CultureData(4105, "CAD", "en-CA") },
			{ "CHF", new CultureData(2055, "CHF", "de-CH") },
			{ "KRW", new CultureData(1042, "KRW", "ko-KR") },
			{ "CLP", new CultureData(13322, "CLP", "es-CL") },
			{ "CNY", new CultureData(2052, "CNY", "zh-CN") },
			{ "COP", new CultureData(9226, "COP", "es-CO") },
			{ "THB", new CultureData(1054, "THB", "th-TH") },
			{ "CZK", new CultureData(1029, "CZK", "cs-CZ") },
			{ "TRY", new CultureData(1055, "TRY", "tr-TR") },
			{ "TWD", new CultureData(1028, "TWD", "zh-TW") },
			{ "DKK", new CultureData(1030, "DKK", "da-DK") },
			{ "MXN", new CultureData(2058, "MXN", "es-MX") },
			{ "VND", new CultureData(1066, "VND", "vi-VN") },
			{ "NOK", new CultureData(2068, "NOK", "nn-NO") },
			{ "NZD", new CultureData(5129, "NZD", "en-NZ") },
			{ "GBP", new CultureData(2057, "GBP", "en-GB") },
			{ "PEN", new CultureData(10250, "PEN", "es-PE") },
			{ "PHP", new CultureData(13321, "PHP", "en-PH") },
			{ "PLN", new CultureData(1045, "PLN", "pl-PL") }
		};

		public static IEnumerable<KeyValuePair<CultureInfo, RegionInfo>> GetCultures() {
			CultureInfo[] cultures = CultureInfo.GetCultures (CultureTypes.NeutralCultures | CultureTypes.InstalledWin32Cultures | CultureTypes.SpecificCultures);
			// Neutral cultures have no region, so the RegionInfo constructor throws for them. The
			// empty catch leaves the region null, and the filter below drops those pairs.
			var regions = cultures.Select (culture => {
				RegionInfo region = null;
				try {
					region = new RegionInfo (culture.LCID);
				} catch {
				}
				return new KeyValuePair<CultureInfo, RegionInfo> (culture, region);
			});
			// The culture array is fetched once per call, but the query is lazy, so RegionInfo
			// objects are rebuilt each time the result is enumerated.
			var result = from pair in regions
				where pair.Value != null
				select pair;
			return result;
		}

		public static CultureInfo GetGeneratedCultureByISO4217(string iso4217code) {
			if (!GeneratedCultures.ContainsKey (iso4217code)) {
				return null;
			}
			CultureInfo culture = null;
			try {
				var data = GeneratedCultures [iso4217code];
				// If this constructor throws, culture stays null, and null is returned after the
				// warning is logged.
				culture = new CultureInfo (data.Code);
				// Checks that the culture built from the id has the expected name; for "USD" it
				// must be en-US. A mismatch is thrown as an exception and logged as a warning by
				// the catch below.
				if (!string.Equals (culture.Name, data.Name, System.StringComparison.InvariantCulture)) {
					throw new System.Exception ("Culture generated, but name is invalid: " + culture.Name + " " + data.Name);
				}
			} catch (System.Exception ex) {
				Debug.LogWarning ("Failed to get runtime culture: " + ex.Message);
			}
			return culture;
		}

		public static CultureInfo SearchCultureByISO4217(string iso4217code) {
			CultureInfo culture = null;
			var cultures = GetCultures ();
			// The currency match ignores case, unlike the table lookup in
			// GetGeneratedCultureByISO4217.
			var pairs = from r in cultures 
						where string.Equals(r.Value.ISOCurrencySymbol, iso4217code, System.StringComparison.InvariantCultureIgnoreCase)
						select r;
			// Any and First each enumerate the lazy query, so regions are built twice. When
			// several regions share a currency such as EUR, the first culture in the runtime's
			// order wins, and null is returned when no region matches.
			if (pairs.Any ()) {
				culture = pairs.First ().Key;
			}
			return culture;
		}
	}
}
