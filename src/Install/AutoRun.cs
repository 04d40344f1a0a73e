/*
 * Changes the startup entry so that the installer runs with a given package at the next boot. On
 * OS version 6 and later it passes the package to CEInit.ReplaceInstallPackage. Otherwise it
 * rewrites the Cncmon.lnk shortcut on LX platforms, or the autorun list on other platforms.
 * ModifyImage runs the same steps as ModifySoftware.
 */
using System;
using System.Text;
using System.IO;
using System.Net.NetworkInformation;
using MI.OpenInstaller;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Install_Backup
{
	internal class AutoRun
	{
		internal AutoRun()
		{
		}

		internal bool ModifySoftware(string InstallFileName)
		{
			bool bRet = false;
			// Only on version 6 and later does the package replacement go through CEInit.
			if (Calleno.MMICommon.Tools.WinOS.Ver >= 6)
			{
				bRet = Calleno.MMICommon.Tools.CEInit.ReplaceInstallPackage(InstallFileName);
			}
			else
			{
				if (Platform.isLX == true)
				{
					try
					{
						string[] lines;
						// Joins tokens 3 and later back onto token 2 so that lines[2] holds the
						// rest of the first line. For "a b c d", the line written back is "a
						// \"pkg\" c d", with token b replaced by the quoted package path. Fewer
						// than three tokens, or an empty file, throws, and the empty catch leaves
						// the result false.
						using (StreamReader SReader = new StreamReader(@"\DiskC\WinCE\StartUp\Cncmon.lnk", System.Text.Encoding.UTF8))
						{
							lines = SReader.ReadLine().Split(' ');
							for (int i = 3; i < lines.Length; i++)
								lines[2] += " " + lines[i];
						}
						using (StreamWriter SWriter = new StreamWriter(@"\DiskC\WinCE\StartUp\Cncmon.lnk", false, System.Text.Encoding.UTF8))
						{
							SWriter.Write(lines[0] + " \"" + InstallFileName + "\" " + lines[2]);
						}
						bRet = true;
					}
					catch { }
				}
				else
				{
					// Replaces the last autorun entry with the installer. Its command line is the
					// quoted package followed by the displaced entry's file and arguments.
					AutoRunSetting setting = new AutoRunSetting();
					int Index = setting.Count;
					RunSetting run = setting.Get(Index - 1);
					string NextRun = (run.FileName + " " + run.CommandLine).Trim();
					setting.Delete(Index - 1);
					run = new RunSetting();
					run.FileName = @"\DiskC\Shared\dotnet\OpenInstaller.exe";
					run.CommandLine = "\"" + InstallFileName + "\" " + NextRun;
					setting.Add(run);
					bRet = true;
				}
			}
			return bRet;
		}

		internal bool ModifyImage(string InstallFileName)
		{
			bool bRet = false;
			if (Calleno.MMICommon.Tools.WinOS.Ver >= 6)
			{
				bRet = Calleno.MMICommon.Tools.CEInit.ReplaceInstallPackage(InstallFileName);
			}
			else
			{
				if (Platform.isLX == true)
				{
					try
					{
						string[] lines;
						using (StreamReader SReader = new StreamReader(@"\DiskC\WinCE\StartUp\Cncmon.lnk", System.Text.Encoding.UTF8))
						{
							lines = SReader.ReadLine().Split(' ');
							for (int i = 3; i < lines.Length; i++)
								lines[2] += " " + lines[i];
						}
						using (StreamWriter SWriter = new StreamWriter(@"\DiskC\WinCE\StartUp\Cncmon.lnk", false, System.Text.Encoding.UTF8))
						{
							SWriter.Write(lines[0] + " \"" + InstallFileName + "\" " + lines[2]);
						}
						bRet = true;
					}
					catch { }
				}
				else
				{
					AutoRunSetting setting = new AutoRunSetting();
					int Index = setting.Count;
					RunSetting run = setting.Get(Index - 1);
					string NextRun = (run.FileName + " " + run.CommandLine).Trim();
					setting.Delete(Index - 1);
					run = new RunSetting();
					run.FileName = @"\DiskC\Shared\dotnet\OpenInstaller.exe";
					run.CommandLine = "\"" + InstallFileName + "\" " + NextRun;
					setting.Add(run);
					bRet = true;
				}
			}
			return bRet;
		}
	}
}
