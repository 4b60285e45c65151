/*
 * A plist-serializable type that keeps no data: reading ignores the given dictionary, and
 * ToPlistDictionary throws NotImplementedException.
 */
using System.Collections;
using System.Runtime.Serialization.Plists;

namespace IPhoneRecovery.Models.ITunesBackups
{

    public class ItunesPrefsPlist: IPlistSerializable
    {
        public void FromPlistDictionary(IDictionary plist)
        {
        }

        public IDictionary ToPlistDictionary()
        {
            throw new System.NotImplementedException();
        }
    }
}
