/*
 * Reads backup metadata from parsed plist dictionaries into one flat object. The data can come
 * from the Info.plist layout through FromInfoPlistDictionary, or from the Manifest.plist layout
 * through FromManifestPlistDictionary. The two layouts use different key names for the same
 * fields. Nested sections are handed to ItunesFilesList and ItunesSettings for parsing. If both
 * methods run on one instance, the later call overwrites every field that both of them set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Plists;

namespace IPhoneRecovery.Models.ITunesBackups
{
    public class InfoPList: IPlistSerializable
    {
        /// <summary>
        /// Starts with PopulatedFromInfoPList cleared; neither parse method in this class sets it.
        /// </summary>
        public InfoPList()
        {
            PopulatedFromInfoPList = false;
        }

        public string BuildVersion { get; set; }
        public List<string> InstalledApplications { get; set; }
        public string DeviceName { get; set; }
        public string DisplayName { get; set; }
        public string Imei { get; set; }
        public string ProductType { get; set; }
        public string ProductVersion { get; set; }
        public string SerialNumber { get; set; }
        public string Iccid { get; set; }
        public string DevicePhoneNumber { get; set; }
        public DateTime LastBackupDate { get; set; }
        public string Guid { get; set; }
        public string TargetIdentifier { get; set; }
        public string TargetType { get; set; }
        public string UniqueIdentifier { get; set; }
        public SyncSettings SyncSettings { get; set; }
        public ItunesFilesList ItunesFilesList { get; set; }
        public ItunesSettings ItunesSettings { get; set; }
        public string ItunesVersion { get; set; }
        public bool PopulatedFromInfoPList { get; set; }

        /// <summary>
        /// The generic interface entry point cannot tell which plist layout it is given, so it
        /// always throws and callers must pick a specific method.
        /// </summary>
        public void FromPlistDictionary(IDictionary plist)
        {
            throw new NotImplementedException("Not implemented - use FromInfoPlistDictionary or FromManifestPlistDictionary");
        }

        /// <summary>
        /// Each key is read only when present, so an absent key leaves its property unchanged
        /// (null, or default DateTime for LastBackupDate). Values are cast directly, so a present
        /// key holding another type throws InvalidCastException. Key names differ from property
        /// names in places, e.g. "Phone Number" goes to DevicePhoneNumber.
        /// </summary>
        public void FromInfoPlistDictionary(IDictionary plist)
        {
            if (plist.Contains("Build Version"))
            {
                BuildVersion = (string)plist["Build Version"];
            }
            if (plist.Contains("Device Name"))
            {
                DeviceName = (string)plist["Device Name"];
            }
            if (plist.Contains("Display Name"))
            {
                DisplayName = (string)plist["Display Name"];
            }
            if (plist.Contains("GUID"))
            {
                Guid = (string)plist["GUID"];
            }
            if (plist.Contains("ICCID"))
            {
                Iccid = (string)plist["ICCID"];
            }
            if (plist.Contains("IMEI"))
            {
                Imei = (string)plist["IMEI"];
            }
            if (plist.Contains("Installed Applications"))
            {
                // The array must arrive as a List<object>; each element is turned into a string
                // with ToString.
                List<object> listOfObjects = (List<object>)plist["Installed Applications"];
                InstalledApplications = listOfObjects.ConvertAll(input => input.ToString()); ;
            }
            if (plist.Contains("Last Backup Date"))
            {
                LastBackupDate = (DateTime)plist["Last Backup Date"];
            }
            if (plist.Contains("Phone Number"))
            {
                DevicePhoneNumber = (string)plist["Phone Number"];
            }
            if (plist.Contains("Product Type"))
            {
                ProductType = (string)plist["Product Type"];
            }
            if (plist.Contains("Product Version"))
            {
                ProductVersion = (string)plist["Product Version"];
            }
            if (plist.Contains("Serial Number"))
            {
                SerialNumber = (string)plist["Serial Number"];
            }
            if (plist.Contains("Target Identifier"))
            {
                TargetIdentifier = (string)plist["Target Identifier"];
            }
            if (plist.Contains("Target Type"))
            {
                TargetType = (string)plist["Target Type"];
            }
            if (plist.Contains("Unique Identifier"))
            {
                UniqueIdentifier = (string)plist["Unique Identifier"];
            }
            if (plist.Contains("iTunes Files"))
            {
                // A fresh instance replaces any earlier one, and the nested dictionary is parsed
                // by ItunesFilesList itself.
                ItunesFilesList = new ItunesFilesList();
                ItunesFilesList.FromPlistDictionary((IDictionary)plist["iTunes Files"]);
            }
            if (plist.Contains("iTunes Settings"))
            {
                ItunesSettings = new ItunesSettings();
                ItunesSettings.FromPlistDictionary((IDictionary)plist["iTunes Settings"]);
            }
            if (plist.Contains("iTunes Version"))
            {
                ItunesVersion = (string)plist["iTunes Version"];
            }
        }

        /// <summary>
        /// In the manifest layout, device fields sit inside a nested "Lockdown" dictionary and use
        /// keys without spaces. Only build, name, serial, product type, unique ID and version are
        /// taken from it, plus the top-level "Date". Fields such as Imei, Iccid and
        /// InstalledApplications stay untouched.
        /// </summary>
        public void FromManifestPlistDictionary(IDictionary plist)
        {
            if (plist.Contains("Lockdown"))
            {
                IDictionary lockdownDictionary = (IDictionary)plist["Lockdown"];
                if (lockdownDictionary.Contains("BuildVersion"))
                {
                    BuildVersion = (string)lockdownDictionary["BuildVersion"];
                }
                if (lockdownDictionary.Contains("DeviceName"))
                {
                    DeviceName = (string)lockdownDictionary["DeviceName"];
                }
                if (lockdownDictionary.Contains("SerialNumber"))
                {
                    SerialNumber = (string)lockdownDictionary["SerialNumber"];
                }
                if (lockdownDictionary.Contains("ProductType"))
                {
                    ProductType = (string)lockdownDictionary["ProductType"];
                }
                if (lockdownDictionary.Contains("UniqueDeviceID"))
                {
                    UniqueIdentifier = (string)lockdownDictionary["UniqueDeviceID"];
                    // TargetIdentifier is derived here rather than read: a UniqueDeviceID of
                    // "ABC123" yields "abc123". This keeps it consistent with the lower-case form
                    // the Info layout stores under its own key.
                    TargetIdentifier = UniqueIdentifier.ToLower();
                }
                if (lockdownDictionary.Contains("ProductVersion"))
                {
                    ProductVersion = (string)lockdownDictionary["ProductVersion"];
                }

            }

            // The backup timestamp is top level in the manifest, outside "Lockdown", and must be a
            // DateTime.
            if (plist.Contains("Date"))
            {
                LastBackupDate = (DateTime)plist["Date"];
            }

        }

        /// <summary>
        /// Writing back to plist form is not supported; this always throws.
        /// </summary>
        public IDictionary ToPlistDictionary()
        {
            throw new NotImplementedException();
        } 
    }
}
