/*
 * Works out which licensed edition the application runs as, and records it. CheckLicense reads one
 * encrypted line from a license file in the app data folder and splits it into a product name and
 * an activation code. If online, it asks the licensing web endpoint whether that pair is still
 * valid. Activate sends a new code under the Enterprise name first, then the Family name, and on
 * success writes the pair to the same file so later CheckLicense calls find it. Both calls go
 * through getWebApi, which downloads JSON into an EddActivation; the two classes at the end are
 * property bags whose lowercase names match JSON fields.
 */
namespace IPhoneRecovery.DeviceManagement.Utils
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using Newtonsoft.Json;

	using IPhoneRecovery.ApplicationSettings.Licence;
	using IPhoneRecovery.ApplicationSettings.Common;
	using static IPhoneRecovery.Infrastructure.Updates.SoftwareUpdateService;
	using Microsoft.Practices.ServiceLocation;
	using IPhoneRecovery.Util;


	public static class EddActivationUtilsSR
	{
		/// <summary>
		/// Joins product name and code in the stored line. A name containing this character would
		/// split into more than two parts, and CheckLicense would treat the file as holding no
		/// license.
		/// </summary>
		static readonly char productNameAndActivationCodeSeparator = '*';
		/// <summary>
		/// These exact strings are sent as item_name and also compared with the stored name to pick
		/// the LicenseMode, so changing one makes previously written license files resolve to
		/// Invalid.
		/// </summary>
		static readonly string eddProductER211E = "SmartPhone Recovery Pro for iOS – Enterprise (Windows)";
		static readonly string eddProductER211 = "SmartPhone Recovery Pro for iOS – Family (Windows)";

		/// <summary>
		/// {0} takes the escaped product name and {1} the escaped activation code; this template
		/// asks the server to activate the code.
		/// </summary>
		static readonly string eddActivateCodeUrlBase = "https://www.licensing-vendor.example/" +
														"?edd_action=activate_license&" +
														"item_name={0}&" +
														"license={1}&" +
														"url=http://licensedsite.com";
		/// <summary>
		/// Same layout as the activation template, but edd_action asks only whether an existing
		/// activation is still valid.
		/// </summary>
		static readonly string eddCheckIfActivateValidUrlBase = "https://www.licensing-vendor.example/?" +
																"edd_action=check_license&" +
																"item_name={0}&" +
																"license={1}&" +
																"url=http://licensedsite.com";

		/// <summary>
		/// Online, only a "valid" answer paired with a stored name that matches one of the two
		/// products gives a non-Invalid result; every other answer is printed and falls through to
		/// Invalid. Offline, the stored name alone decides the edition.
		/// </summary>
		public static LicenseMode CheckLicense()
		{
			var productNameAndActivationCode = ReadActivationCodeFromLicenseFile();

			// No file gives null, and a decrypted line that does not split into exactly two parts
			// counts as no license.
			if (productNameAndActivationCode != null && productNameAndActivationCode.Length == 2)
			{
				bool internetAvailable = InternetHelper.IsInternetAvailable();
				if (internetAvailable == true)
				{
					var webApiUrlString = String.Format(eddCheckIfActivateValidUrlBase, Uri.EscapeDataString(productNameAndActivationCode[0]), Uri.EscapeDataString(productNameAndActivationCode[1]));
					var result = getWebApi(null, new Uri(webApiUrlString));

					if (result.License.Equals("item_name_mismatch"))
					{
						Console.WriteLine("Activation code not valid for Enterprise product. Try family.");
					}
					else if (result.License.Equals("invalid"))
					{
						Console.WriteLine("Invalid Enterprise");
					}
					else if (result.License.Equals("valid"))
					{
						Console.WriteLine("Valid Enterprise");
						// Even with a "valid" answer, a stored name matching neither product
						// reaches the final Invalid return.
						if (productNameAndActivationCode[0].Equals(eddProductER211E))
						{
							// er211e
							return LicenseMode.FullEnterpriseER211E;
						}
						else if (productNameAndActivationCode[0].Equals(eddProductER211))
						{
							// er211
							return LicenseMode.ER211;
						}
					}
					else
					{
						Console.WriteLine("Error: " + result.Error);
					}
				}
				else
				{
					// Has key but no internet connection, let's go with it for now and we will check later.
					if (productNameAndActivationCode[0].Equals(eddProductER211E))
					{
						// er211e
						return LicenseMode.FullEnterpriseER211E;
					}
					else
					{
						// er211
						if (productNameAndActivationCode[0].Equals(eddProductER211))
						{
							return LicenseMode.ER211;
						}
					}
				}
			}

			return LicenseMode.Invalid;
		}

		/// <summary>
		/// Joins data into key=value pairs separated by '&amp;', unescaped, and appends them after
		/// one more '&amp;'; for example {a:1, b:2} adds "&amp;a=1&amp;b=2". Both callers pass
		/// null, so only a bare '&amp;' is appended. Network or HTTP failures from DownloadString
		/// propagate: Activate catches them, CheckLicense does not.
		/// </summary>
		static EddActivation getWebApi(Dictionary<string, string> data, Uri webApiUrl)
		{
			var webClient = new WebClient();
			webClient.Headers[HttpRequestHeader.ContentType] = "application/json";

			String reqparm = "";
			if (data != null)
			{             
				foreach (KeyValuePair<String, String> pair in data)
				{
					if (reqparm.Length != 0)
						reqparm += "&";
					reqparm += pair.Key + "=" + pair.Value;
				}
			}

			string downloadString = webClient.DownloadString(webApiUrl + "&" + reqparm);
			var jsonCheck = JsonConvert.DeserializeObject<EddActivation>(downloadString);

			return jsonCheck;
		}

		/// <summary>
		/// Returns null when the file is absent; otherwise only the first line is read and
		/// decrypted, with the same true flag that WriteActivationCodeToLicenseFile passes to
		/// Encrypt.
		/// </summary>
		private static string[] ReadActivationCodeFromLicenseFile()
		{
			string[] productNameAndActivationCode = null;
			var fileInfo = new FileInfo(GetLicenseFilePath());
			if (fileInfo.Exists)
			{
				using (var fileStream = new FileStream(GetLicenseFilePath(), FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					using (TextReader reader = new StreamReader(fileStream))
					{
						string content = reader.ReadLine();
						string decryptLine = CryptorEngine.Decrypt(content, true);
						productNameAndActivationCode = decryptLine.Split(productNameAndActivationCodeSeparator);
					}
				}
			}

			return productNameAndActivationCode;
		}

		private static string GetLicenseFilePath()
		{
			var applicationConfigurationLoader = ServiceLocator.Current.GetInstance<IApplicationConfigurationLoader>();
			var applicationSettings = ServiceLocator.Current.GetInstance<IApplicationSettings>();

			// Reader and writer both resolve the file through this method, so they always agree on
			// the location: BaseAppDataFolder plus a fixed file name.
			string filePath = applicationConfigurationLoader.getApplicationConfiguration().BaseAppDataFolder;
			filePath = Path.Combine(filePath, "EddLicense.cdm");

			return filePath;
		}

		private static void WriteActivationCodeToLicenseFile(string activationCode, string productName)
		{
			// File.Create replaces any existing file, so only the most recently activated product
			// and code are kept.
			using (TextWriter writer = new StreamWriter(File.Create(GetLicenseFilePath())))
			{
				string encryptedLineToWrite = CryptorEngine.Encrypt(productName + productNameAndActivationCodeSeparator + activationCode, true);
				writer.WriteLine(encryptedLineToWrite);
			}
		}

		/// <summary>
		/// Returns FullEnterpriseER211E or ER211 when the server accepts the code under that
		/// product name, and Invalid otherwise.
		/// </summary>
		public static LicenseMode Activate(string activationCode)
		{
			try
			{
				// Try Enterprise at first
				string webApiUrlString = String.Format(eddActivateCodeUrlBase, Uri.EscapeDataString(eddProductER211E), Uri.EscapeDataString(activationCode));
				EddActivation result = getWebApi(null, new Uri(webApiUrlString));
				// Only a mismatch or invalid answer for Enterprise leads to the Family attempt;
				// any other non-valid Enterprise answer is printed as an error and not retried.
				if (result.License.Equals("item_name_mismatch") || result.License.Equals("invalid"))
				{
					Console.WriteLine("Activation code not valid for Enterprise product. Try family.");

					webApiUrlString = String.Format(eddActivateCodeUrlBase, Uri.EscapeDataString(eddProductER211), Uri.EscapeDataString(activationCode));
					EddActivation result2 = getWebApi(null, new Uri(webApiUrlString));

					if (result2.License.Equals("item_name_mismatch"))
					{
						Console.WriteLine("Activation code not valid for Family product.");
					}
					else if (result2.License.Equals("invalid"))
					{
						Console.WriteLine("Invalid Family");
					}
					else if (result2.License.Equals("valid"))
					{
						Console.WriteLine("Valid Family");
						// The pair is stored before returning so that the next CheckLicense call
						// reads the Family name and maps it to ER211.
						WriteActivationCodeToLicenseFile(activationCode, eddProductER211);

						return LicenseMode.ER211;
					}
					else
					{
						Console.WriteLine("Error: " + result2.Error);
					}
				}
				else
				{
					if (result.License.Equals("valid"))
					{
						Console.WriteLine("Valid Enterprise");
						WriteActivationCodeToLicenseFile(activationCode, eddProductER211E);

						return LicenseMode.FullEnterpriseER211E;
					}
					else
					{
						Console.WriteLine("Error: " + result.Error);
					}
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString ());
			}


			return LicenseMode.Invalid;
		}
	}

	/// <summary>
	/// Holds the device fields duid, serial and registration alongside fields of a registration
	/// reply; site_count is the only numeric property, the rest are strings.
	/// </summary>
	public class EddDeviceRegister {
		// Object Variables
		private string _duid;
		private string _serial;
		private string _registration;

		// Objects from the JSON output
		private string _maxDevices;
		private string _registeredDevices;
		private string _licence;
		private string _itemName;
		private string _expirationDate;
		private string _paymentId;
		private string _customerName;
		private string _customerEmail;
		private string _licenseLimit;
		private int _siteCount;
		private string _activationLeft;

		// Setters and Getters
		public string duid {
			set { _duid = value; }
			get { return _duid; }
		}
		public string serial {
			set { _serial = value; }
			get { return _serial; }
		}
		public string registration {
			set { _registration = value; }
			get { return _registration; }
		}
		public string max_devices {
			set { _maxDevices = value; }
			get { return _maxDevices; }
		}
		public string registered_devices {
			set { _registeredDevices = value; }
			get { return _registeredDevices; }
		}
		public string licence {
			set { _licence = value; }
			get { return _licence; }
		}
		public string item_name {
			set { _itemName = value; }
			get { return _itemName; }
		}
		public string expires {
			set { _expirationDate = value; }
			get { return _expirationDate; }
		}
		public string payment_id {
			set { _paymentId = value; }
			get { return _paymentId; }
		}
		public string customer_name {
			set { _customerName = value; }
			get { return _customerName; }
		}
		public string customer_email {
			set { _customerEmail = value; }
			get { return _customerEmail; }
		}
		public string license_limit {
			set { _licenseLimit = value; }
			get { return _licenseLimit; }
		}
		public int site_count {
			set { _siteCount = value; }
			get { return _siteCount; }
		}
		public string activations_left {
			set { _activationLeft = value; }
			get { return _activationLeft; }
		}
	}

	/// <summary>
	/// Holds a device identifier together with the registration state and device counts of a check
	/// reply, all kept as strings.
	/// </summary>
	public class EddDeviceCheck {
		// Object Variables
		private string _duid;

		// Objects from the JSON output
		private string _registered;
		private string _maxDevices;
		private string _registeredDevices;
	
		// Setters and Getters
		public string duid {
			set { _duid = value; }
			get { return _duid; }
		}
		public string max_devices {
			set { _maxDevices = value; }
			get { return _maxDevices; }
		}
		public string registered {
			set { _registered = value; }
			get { return _registered; }
		}
		public string registered_devices {
			set { _registeredDevices = value; }
			get { return _registeredDevices; }
		}
	}
}
