/*
 * Fills LibraryApplications from a parsed plist dictionary; writing back to a plist throws
 * NotImplementedException.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Plists;

namespace IPhoneRecovery.Models.ITunesBackups
{
    public class ItunesSettings: IPlistSerializable
    {
        public List<object> LibraryApplications { get; set; }

        public void FromPlistDictionary(IDictionary plist)
        {
            // A missing or null entry leaves the property as it was; a present value must be a
            // List<object>, or the cast throws.
            if( plist[ "LibraryApplications" ] != null )
            {
                this.LibraryApplications = ( List<object> )plist[ "LibraryApplications" ];
            }
        }

        public IDictionary ToPlistDictionary()
        {
            throw new System.NotImplementedException();
        }

    }

}
