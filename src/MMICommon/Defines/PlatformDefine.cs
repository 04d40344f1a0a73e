/*
 * Public enumerations describe the hardware: platform architecture, CPU model, machine hardware
 * identifier and screen resolution. Members take default sequential values starting at zero, so
 * reordering or inserting members changes the numbers they compare or store as.
 */
using System;
using System.Windows.Forms;

namespace Calleno.MMICommon.PlatformEnum
{
    #region Platform
    /// <summary> Platform
    /// </summary>
    public enum PlatformType
    {
        X86,        
        ARM,
    }
    #endregion

    #region CPU Type
    public enum CPUType
    {
        Win32,
        AM35x,
        AM335x,
        AM3354,        
        ATOM,
        LX,
        PCA6773,
        VX,
        iMX6,
        Unknow
    }    
    #endregion
    #region Machine Type
    public enum HW_ID
    {
        /// <summary>
        /// Leading underscores let these identifiers begin with digits, which C# names cannot.
        /// </summary>
        _3A6Av1,
        _3A6Av2,
        _3B6Bv1,
        _3B6Bv2,
        _30GM,
        _HHB,
        _21A,
        _11B,
        _21AH,
        _HC,
		_FC,
        _4in1,
        _FCM3,
        Unknow,
    }       
    #endregion
    #region LCD Setting (Resolution)
    /// <summary>
    /// Resolution.
    /// </summary>
    public enum ScrResolution
    {
        E800x600,
        E1024x768,
        E800x480,
        Custom,
    }
    #endregion
}
