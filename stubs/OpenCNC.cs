// Stand-in for OpenCNC, the CNC controller's library (a device): its data lives in memory
// and is lost at a reboot; what moves the machine only prints one line to standard error.
using System;

namespace Calleno.OpenCNC
{
    public struct FILETIME
    {
    }

    public class TWorkpieceFrame
    {
        public double[] Origin = new double[Cnc.AXIS_COUNT];
    }

    public static class Cnc
    {
        internal const int AXIS_COUNT = 18;
        const int FRAME_COUNT = 7;
        const int TOOL_COUNT = 32;

        public static int[] RegistryVar = new int[10000];
        public static double[] GlobalVar = new double[10000];
        public static int[] Param = new int[10000];
        public static int[] State = new int[1000];
        public static double[,] SystemVar = new double[8, 4096];
        public static TWorkpieceFrame[] WorkpieceFrame = NewFrames();
        static long[] m_MachinePosition = new long[AXIS_COUNT];
        static long m_AccCycleTime;

        public static class PLC
        {
            public static int[] RRegister = new int[65536];
            public static byte[] IBit = new byte[4096];
            public static byte[] OBit = new byte[4096];
            public static byte[] CBit = new byte[4096];
            public static byte[] SBit = new byte[4096];
            public static byte[] ABit = new byte[4096];
        }

        public static class DebugVar
        {
            static int[] m_Values = new int[256];

            public static int[] Dump(int nStart, int nCount)
            {
                int[] values = new int[nCount];
                Array.Copy(m_Values, nStart, values, 0, nCount);
                return values;
            }
        }

        public class TLatheTool
        {
            public double ToolNose;
            public double ToolAngle;
            public double RadiusGeometry;
            public double RadiusWear;
            public double[] LengthGeometry = new double[12];
            public double[] LengthWear = new double[12];
        }

        public class TMillTool
        {
            public double LengthGeometry;
            public double LengthWear;
            public double RadiusGeometry;
            public double RadiusWear;
        }

        /// <summary> tools numbered 1..Length </summary>
        public class Tools<T> where T : new()
        {
            T[] m_Tools = new T[TOOL_COUNT];

            public Tools()
            {
                for (int i = 0; i < m_Tools.Length; i++)
                {
                    m_Tools[i] = new T();
                }
            }
            public int Length { get { return m_Tools.Length; } }
            public T this[int nToolNo]
            {
                get { return m_Tools[nToolNo - 1]; }
                set { m_Tools[nToolNo - 1] = value; }
            }
        }

        public static class ToolTable
        {
            public static Tools<TLatheTool> Lathe = new Tools<TLatheTool>();
            public static Tools<TMillTool> Mill = new Tools<TMillTool>();
        }

        public static class OptionProtect
        {
            public static int getModeGroupCoordNumber()
            {
                return 1;
            }
        }

        public static class SWP
        {
            public static void CycleStart()
            {
                Console.Error.WriteLine("CNC: CYCLE START");
            }
            public static void FeedHold()
            {
                Console.Error.WriteLine("CNC: FEED HOLD");
            }
        }

        public static class Hardware
        {
            public static bool PanelBacklight = true;
            public static int CPUTemperature { get { return 0; } }
            public static int SystemTemperature { get { return 0; } }
            public static string MainBoardPlatformName { get { return ""; } }

            public static void OnPanelBacklight()
            {
                PanelBacklight = true;
            }
            public static void OffPanelBacklight()
            {
                PanelBacklight = false;
            }
        }

        public static void NcSetMachinePosition(int nAxis, long nPosition)
        {
            m_MachinePosition[nAxis] = nPosition;
        }

        public static void ClearAccCycleTime()
        {
            m_AccCycleTime = 0;
        }

        public static void ResetCNC()
        {
            Console.Error.WriteLine("CNC: RESET");
        }

        /// <summary> restarts the controller: the process ends with the reboot code </summary>
        public static void Restart()
        {
            Console.Error.WriteLine("CNC: RESTART");
            Environment.Exit(99);
        }

        static TWorkpieceFrame[] NewFrames()
        {
            TWorkpieceFrame[] frames = new TWorkpieceFrame[101];
            for (int i = 0; i < FRAME_COUNT; i++)
            {
                frames[i] = new TWorkpieceFrame();
            }
            return frames;
        }
    }
}

namespace Calleno.OpenCNC.Threading
{
    public static class MMI_Thread
    {
        public static void Sleep(int nMilliseconds)
        {
            System.Threading.Thread.Sleep(nMilliseconds);
        }
    }
}
