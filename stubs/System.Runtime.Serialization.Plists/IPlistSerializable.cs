// Stand-in for System.Runtime.Serialization.Plists: the contract of a model filled from a plist dictionary.
using System.Collections;

namespace System.Runtime.Serialization.Plists
{
    public interface IPlistSerializable
    {
        void FromPlistDictionary(IDictionary plist);

        IDictionary ToPlistDictionary();
    }
}
