// Stand-in for System.Runtime.Serialization.Plists: reads a plist file (binary or XML) through plist-cil.
// Dictionaries come back as Dictionary<object, object>, arrays as object[], data as byte[].
using System.Collections;
using Claunia.PropertyList;

namespace System.Runtime.Serialization.Plists
{
    public sealed class BinaryPlistReader
    {
        public IDictionary ReadObject(string path)
        {
            return PlistValues.ToClr(PropertyListParser.Parse(path), true) as IDictionary;
        }
    }
}
