// Stand-in for System.Runtime.Serialization.Plists (the "plistsharp" Plist): an XML plist's root dictionary
// read through plist-cil. Nested dictionaries come back as Dictionary<string, object>, arrays as
// List<object>, data as its base64 text.
using System.Collections.Generic;
using System.Text;
using Claunia.PropertyList;

namespace System.Runtime.Serialization.Plists
{
    public class Plist : Dictionary<string, object>
    {
        public Plist(string fileName)
            : this(PropertyListParser.Parse(fileName))
        {
        }

        public Plist(StringBuilder xml)
            : this(PropertyListParser.Parse(Encoding.UTF8.GetBytes(xml.ToString())))
        {
        }

        private Plist(NSObject root)
        {
            foreach (var pair in (NSDictionary)root)
                Add(pair.Key, PlistValues.ToClr(pair.Value, false));
        }
    }
}
