using System;
using System.Collections.Generic;
using Calleno.MMICommon.Tools.DiskEnum;

namespace Calleno.MMICommon.Tools.DiskEnum
{
    /// <summary>
    /// what to do with a destination directory that is there
    /// </summary>
    enum EDirectoryOP
    {
        REPLACE,
    }
}

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// file and directory operations on the controller's disks
    /// </summary>
    class Disk
    {
        #region File
        internal class File
        {
            internal static bool Exist(string szFile)
            {
                return System.IO.File.Exists(szFile);
            }

            internal static void CheckAndRemove(string szFile)
            {
                if (System.IO.File.Exists(szFile))
                {
                    System.IO.File.Delete(szFile);
                }
            }

            /// <summary>
            /// copy a file, false on any failure
            /// </summary>
            /// <param name="bFailIfExists">fail when the destination is there</param>
            /// <param name="bCreateDir">make the destination's folder when missing</param>
            internal static bool CopyFile(string szSrc, string szDst, bool bFailIfExists, bool bCreateDir)
            {
                try
                {
                    string szDir = Path(szDst);
                    if (bCreateDir && szDir.Length > 0)
                    {
                        Dir.CheckAndCreate(szDir);
                    }
                    System.IO.File.Copy(szSrc, szDst, !bFailIfExists);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// move a file, replacing the destination
            /// </summary>
            internal static void CheckAndMove(string szSrc, string szDst)
            {
                CheckAndRemove(szDst);
                System.IO.File.Move(szSrc, szDst);
            }

            internal static long GetSize(string szFile)
            {
                return new System.IO.FileInfo(szFile).Length;
            }

            /// <summary>
            /// the folder of a file
            /// </summary>
            internal static string Path(string szFile)
            {
                return System.IO.Path.GetDirectoryName(szFile);
            }
        }
        #endregion

        #region Dir
        internal class Dir
        {
            internal static void CheckAndCreate(string szDir)
            {
                if (!System.IO.Directory.Exists(szDir))
                {
                    System.IO.Directory.CreateDirectory(szDir);
                }
            }

            /// <summary>
            /// copy a directory with all it holds
            /// </summary>
            internal static void Copy(string szSrc, string szDst, bool bOverwrite)
            {
                CheckAndCreate(szDst);
                foreach (string szFile in System.IO.Directory.GetFiles(szSrc))
                {
                    System.IO.File.Copy(szFile, System.IO.Path.Combine(szDst, System.IO.Path.GetFileName(szFile)), bOverwrite);
                }
                foreach (string szSubDir in System.IO.Directory.GetDirectories(szSrc))
                {
                    Copy(szSubDir, System.IO.Path.Combine(szDst, System.IO.Path.GetFileName(szSubDir)), bOverwrite);
                }
            }

            /// <summary>
            /// move a directory, the destination on success, else ""
            /// </summary>
            internal static string CheckAndMove(string szSrc, string szDst, EDirectoryOP op)
            {
                try
                {
                    if (op == EDirectoryOP.REPLACE && System.IO.Directory.Exists(szDst))
                    {
                        System.IO.Directory.Delete(szDst, true);
                    }
                    System.IO.Directory.Move(szSrc, szDst);
                    return szDst;
                }
                catch
                {
                    return "";
                }
            }

            /// <summary>
            /// full paths of the files in a directory
            /// </summary>
            internal static string[] GetFiles(string szDir, bool bRecursive)
            {
                List<string> files = new List<string>(System.IO.Directory.GetFiles(szDir));
                if (bRecursive)
                {
                    foreach (string szSubDir in System.IO.Directory.GetDirectories(szDir))
                    {
                        files.AddRange(GetFiles(szSubDir, true));
                    }
                }
                return files.ToArray();
            }
        }
        #endregion
    }
}
