/*
 * Keeps a list of network places, each with a remote name, user name and password, in memory and
 * mirrors that list in an XML file. ConfigInfo holds everything in static fields. Init stores the
 * file path and fills the list by streaming the file in Import. Each change through
 * AddNetWorkPlace or PutNetWorkPlace calls Flush, which loads the file, rebuilds the
 * NetWorkPlaceList element under XMLRegistry/ComputerInfo from the list, and saves it. Init has to
 * run first, because Flush reads and writes the path it sets.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class MMIConfig
    {
        public MMIConfig()
        {
        }
        /// <summary>
        /// All state is static, so every caller shares one file path and one place list.
        /// </summary>
        internal class ConfigInfo //儲存相關屬性
        {
            /// <summary>
            /// Must run before Flush or the list methods, since Flush saves to the path stored
            /// here.
            /// </summary>
            static internal void Init(string szFilePath)
            {
                m_szFilePath = szFilePath;
                Import(szFilePath);
            }
            static internal void Flush()
            {
                XmlElement xmlelem;
                //取得XmlDocument
                XmlDocument xmldocument = new XmlDocument();
                xmldocument.XmlResolver = null;
                try
                {
                    xmldocument.Load(m_szFilePath);
                }
                catch
                {
                    // If the file exists but cannot be loaded, it is left untouched and nothing is
                    // written; if it is absent, an empty document is built and saved as a new
                    // file.
                    if (System.IO.File.Exists(m_szFilePath)) return;
                }
                // Any exception while building or saving is caught and ignored, so callers are not
                // told when the file was not written.
                try
                {
                    //設定xml header
                    XmlElement XmlRegistryElm = (XmlElement)xmldocument.SelectSingleNode("XMLRegistry");
                    // Missing XMLRegistry, ComputerInfo and NetWorkPlaceList elements are created,
                    // so Flush also works on a new file, and other content of an existing file is
                    // kept.
                    if (XmlRegistryElm == null)
                    {
                        XmlRegistryElm = xmldocument.CreateElement("XMLRegistry");
                        xmldocument.AppendChild(XmlRegistryElm);
                    }
                    XmlElement ComputerInfoElm = (XmlElement)XmlRegistryElm.SelectSingleNode("ComputerInfo");
                    if (ComputerInfoElm == null)
                    {
                        ComputerInfoElm = xmldocument.CreateElement("ComputerInfo");
                        XmlRegistryElm.AppendChild(ComputerInfoElm);
                    }

                    XmlElement NetWorkPlaceListElm = (XmlElement)ComputerInfoElm.SelectSingleNode("NetWorkPlaceList");
                    if (NetWorkPlaceListElm == null)
                    {
                        NetWorkPlaceListElm = xmldocument.CreateElement("NetWorkPlaceList");
                        ComputerInfoElm.AppendChild(NetWorkPlaceListElm);
                    }
                    // The list element is emptied and rebuilt from m_PlaceList in order; for
                    // example, three stored places produce three NetWorkPlace elements, each with
                    // RemoteName, UserName and Password children.
                    NetWorkPlaceListElm.RemoveAll();
                    for (int i = 0; i < m_PlaceList.Count; i++)
                    {
                        NetPlace netplace = GetNetWorkPlace(i);
                        XmlElement NetPlaceElm = xmldocument.CreateElement("NetWorkPlace");
                        NetWorkPlaceListElm.AppendChild(NetPlaceElm);
                        xmlelem = xmldocument.CreateElement("RemoteName");
                        xmlelem.InnerText = netplace.szRemoteName;
                        NetPlaceElm.AppendChild(xmlelem);

                        xmlelem = xmldocument.CreateElement("UserName");
                        xmlelem.InnerText = netplace.szUserName;
                        NetPlaceElm.AppendChild(xmlelem);

                        xmlelem = xmldocument.CreateElement("Password");
                        xmlelem.InnerText = netplace.szPassword;
                        NetPlaceElm.AppendChild(xmlelem);
                    }
                    //--存檔----------------------------------------------------
                    xmldocument.Save(m_szFilePath);
                }
                catch
                {
                }
            }
            /// <summary>
            /// Appends and saves at once, so each addition rewrites the whole list in the file.
            /// </summary>
            static internal void AddNetWorkPlace(NetPlace newVal)
            {
                m_PlaceList.Add(newVal);
                Flush();
            }
            /// <summary>
            /// An index at or past the end returns a new empty NetPlace that is not stored in the
            /// list.
            /// </summary>
            static internal NetPlace GetNetWorkPlace(int nNo)
            {
                NetPlace pVal;
                if (nNo < m_PlaceList.Count)
                {
                    pVal = m_PlaceList[nNo];
                }
                else
                {
                    pVal = new NetPlace();
                }
                return pVal;
            }
            /// <summary>
            /// Replaces an existing entry and saves; on an empty list the value becomes entry 0
            /// whatever nNo is, and an index past the end of a non-empty list is ignored. Example:
            /// with two entries, nNo 5 changes nothing; with none, nNo 5 adds the first entry.
            /// </summary>
            static internal void PutNetWorkPlace(int nNo, NetPlace newVal)
            {
                if (nNo < m_PlaceList.Count)
                {
                    m_PlaceList[nNo] = newVal;
                    Flush();
                }
                if (m_PlaceList.Count == 0)
                {
                    m_PlaceList.Add(newVal);
                    Flush();
                }
            }
            /// <summary>
            /// Streams the file once and uses three flags to track whether the reader is inside
            /// ComputerInfo, NetWorkPlaceList and a NetWorkPlace, so child values are taken only
            /// within that nesting.
            /// </summary>
            static private void Import(string szConfigFilePath)
            {
                bool bComputerInfoTag = false;
                bool bNetWorkPlaceListTag = false;
                bool bNetWorkPlaceTag = false;
                NetPlace AddedNetWordPlace = null;


                XmlTextReader reader = new XmlTextReader(szConfigFilePath);
                // With no resolver, external resources referenced by the document are not fetched.
                reader.XmlResolver = null;
                try
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (Str.Equ(reader.Name, "computerinfo"))
                                {
                                    bComputerInfoTag = true;
                                }
                                if (bComputerInfoTag)
                                {
                                    if (Str.Equ(reader.Name, "networkplacelist"))
                                    {
                                        bNetWorkPlaceListTag = true;
                                    }
                                    if (bNetWorkPlaceListTag)
                                    {
                                        if (Str.Equ(reader.Name, "networkplace"))
                                        {
                                            bNetWorkPlaceTag = true;
                                            // Each NetWorkPlace start element begins a fresh
                                            // object, which is added to m_PlaceList only at the
                                            // matching end element.
                                            AddedNetWordPlace = new NetPlace();
                                        }
                                        if (bNetWorkPlaceTag && AddedNetWordPlace != null)
                                        {
                                            if (Str.Equ(reader.Name, "remotename"))
                                            {
                                                // ReadString takes the text content of the current
                                                // element.
                                                AddedNetWordPlace.szRemoteName = reader.ReadString();
                                            }
                                            else if (Str.Equ(reader.Name, "username"))
                                            {
                                                AddedNetWordPlace.szUserName = reader.ReadString();
                                            }
                                            else if (Str.Equ(reader.Name, "password"))
                                            {
                                                AddedNetWordPlace.szPassword = reader.ReadString();
                                            }
                                        }
                                    }
                                }
                                break;
                            case XmlNodeType.EndElement:
                                if (Str.Equ(reader.Name, "networkplacelist"))
                                {
                                    bNetWorkPlaceListTag = false;
                                }
                                else if (Str.Equ(reader.Name, "networkplace"))
                                {
                                    bNetWorkPlaceTag = false;
                                    // Entries are appended without clearing m_PlaceList first, so
                                    // after Import the list holds whatever was there before plus
                                    // the places from the file.
                                    m_PlaceList.Add(AddedNetWordPlace);
                                }
                                else if (Str.Equ(reader.Name, "computerinfo"))
                                {
                                    bComputerInfoTag = false;
                                    // Closing at the end of ComputerInfo makes the next Read
                                    // return false, which ends the loop, so later parts of the
                                    // file are not read.
                                    reader.Close();
                                }
                                break;
                        }
                    }
                }
                catch
                {
                    // On a parse or I/O error the reader is closed, the places read so far stay in
                    // the list, and nothing is thrown to the caller.
                    if (reader != null)
                        reader.Close();
                }
                reader.Close();
            }
            /// <summary>
            /// Holds one network place; its fields start as empty strings, so an unset field is
            /// written by Flush as an empty element.
            /// </summary>
            internal class NetPlace
            {
                public string szRemoteName = "";
                public string szUserName = "";
                public string szPassword = "";
            }

            static internal string szRemoteComputerName = "CallenoCNC";
            static internal string szRemoteFolderName = "\\Public\\.";
            static string m_szFilePath = "";
            static List<NetPlace> m_PlaceList = new List<NetPlace>();
        }
    }
}
