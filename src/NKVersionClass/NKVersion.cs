/*
 * Holds a four-part version number and builds its display text once, in the constructor. The
 * read-only properties return only the stored parts and that text, so nothing changes after
 * construction.
 */
using System;

namespace Calleno.MMICommon.NKVersionClass
{
    /// <summary>
    /// 此類別是最基本的版本號碼，內部欄位有: Major, Minor, Rel, Test
    /// </summary>
    class NKVersion
    {
        private int m_nMajorVer;
        private int m_nMinorVer;
        private int m_nRelVer;
        private int m_nTestVer;
        private string m_szVersion;

        /// <summary>
        /// 建構者
        /// </summary>
        /// <param name="nMajorVer">主要版本</param>
        /// <param name="nMinorVer">次要版本</param>
        /// <param name="nRelVer">Release版本</param>
        /// <param name="nTestVer">測試版本</param>
        internal NKVersion(int nMajorVer, int nMinorVer, int nRelVer, int nTestVer)
        {
            m_nMajorVer = nMajorVer;
            m_nMinorVer = nMinorVer;
            m_nRelVer = nRelVer;
            m_nTestVer = nTestVer;

            bool bTestVer = Convert.ToBoolean(m_nTestVer);
            bool bRelVer = Convert.ToBoolean(m_nRelVer);

            // Maps release 1 to 'A', 2 to 'B' and so on. It is used only when the release is
            // nonzero.
            char chRelVer = (char)(m_nRelVer - 1 + 'A');

            string szMajorVer = m_nMajorVer.ToString();
            string szMinorVer = m_nMinorVer.ToString();
            string szRelVer = (bRelVer == true) ? chRelVer.ToString() : "";
            string szTestVer = (bTestVer == true) ? "(Beta" + m_nTestVer.ToString() + ")" : "";

            // (3, 2, 1, 4) gives "3.2A (Beta4)", and (3, 2, 0, 0) gives "3.2 " with a trailing
            // space, because the space is always added.
            m_szVersion = szMajorVer + "." + szMinorVer + szRelVer + " " + szTestVer;
        }
        #region 內部屬性，外部類別可以使用
        internal int Major
        {
            get { return m_nMajorVer; }
        }

        internal int Minor
        {
            get { return m_nMinorVer; }
        }

        internal int Release
        {
            get { return m_nRelVer; }
        }

        internal int Test
        {
            get { return m_nTestVer; }
        }

        internal string Text
        {
            get { return m_szVersion; }
        }
        #endregion
    }
}
