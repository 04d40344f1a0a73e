using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Calleno.MMICommon;
using Xunit;

namespace Tests
{
    public class ConfigInfoTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary file, so parallel runs never share the XML.
        /// Dispose deletes it.
        /// </summary>
        readonly string m_szFile = Path.Combine(Path.GetTempPath(), "ConfigInfo" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            File.Delete(m_szFile);
        }

        static void Import(string szFile)
        {
            ((IList)typeof(MMIConfig.ConfigInfo).GetField("m_PlaceList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            MMIConfig.ConfigInfo.Init(szFile);
        }

        [Fact]
        public void Init_ReadsTwoNetworkPlaces_AndPutWritesWhatImportReadsBack()
        {
            // The second place is written in lower-case tags, so reading it checks that the tag
            // names are matched without regard to case.
            File.WriteAllText(m_szFile,
                "<XMLRegistry><ComputerInfo><NetWorkPlaceList>" +
                "<NetWorkPlace><RemoteName>\\\\SrvA\\Share</RemoteName><UserName>ua</UserName><Password>pa</Password></NetWorkPlace>" +
                "<networkplace><remotename>\\\\SrvB\\Share</remotename><username>ub</username><password>pb</password></networkplace>" +
                "</NetWorkPlaceList></ComputerInfo></XMLRegistry>");

            Import(m_szFile);
            Assert.Equal("\\\\SrvA\\Share", MMIConfig.ConfigInfo.GetNetWorkPlace(0).szRemoteName);
            Assert.Equal("pa", MMIConfig.ConfigInfo.GetNetWorkPlace(0).szPassword);
            Assert.Equal("ub", MMIConfig.ConfigInfo.GetNetWorkPlace(1).szUserName);
            // An index past the places read gives an empty remote name, not an exception.
            Assert.Equal("", MMIConfig.ConfigInfo.GetNetWorkPlace(2).szRemoteName);

            MMIConfig.ConfigInfo.NetPlace place = new MMIConfig.ConfigInfo.NetPlace();
            place.szRemoteName = "\\\\SrvC\\Share";
            MMIConfig.ConfigInfo.PutNetWorkPlace(0, place);

            // Reading the file again shows that Put wrote slot 0 to the file and kept slot 1 as it
            // was.
            Import(m_szFile);
            Assert.Equal("\\\\SrvC\\Share", MMIConfig.ConfigInfo.GetNetWorkPlace(0).szRemoteName);
            Assert.Equal("\\\\SrvB\\Share", MMIConfig.ConfigInfo.GetNetWorkPlace(1).szRemoteName);
        }
    }
}
