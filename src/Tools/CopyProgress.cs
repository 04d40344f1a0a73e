using System;
using System.IO;

namespace Calleno.MMICommon.Tools
{
    class CopyProgress
    {
        /****结构函数***/
        FileInfo m_source;
        FileInfo m_destination;
        CopyFileCallback m_callback;
        long m_ByteTransferRecord = 0;

        internal CopyProgress(
            FileInfo source,
            FileInfo destination,
            CopyFileCallback callback)
        {
            m_source = source;
            m_destination = destination;
            m_callback = callback;
        }

        #region external method

        internal delegate int Routine(
            long totalFileSize,
            long totalBytesTransferred,
            long streamSize,
            long streamBytesTransferred,
            int streamNumber,
            int callbackReason,
            IntPtr sourceFile,
            IntPtr destinationFile,
            IntPtr data);

        /// <summary>
        /// native callback entry
        /// </summary>
        /// <returns>native CopyProgressResult to say whether to contine or stop</returns>
        internal int CallbackHandler(
            long totalFileSize,
            long totalBytesTransferred,
            long streamSize,
            long streamBytesTransferred,
            int streamNumber,
            int callbackReason,
            IntPtr sourceFile,
            IntPtr destinationFile,
            IntPtr data)
        {
            //算当前文件拷贝了多少
            long thisTimeBytesTransferred = totalBytesTransferred - m_ByteTransferRecord;
            //记录下拷贝了的文件总量
            m_ByteTransferRecord = totalBytesTransferred;

            //callback the MMI
            return m_callback.Invoke(
                m_source,
                m_destination,
                totalFileSize,
                thisTimeBytesTransferred);
        }

        #endregion
    }
}
