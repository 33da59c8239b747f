/*
 * Holds a list of series, each with a name and an ordered list of product names, read from an XML
 * file by XmlSerializer. LoadFromFile builds the whole tree from the file. GetAllProductName
 * flattens it into one list of product names. The Equals methods compare two trees series by
 * series and name by name, in order. Clone on either type is shallow, so a clone shares its lists
 * with the original.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace SoftwareUpdateUtility
{
    /// <summary>
    /// The serializer expects a root element named ArrayOfServerInfoSoftware, holding one
    /// FilterInfo element whose children are SeriesInfo elements.
    /// </summary>
    [XmlRoot("ArrayOfServerInfoSoftware")]
    public class FilterInfo : ICloneable, IEquatable<FilterInfo>
    {
        #region Members

        [XmlArray(ElementName = "FilterInfo")]
        [XmlArrayItem(ElementName = "SeriesInfo")]
        public List<SeriesInfo> SeriesInfo { get { return m_SeriesInfo; } set { m_SeriesInfo = value; } }

        /// <summary>
        /// Starts as an empty list so a FilterInfo built without a file has no series rather than
        /// null; the SeriesInfo setter can still replace it, including with null.
        /// </summary>
        private List<SeriesInfo> m_SeriesInfo = new List<SeriesInfo>();

        #endregion
        #region Methods

        // Load info from file
        public static FilterInfo LoadFromFile(string strXmlPath)
        {
            // Returned unchanged when the path is null, the file does not exist, or opening or
            // deserializing throws, so in those cases the caller gets a FilterInfo with an empty
            // series list rather than null.
            FilterInfo templist = new FilterInfo();
            if ((strXmlPath != null) && (File.Exists(strXmlPath)))
            {
                FileStream fstream = null;
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(FilterInfo));
                    fstream = new FileStream(strXmlPath, FileMode.Open);
                    templist = serializer.Deserialize(fstream) as FilterInfo;
                }
                catch (Exception ex)
                {
                    // Errors are only written to the console; the caller can tell a failed load
                    // from a file with no series only by the empty result.
                    Console.WriteLine("LoadFromFile() exception: " + ex.ToString());
                }
                finally
                {
                    // fstream stays null if the FileStream constructor threw, so only a stream
                    // that was actually opened is closed here.
                    if (fstream != null)
                    {
                        fstream.Close();
                        fstream.Dispose();
                    }
                }
            }
            return templist;
        }

        /// <summary>
        /// Appends each series' product names in series order, so duplicates across series are
        /// kept; for series [A,B] and [C] the result is A, B, C. An empty series list gives an
        /// empty list.
        /// </summary>
        public List<String> GetAllProductName()
        {
            List<String> tempList = new List<String>();
            foreach (SeriesInfo sInfo in m_SeriesInfo)
            {
                tempList.InsertRange(tempList.Count, sInfo.p_szProductNames);
            }
            return tempList;
        }
        #endregion
        #region Method for ICloneable interface

        public object Clone()
        {
            // Shallow copy: the clone refers to the same SeriesInfo list, so adding or removing a
            // series through either object changes both.
            return MemberwiseClone();
        }
        #endregion Method for ICloneable interface
        #region Method for IEquatable<FilterInfo> interface

        public bool Equals(FilterInfo other)
        {
            if (other == null)
            {
                return false;
            }
            else
            {
                bool isEqual = true;
                // Two null lists count as equal and one null list as unequal; otherwise series are
                // compared pairwise by position, so the same series in another order, such as
                // [X,Y] against [Y,X], are unequal.
                if (m_SeriesInfo != null && other.SeriesInfo != null)
                {
                    if (m_SeriesInfo.Count == other.SeriesInfo.Count)
                    {
                        for (int i = 0; i < m_SeriesInfo.Count; i++)
                        {
                            if (!m_SeriesInfo[i].Equals(other.SeriesInfo[i]))
                            {
                                isEqual = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        isEqual = false;
                    }
                }
                else if (m_SeriesInfo != null || other.SeriesInfo != null)
                {
                    isEqual = false;
                }
                return isEqual;
            }
        }

        #endregion Method for IEquatable<FilterInfo> interface
    }

    /// <summary>
    /// Maps one SeriesInfo XML element: a series name element plus a p_szProductName element
    /// repeated once per product, with no wrapper element around the product names.
    /// </summary>
    public class SeriesInfo : ICloneable, IEquatable<SeriesInfo>
    {
        //--------------Private members
        #region Private members

        private string m_szSeriesName = string.Empty;

        private List<string> m_szProductNames = new List<string>();

        #endregion Private members
        //--------------Public members
        #region Public Methods And Properties

        /// <summary>
        /// Series name.
        /// </summary>
        public string p_szSeriesName
        {
            set
            {
                m_szSeriesName = value;
            }
            get
            {
                return m_szSeriesName;
            }
        }

        /// <summary>
        /// Product names.
        /// </summary>
        [XmlElement("p_szProductName")]
        public List<string> p_szProductNames
        {
            set
            {
                m_szProductNames = value;
            }
            get
            {
                return m_szProductNames;
            }
        }

        #endregion Public Methods And Properties
        #region Method for ICloneable interface

        public object Clone()
        {
            // Shallow copy: the clone shares the product name list with the original.
            return MemberwiseClone();
        }
        #endregion Method for ICloneable interface
        #region Method for IEquatable<SeriesInfo> interface

        public bool Equals(SeriesInfo other)
        {
            if (other == null)
            {
                return false;
            }
            else
            {
                bool isEqual = true;
                // The series name is compared first with string.Equals, which is ordinal and
                // case-sensitive, so "ABC" and "abc" differ; product names then follow the same
                // null and positional rules as FilterInfo.Equals.
                if (m_szSeriesName.Equals(other.m_szSeriesName))
                {
                    if (m_szProductNames != null && other.p_szProductNames != null)
                    {
                        if (m_szProductNames.Count == other.p_szProductNames.Count)
                        {
                            for (int i = 0; i < m_szProductNames.Count; i++)
                            {
                                if (!m_szProductNames[i].Equals(other.p_szProductNames[i]))
                                {
                                    isEqual = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            isEqual = false;
                        }
                    }
                    else if (m_szProductNames != null || other.p_szProductNames != null)
                    {
                        isEqual = false;
                    }
                }
                else
                {
                    isEqual = false;
                }
                return isEqual;
            }
        }

        #endregion Method for IEquatable<SeriesInfo> interface
    }
}
