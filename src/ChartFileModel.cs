/*
 * Tracks a browsing position inside a chart base folder and serves PDF files from it. The position
 * is a stack of folder names under the base path, and each change rebuilds the subfolder and PDF
 * lists that BridgeModel sends to clients. Every path built from client input is checked to stay
 * under the base path before it is used. The base path is read from and saved to an INI file.
 */
using System;
using System.IO;
using System.Collections;

namespace FSiOSvr
{
    class ChartFileModel
    {
        public ArrayList dirsInPath; //string으로 리스트를 보내면 됩니다.
        public ArrayList filesInPath;

        private string basePath;
        public ArrayList stackedPath = new ArrayList();

        public ChartFileModel(string baseAppDataPath)
        {
            // ManagerIni must exist before setBasePath runs, because setBasePath writes the path
            // back to the INI file.
            ManagerIni = new INIUtil(baseAppDataPath);
            setBasePath(getBasePathFromINI());
        }

        public INIUtil ManagerIni;

        private string getBasePathFromINI() {
            string aPath = ManagerIni.GetIniValue( "chart" , "basePath" );
            {
                // An empty INI value falls back to the user's personal documents folder.
                if ( aPath.Length == 0 )
                    aPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            return aPath;
        }

        private void setBasePathToINI(string aPath) {
            ManagerIni.SetIniValue( "chart" , "basePath" , aPath );
        }

        public void setBasePath(string newPath) {
            basePath = newPath;
            // Changing the base resets the position to the base itself.
            stackedPath = new ArrayList();
            updateListsInCurrentPath();
            setBasePathToINI(newPath);
        }

        public string getBasePath() {
            return basePath;
        }

        //.. 마지막 놈을 뽑아서 보여주면 됨.
        public string currentDirName()
        {
            // At the base, the name is a single backslash.
            string result = "\\";

            if (stackedPath.Count > 0)
            {
                result = stackedPath[stackedPath.Count - 1].ToString();
            }
            return result;
        }

        public string logicalFullPath()
        {
            // Puts a backslash before each stacked name after a leading one. A stack of a and b
            // gives \\a\b, so currentFullPath yields base\\a\b.
            string result = "\\";

            for (int i = 0; i < stackedPath.Count; i++)
            {
                result += "\\" + stackedPath[i];
            }

            return result;
        }

        public string currentFullPath()
        {
            /* 가급적 바그 컨트롤을 적게 하기 위해, 풀 패스에 대한... 맨 쌩 string을 넘겨주자. */

            string resultPath = basePath + logicalFullPath();
            return resultPath;
        }

        public Boolean jumpToUpDir()
        {
            Boolean result = true;

            if (stackedPath.Count > 0)
            {
                // Stacked path 된 디렉토리 정보 단일화....!
                stackedPath.RemoveAt(stackedPath.Count - 1);
                updateListsInCurrentPath();
            }
            else
            {
                result = false;
            }

            return result;
        }


        public Boolean jumpToInDir(string dirName)
        {
            string aPath = currentFullPath();
            aPath = aPath + "\\" + dirName;

            // Both checks must pass before the name is pushed. A name such as .. that would leave
            // the base is refused, and the position stays unchanged.
            Boolean result = isInsideBasePath(aPath) && Directory.Exists(aPath);
            if (result)
            {
                // Stacked path 된 디렉토리 정보 단일화....!
                stackedPath.Add(dirName);
                updateListsInCurrentPath();
            }

            return result;
        }


        public void updateListsInCurrentPath()
        {
            Console.WriteLine(currentFullPath());
            // The lists are replaced before reading, so if the folder cannot be read they stay
            // empty and the error is only logged. Only files matching *.pdf are listed.
            dirsInPath = new ArrayList();
            filesInPath = new ArrayList();


            try
            {
                DirectoryInfo dir = new DirectoryInfo(currentFullPath());
                foreach (DirectoryInfo aDir in dir.GetDirectories())
                {
                    dirsInPath.Add(aDir.Name);
                }

                foreach (FileInfo aFile in dir.GetFiles("*.pdf"))
                {
                    filesInPath.Add(aFile.Name);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR :: " + e.Message);
            }
        }

        public FileStream readFileInFolder(string fileName)
        {
            string aPath = currentFullPath() + "\\" + fileName;

            // Returns null when the file is outside the base or missing. Otherwise the caller owns
            // the open stream and must close it.
            if (!isInsideBasePath(aPath) || !File.Exists(aPath))
                return null;

			return new FileStream(aPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        }

        private Boolean isInsideBasePath(string aPath)
        {
            try
            {
                // Both paths are normalized and given a trailing separator, so base\charts2 does
                // not count as inside base\charts. The comparison ignores case, and any exception
                // from an invalid path means not inside.
                string root = Path.GetFullPath(basePath + "\\");
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;

                string target = Path.GetFullPath(aPath);
                if (!target.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    target += Path.DirectorySeparatorChar;

                return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
