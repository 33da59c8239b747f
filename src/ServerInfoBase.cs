/*
 * Provides generic helpers that read a file with XmlSerializer into a caller's variable. One
 * appends the items of a serialized list to an existing list; the other replaces a single value.
 * Both leave the caller's variable untouched when the path is null, the file is missing or reading
 * fails, and report failures only on the console.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SoftwareUpdateUtility
{
    public class ServerInfoBase : ICloneable
    {
        #region Method for ICloneable interface

        /// <summary>
        /// Clone.
        /// </summary>
        public Object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
        #region Methods

        /// <summary>
        /// XMLファイルからリストに読み込む.
        /// </summary>
        public static void LoadFromFileAsList<Type>(ref List<Type> list, string strXmlPath)
        {
            if ((strXmlPath != null) && (File.Exists(strXmlPath)))
            {
                FileStream fstream = null;
                try
                {
                    // The type parameter named Type is a generic parameter here, not System.Type;
                    // for a List, XmlSerializer by default expects a root element named ArrayOf
                    // followed by the item type name.
                    XmlSerializer serializer = new XmlSerializer(typeof(List<Type>));
                    fstream = new FileStream(strXmlPath, FileMode.Open);
                    List<Type> templist = serializer.Deserialize(fstream) as List<Type>;
                    // Items are appended, not substituted, so entries already in list stay, and
                    // calling twice with the same file yields every item twice.
                    foreach (Type t in templist)
                    {
                        list.Add(t);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("LoadFromFileAsList<Type>() exception: " + ex.ToString());
                }
                finally
                {
                    if (fstream != null)
                    {
                        fstream.Close();
                        fstream.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// XMLファイルから読み込む.
        /// </summary>
        public static void LoadFromFile<Type>(ref Type list, string strXmlPath)
        {
            if ((strXmlPath != null) && (File.Exists(strXmlPath)))
            {
                FileStream fstream = null;
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Type));
                    fstream = new FileStream(strXmlPath, FileMode.Open);
                    // The ref variable is assigned only after Deserialize returns, so on any
                    // exception it keeps the value the caller passed in.
                    list = (Type)serializer.Deserialize(fstream);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("LoadFromFile<Type>() exception: " + ex.ToString());
                }
                finally
                {
                    if (fstream != null)
                    {
                        fstream.Close();
                        fstream.Dispose();
                    }
                }
            }
        }

        #endregion
    }
}
