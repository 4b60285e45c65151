using System.Collections;
using System.Runtime.Serialization.Plists;
using IPhoneRecovery.Util;

namespace IPhoneRecovery.Models.ITunesBackups
{
    public class ItunesFilesList : IPlistSerializable
    {
        public byte[] IcInfoSidv { get; set; }

        public string PhotosFolderAlbums { get; set; }

        public string PhotosFolderName { get; set; }

        public string PhotosFolderPrefs { get; set; }

        public string ItunesPrefs { get; set; }

        public ItunesPrefsPlist ItunesPrefsPlist { get; set; }

        /// <summary>
        /// A missing key leaves its property null; one of another type makes the cast throw. The nested
        /// ItunesPrefs.plist entry is cast to IDictionary and read into a new ItunesPrefsPlist;
        /// IcInfoSidv is never set here.
        /// </summary>
        public void FromPlistDictionary(IDictionary plist)
        {
            PhotosFolderAlbums = Base64Utils.DecodeFrom64((string)plist["PhotosFolderAlbums"], isLinuxBase: true);
            PhotosFolderName = Base64Utils.DecodeFrom64((string)plist["PhotosFolderName"], isLinuxBase: true);
            PhotosFolderPrefs = Base64Utils.DecodeFrom64((string)plist["PhotosFolderPrefs"], isLinuxBase: true);
            ItunesPrefs = Base64Utils.DecodeFrom64((string)plist["iTunesPrefs"], isLinuxBase: true);
            ItunesPrefsPlist = new ItunesPrefsPlist();
            ItunesPrefsPlist.FromPlistDictionary((IDictionary)plist["ItunesPrefs.plist"]);
        }

        /// <summary>
        /// Read-only model: it can only be built from a plist, never written back.
        /// </summary>
        public IDictionary ToPlistDictionary()
        {
            throw new System.NotSupportedException();
        }
    }
}
