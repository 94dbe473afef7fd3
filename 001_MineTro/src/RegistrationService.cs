/*
 * Sends a product registration to a fixed HTTPS endpoint as a form POST and returns the server's
 * reply text. Submit first asks GetNameValuePairs for every field. These include licence flags,
 * expiry, user details, OS, CPU, memory and display layout. Submit then copies them into a
 * NameValueCollection and uploads them through NetworkHelper, which supplies proxy credentials to
 * the upload callback. The small formatting helpers each return one field value and fall back to
 * "Unknown" when the hardware query reports zero or less.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Windows.Forms;

using MineTro.Common;
using MineTro.Utils;
using MineTro.Utils.Logging;
using Environment = System.Environment;

internal static class RegistrationService
{
	private const string s_Url = "https://registration.example/utils/registration.php";

	static RegistrationService()
	{
	}

	/// <summary>
	/// The flags are tested from bit 7 down to bit 5, so a licence with several set gets the first
	/// match, e.g. bits 5 and 7 give Student. Null means none is set.
	/// </summary>
	private static ImagingError? GetRegistrationType(LicenseInfo info)
	{
		if (info.IsBit7Enabled)
		{
			return ImagingError.Student;
		}
		else if (info.IsBit6Enabled)
		{
			return ImagingError.Educational;
		}
		else if (info.IsBit5Enabled)
		{
			return ImagingError.Professional;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Uses the same precedence as GetRegistrationType, so both fields always name the same tier.
	/// </summary>
	private static string GetPurchaseCode(LicenseInfo info)
	{
		if (info.IsBit7Enabled)
		{
			return "Student";
		}
		else if (info.IsBit6Enabled)
		{
			return "Educational";
		}
		else if (info.IsBit5Enabled)
		{
			return "Professional";
		}
		else
		{
			return null;
		}
	}

	internal static string Submit(
		LicenseInfo info,
		string registeredUser,
		string registeredCompany,
		string email,
		string registrationCode,
		bool subscriptionToNewsletter)
	{
		var values = GetNameValuePairs(
		info,
		registeredUser,
		registeredCompany,
		email,
		registrationCode,
		subscriptionToNewsletter);

		string url = RegistrationService.s_Url;
		NameValueCollection submitData = new NameValueCollection();
		foreach (var item in values)
		{
			submitData.Add(item.Key, item.Value);
		}

		try
		{
			// The callback may run with null credentials, in which case the client uses the
			// default credentials. Otherwise the supplied credentials are put on the client's
			// proxy. The reply bytes are decoded as ASCII. The "as string" cast yields null if the
			// helper returns anything that is not a string.
			return NetworkHelper.PerformNetworkAccessWithProxyAuthentication(credentials =>
				{
					WebClient client = new WebClient();
					if (credentials == null)
					{
						client.UseDefaultCredentials = true;
					}
					else
					{
						client.Proxy.Credentials = credentials;
					}
					byte[] response = client.UploadValues(url, submitData);
					return System.Text.Encoding.ASCII.GetString(response);
				}, new Uri(url)) as string;
		}
		catch (WebException rex)
		{
			// A network failure is not rethrown, so callers get either the server reply or the
			// exception message as a string and cannot tell them apart by type.
			return rex.Message;
		}
	}

	private static Dictionary<string, string> GetNameValuePairs(
		LicenseInfo info,
		string registeredUser,
		string registeredCompany,
		string email,
		string registrationCode,
		bool subscriptionToNewsletter)
	{
		var nameValuePairs = new Dictionary<string, string>();

		// The tier is sent as the enum's integer value. When no tier bit is set, the key is left
		// out and only a warning is logged.
		ImagingError? registrationType = RegistrationService.GetRegistrationType(info);
		if (registrationType.HasValue)
		{
			nameValuePairs[StringTable.LookupString(33058)] = ((int)registrationType.Value).ToString();
		}
		else
		{
			Logger.Shared.Log(LogSeverity.Warning, StringTable.LookupString(33024));
		}

		nameValuePairs["PurchaseCode"] = RegistrationService.GetPurchaseCode(info);

		nameValuePairs["MineTroVersion"] = AppInfo.AssemblyVersion.ToString();

		nameValuePairs["Newsletter"] = subscriptionToNewsletter ? "true" : "false";

		DateTime? expirationDate = info.Expiry;
		// The three expiry fields are sent only for licences with an expiry date.
		if (expirationDate.HasValue)
		{
			nameValuePairs["ExpirationDay"] = expirationDate.Value.Day.ToString();
			nameValuePairs["ExpirationMonth"] = expirationDate.Value.Month.ToString();
			nameValuePairs["ExpirationYear"] = expirationDate.Value.Year.ToString();
		}

		nameValuePairs["ProductLanguage"] = "English";
		nameValuePairs["ProductPurchase"] = "Software";
		nameValuePairs[StringTable.LookupString(33174)] = StringTable.LookupString(33176);

		nameValuePairs["LicensesCheckedOut"] = info.Tier.ToString();
		nameValuePairs["IncludesPro"] = info.IsBit5Enabled ? "true" : "false";
		nameValuePairs["IncludesV7Upgrade"] = info.IsBit6Enabled ? "true" : "false";
		nameValuePairs["IncludesWeb"] = info.IsBit7Enabled ? "true" : "false";

		nameValuePairs["SemesterByMonth"] = info.ProductId.ToString();
		nameValuePairs["SemesterByYear"] = info.Serial.ToString();

		nameValuePairs["Register"] = info.Key;

		nameValuePairs["NameUsed"] = registeredUser;
		nameValuePairs["CompanyUsed"] = registeredCompany;
		nameValuePairs["Email"] = email;
		nameValuePairs["Code"] = registrationCode;

		nameValuePairs["OS"] = Environment.OSVersion.Platform.ToString();
		// For example, a version object plus an empty service pack string gives the version
		// followed by a trailing space.
		nameValuePairs["OS Version"] = string.Format(
			"{0} {1}",
			Environment.OSVersion.Version.ToString(),
			Environment.OSVersion.ServicePack);
		nameValuePairs["CPU"] = SystemInfo.GetProcessorName();
		nameValuePairs["Number of CPUs"] = Environment.ProcessorCount.ToString();
		nameValuePairs["CPU Speed"] = RegistrationService.GetProcessorSpeedAsString();
		nameValuePairs["RAM"] = RegistrationService.GetMemorySizeInGBAsString();
		nameValuePairs["Number of displays"] = System.Windows.Forms.SystemInformation.MonitorCount.ToString();
		nameValuePairs["Display configurations"] = RegistrationService.GetScreenConfigurationString();
		return nameValuePairs;
	}

	private static string GetProcessorSpeedAsString()
	{
		float speed = SystemInfo.GetProcessorSpeed();
		if (speed > 0)
		{
			// Divides by 1024 and keeps at most one decimal, so 2048 gives "2 GHz" and 3100 gives
			// "3 GHz". The separator follows the current culture.
			return string.Format("{0:0.#} GHz", speed / 1024.0f);
		}

		return "Unknown";
	}

	private static string GetMemorySizeInGBAsString()
	{
		long memory = SystemInfo.GetTotalPhysicalMemory();
		if (memory > 0)
		{
			// Bytes are divided by 1024 three times, so 8589934592 gives "8 GB".
			return string.Format("{0:0.#} GB", memory / 1024.0f / 1024.0f / 1024.0f);
		}

		return "Unknown";
	}

	private static string GetScreenConfigurationString()
	{
		var b = new StringBuilder();
		// Produces comma-separated WxH pairs, e.g. "1920x1080,1280x1024", or an empty string when
		// no screens are listed.
		foreach (Screen screen in Screen.AllScreens)
		{
			if (b.Length > 0)
			{
				b.Append(",");
			}

			b.AppendFormat("{0}x{1}", screen.Bounds.Width, screen.Bounds.Height);
		}

		return b.ToString();
	}
}
