// Stand-in for MI.OpenInstaller, the installer's list of programs that run at boot (reached on CE 5):
// the list is kept in a file on \DiskC, one "FileName<TAB>CommandLine" line a program.
using System.Collections.Generic;
using System.IO;

namespace MI.OpenInstaller
{
    public class RunSetting
    {
        public string FileName = "";
        public string CommandLine = "";
    }

    public class AutoRunSetting
    {
        const string LIST_FILE = @"\DiskC\AutoRun.txt";
        List<RunSetting> m_List = new List<RunSetting>();

        public AutoRunSetting()
        {
            if (!File.Exists(LIST_FILE))
            {
                return;
            }
            foreach (string szLine in File.ReadAllLines(LIST_FILE))
            {
                string[] szPair = szLine.Split('\t');
                RunSetting run = new RunSetting();
                run.FileName = szPair[0];
                run.CommandLine = szPair.Length > 1 ? szPair[1] : "";
                m_List.Add(run);
            }
        }

        public int Count { get { return m_List.Count; } }

        public RunSetting Get(int nIndex)
        {
            return m_List[nIndex];
        }

        public void Delete(int nIndex)
        {
            m_List.RemoveAt(nIndex);
            Save();
        }

        public void Add(RunSetting run)
        {
            m_List.Add(run);
            Save();
        }

        void Save()
        {
            List<string> lines = new List<string>();
            foreach (RunSetting run in m_List)
            {
                lines.Add(run.FileName + "\t" + run.CommandLine);
            }
            File.WriteAllLines(LIST_FILE, lines.ToArray());
        }
    }
}
