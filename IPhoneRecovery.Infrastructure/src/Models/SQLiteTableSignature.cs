/*
 * XML-serializable model of SQLite table signatures. Each signature is keyed by name, database and
 * table and holds patterns; each pattern has a header string that lists, per column position, the
 * integers allowed there, plus column-to-attribute mappings and supported versions. Find locates a
 * signature, FindByNumberOfColumns picks a pattern by header length, and Header parses the header
 * string into arrays of alternatives.
 */
namespace IPhoneRecovery.Infrastructure.Models
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    
    [Serializable]
    [XmlRoot("signatures")]
    public class SQLiteTableSignatures
    {
        [XmlElement("signature")]
        public List<SQLiteSignature> Signatures { get; set; }

        /// <summary>
        /// Matches all three keys with case-sensitive string equality and returns the first hit or
        /// null; Signatures must be non-null.
        /// </summary>
        public SQLiteSignature Find(string name, string database, string table)
        {
            foreach (var signature in this.Signatures)
            {
                if (signature.Name.Equals(name) && signature.Database.Equals(database) && signature.Table.Equals(table))
                {
                    return signature;
                }
            }

            return null;
        }
    }
    
    [Serializable]
    public class SQLiteSignature
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        
        [XmlAttribute("database")]
        public string Database { get; set; }
        
        [XmlAttribute("table")]
        public string Table { get; set; }

        [XmlElement("pattern")]
        public List<TablePattern> TablePatterns { get; set; }

        /// <summary>
        /// Compares cols with the number of header positions, not with the integers inside them,
        /// reparsing each pattern's header per call; returns the first match or null.
        /// </summary>
        public TablePattern FindByNumberOfColumns(int cols)
        {
            foreach (var tablePattern in this.TablePatterns)
            {
                if (tablePattern.Header().Count == cols)
                {
                    return tablePattern;
                }
            }

            return null;
        }

        [Serializable]
        public class TablePattern
        {
            [XmlElement("version")]
            public List<SupportedVersion> SupportedVersions { get; set; }

            [XmlElement("header")]
            public string HeaderPattern { get; set; }

            [XmlElement("attributemapping")]
            public List<AttributesMapping> AttributesMappings { get; set; }

            public List<int[]> Header()
            {
                // Positions are separated by ';' and alternatives within one by ','; brackets are
                // stripped. For example "[1];[2,9]" gives two arrays, {1} and {2,9}, so
                // Header().Count is 2.
                string[] headerValues = HeaderPattern.Split(';');
                var intValues = new List<int[]>(headerValues.Length);
                for (int i = 0; i < headerValues.Length; i++)
                {
                    var hvalue = headerValues[i];
                    hvalue = hvalue.Replace("[", "").Replace("]", "");
                    var hvaluearr = hvalue.Split(',');
                    var hvalueint = new int[hvaluearr.Length];
                    for (int j = 0; j < hvaluearr.Length; j++)
                    {
                        // A non-numeric or empty alternative makes Convert.ToInt32 throw
                        // FormatException.
                        hvalueint[j] = Convert.ToInt32(hvaluearr[j]);
                    }
                    
                    intValues.Add(hvalueint);
                }

                return intValues;
            }
        }

        [Serializable]
        public class SupportedVersion
        {
            [XmlAttribute("value")]
            public string Value { get; set; }
        }

        [Serializable]
        public class AttributesMapping
        {
            [XmlAttribute("name")]
            public string Name { get; set; }
            
            [XmlAttribute("column")]
            public int Column { get; set; }
        }
    }
}
