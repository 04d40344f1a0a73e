using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Captures the primary screen through GDI in coredll.dll, builds a complete 16-bit BMP in
    /// memory, then re-encodes it as JPEG.
    /// </summary>
    class PrintScreen
    {
        #region Declare
        const int BI_RGB = 0;
        const uint DIB_RGB_COLORS = 0;
        /// <summary>
        /// 2834 pixels per meter is about 72 dots per inch (72 / 0.0254 ≈ 2834.6).
        /// </summary>
        const int PelsPerMeter = 2834;
        const int GPTR = 0x40; // Initializes memory to 0
        const int SRCCOPY = 0xCC0020; // SRCCOPY for BitBlt

        #region DllImport
        [DllImport("coredll.dll")]
        static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("coredll.dll")]
        static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("coredll.dll")]
        static extern IntPtr LocalAlloc(uint flags, int cb);

        [DllImport("coredll.dll")]
        static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("coredll.dll")]
        static extern IntPtr CreateDIBSection(IntPtr hdc, IntPtr hdr,
              uint iUsage, out IntPtr ppvBits, IntPtr hSection, uint dwOffset);

        [DllImport("coredll.dll")]
        static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObj);

        [DllImport("coredll.dll")]
        static extern void DeleteObject(IntPtr hObj);

        [DllImport("coredll.dll")]
        static extern void ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("coredll.dll")]
        static extern void DeleteDC(IntPtr hDC);

        [DllImport("coredll.dll")]
        static extern int BitBlt(IntPtr hdcDest, int nXDest, int nYDest,
            int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        [DllImport("coredll.dll")]
        static extern bool StretchBlt(IntPtr hdcDest, int nXDest,
            int nYDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc,
            int nXSrc, int nYSrc, int nWidthSrc, int nHeightSrc, uint dwRop);
        #endregion
        #region Struct
        /// <summary>
        /// This struct is marshalled byte for byte, so the field order must stay as it is;
        /// Marshal.SizeOf gives 40 (nine 4-byte and two 2-byte fields).
        /// </summary>
        struct BITMAPINFOHEADER
        {
            public int biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public int biCompression;
            public int biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        /// <summary>
        /// This struct is never marshalled, only copied field by field into 14 bytes at fixed
        /// offsets, so padding in its managed layout has no effect on the file.
        /// </summary>
        struct BITMAPFILEHEADER
        {
            public ushort bfType;
            public uint bfSize;
            public uint bfOffBits;
        }
        #endregion
        #endregion

        internal PrintScreen(){
        }

        /// <summary>
        /// do print screen and return file full name of screen.
        /// </summary>
        /// <returns></returns>
        internal string DoPrintScreen()
        {
            try
            {
                // The name has one-second resolution, so a second capture within the same second
                // finds the file already there and returns null.
                string strPath = System.IO.Path.Combine(Paths.Dir.PtrScr, DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".jpg");
                return DoPrintScreen(strPath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// do print screen with specific name and return file full name of screen.
        /// </summary>
        /// <param name="szFilename">specific screen filename</param>
        /// <returns></returns>
        internal string DoPrintScreen(string szFilename)
        {
            try
            {
                string szDir = Calleno.MMICommon.Tools.Disk.File.Path(szFilename);
                // get save path and create if path don't exist
                Calleno.MMICommon.Tools.Disk.Dir.CheckAndCreate(szDir);

                // check whether file exist
                if (File.Exists(szFilename))
                {
                    // An existing file is never overwritten, which also keeps the FileMode.Create
                    // below from truncating one.
                    return null;
                }

                // save to file
                int nRet = SaveScreenToFile(szFilename);

                if (nRet < 0)
                {
                    return null;
                }

                return szFilename;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Save screen to file as JPEG
        /// </summary>
        /// <param name="szfileName">target filename</param>
        /// <returns>1 on success, -1 on failure</returns>
        private int SaveScreenToFile(string szfileName)
        {
            try
            {
                byte[] data = GetScreenBitmapArray();

                using (Stream stream = new MemoryStream(data))
                {
                    // The Bitmap is decoded from the in-memory BMP and disposed before the
                    // MemoryStream that backs it.
                    using (Bitmap bmp = new Bitmap(stream))
                    using (FileStream fileStream = new FileStream(szfileName, FileMode.Create))
                    {
                        bmp.Save(fileStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                    stream.Close();
                }
            }
            catch
            {
                return -1;
            }
            return 1;
        }
        /// <summary>
        /// Get screen data into byte array
        /// </summary>
        /// <returns>byte array data</returns>
        private byte[] GetScreenBitmapArray()
        {
            IntPtr iDC, iMemDC, iBitmap, iOldBitmap;
            IntPtr iBits, iGMem;
            BITMAPINFOHEADER biBMIH;
            biBMIH = new BITMAPINFOHEADER();
            //
            // Setup a BITMAPINFOHEADER defining the properties of the generated bitmap
            //
            biBMIH.biSize = Marshal.SizeOf(biBMIH);
            biBMIH.biWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            // A positive height gives a bottom-up DIB, the same row order a BMP file stores, so
            // the bits copy straight into the file.
            biBMIH.biHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            biBMIH.biPlanes = 1;
            // With 16 bits and BI_RGB there is no color table, so the pixels follow the 40-byte
            // header directly.
            biBMIH.biBitCount = 16;
            // For example, 240 x 320 at 16 bits gives 240 * 320 * 2 = 153600 bytes.
            biBMIH.biSizeImage = (biBMIH.biHeight * biBMIH.biWidth * biBMIH.biBitCount) / 8;
            biBMIH.biXPelsPerMeter = PelsPerMeter;
            biBMIH.biYPelsPerMeter = PelsPerMeter;
            biBMIH.biClrUsed = 0;
            biBMIH.biClrImportant = 0;
            biBMIH.biCompression = BI_RGB;

            int nImageSize = biBMIH.biHeight * biBMIH.biWidth * biBMIH.biBitCount / 8;

            // Initialize a pointer to the DIB that will be created later
            iBits = IntPtr.Zero;

            // Prep to get a handle to the screen and create a matching DC
            iDC = GetDC(IntPtr.Zero);
            iMemDC = CreateCompatibleDC(iDC);

            // Allocate some memory for the BITMAPINFOHEADER structure
            iGMem = LocalAlloc(GPTR, biBMIH.biSize);
            // CreateDIBSection takes the header by pointer, so it is copied into zero-filled
            // unmanaged memory that is freed during cleanup.
            Marshal.StructureToPtr(biBMIH, iGMem, false);

            // Convert the BITMAPINFOHEADER to a BITMAPINFO and use it to create a 
            // DIB selected into the DC and points iBits to the actual bitmap bits.
            iBitmap = CreateDIBSection(IntPtr.Zero, iGMem, DIB_RGB_COLORS, out iBits, IntPtr.Zero, 0);
            // The header is read back after the call, and this copy, not biBMIH, is written into
            // the file.
            BITMAPINFOHEADER BMIH = (BITMAPINFOHEADER)Marshal.PtrToStructure(iGMem, typeof(BITMAPINFOHEADER));

            // Select our DIB into the DC and a pointer to the old bitmap
            iOldBitmap = SelectObject(iMemDC, iBitmap);

            // Blit the DC onto the screen shot DC of proper size
            StretchBlt(iMemDC, 0, 0, biBMIH.biWidth, biBMIH.biHeight, iDC,
                0, 0, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height,
                SRCCOPY);

            // Save the screen shot into a byte buffer
            byte[] bits = new byte[nImageSize];
            // The pixels must be copied out before cleanup deletes the DIB that owns them.
            Marshal.Copy(iBits, bits, 0, nImageSize);
            // Setup a BITMAPFILEHEADER that defines a Windows .BMP file
            BITMAPFILEHEADER bfBFH = new BITMAPFILEHEADER();
            // 0x36 = 54 = 14-byte file header + 40-byte info header; for 153600 pixel bytes the
            // file size is 153654.
            bfBFH.bfSize = (uint)(nImageSize + 0x36);
            // Written little-endian, this produces the "BM" signature bytes of a BMP file.
            bfBFH.bfType = 0x4D42;
            bfBFH.bfOffBits = 0x36;

            // Add the BITMAPFILEHEADER to the start of the block of data to create in the Binary Data
            int nHeadLen = 14;
            byte[] BFH = new byte[nHeadLen];
            // BitConverter uses machine byte order, and BMP fields are little-endian. Offsets 6 to
            // 9 are reserved and stay zero.
            BitConverter.GetBytes(bfBFH.bfType).CopyTo(BFH, 0);
            BitConverter.GetBytes(bfBFH.bfSize).CopyTo(BFH, 2);
            BitConverter.GetBytes(bfBFH.bfOffBits).CopyTo(BFH, 10);
            // add reserved 4 bytes
            byte[] Data = new byte[nImageSize + bfBFH.bfOffBits];
            BFH.CopyTo(Data, 0);

            // Add the BITMAPINFOHEADER to the middle of the block of data to create in the Binary Data
            BFH = new byte[Marshal.SizeOf(biBMIH)];
            IntPtr iBMIH = LocalAlloc(GPTR, Marshal.SizeOf(biBMIH));
            Marshal.StructureToPtr(BMIH, iBMIH, false);
            Marshal.Copy(iBMIH, BFH, 0, Marshal.SizeOf(biBMIH));
            LocalFree(iBMIH);
            // The info header takes bytes 14 to 53 and ends exactly at bfOffBits, where the pixels
            // begin.
            BFH.CopyTo(Data, nHeadLen);

            // Add the screen shot bit array Binary Data
            bits.CopyTo(Data, (int)bfBFH.bfOffBits);

            // Cleanup everything
            DeleteObject(SelectObject(iMemDC, iOldBitmap));
            // The memory DC is deleted only after the DIB has been deselected and deleted.
            DeleteDC(iMemDC);
            LocalFree(iGMem);
            // GetDC took a null window handle, so the DC is released against the same one.
            ReleaseDC(IntPtr.Zero, iDC);
            return Data;

        }
    }
}
