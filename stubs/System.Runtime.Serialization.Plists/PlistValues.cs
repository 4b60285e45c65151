// Stand-in for System.Runtime.Serialization.Plists: turns plist-cil objects into the CLR shapes the
// readers hand out (see BinaryPlistReader and Plist).
using System.Collections.Generic;
using System.Linq;
using Claunia.PropertyList;

namespace System.Runtime.Serialization.Plists
{
    internal static class PlistValues
    {
        internal static object ToClr(NSObject value, bool binaryShapes)
        {
            switch (value)
            {
                case NSDictionary dictionary when binaryShapes:
                    return dictionary.ToDictionary(pair => (object)pair.Key, pair => ToClr(pair.Value, true));
                case NSDictionary dictionary:
                    return dictionary.ToDictionary(pair => pair.Key, pair => ToClr(pair.Value, false));
                case NSArray array:
                    var items = array.Select(item => ToClr(item, binaryShapes)).ToList();
                    return binaryShapes ? items.ToArray() : items;
                case NSData data:
                    return binaryShapes ? data.Bytes : data.GetBase64EncodedData();
                case NSNumber number when number.isBoolean():
                    return number.ToBool();
                case NSNumber number when number.isReal():
                    return number.ToDouble();
                case NSNumber number:
                    var whole = number.ToLong();
                    return whole >= int.MinValue && whole <= int.MaxValue ? (int)whole : (object)whole;
                case NSDate date:
                    return date.Date.ToLocalTime();
                case NSString text:
                    return text.Content;
                default:
                    return value?.ToObject();
            }
        }
    }
}
