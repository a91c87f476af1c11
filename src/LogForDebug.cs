using System;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace FSiOSvr {
    /// <summary>
    /// 설정에 따라 Console 출력을 log.txt 파일로 기록함.
    /// </summary>
    class LogForDebug : IDisposable {

        private string fullPath;
        private StreamWriter swForLog; // StreamWriter used to write stringOutputData into file
        private bool flagForLog; // StreamWriter used flag

        /// <summary>
        /// 소멸자
        /// </summary>
        ~LogForDebug() {
            // Passes false, so the finalizer never touches swForLog, which may already have been
            // finalized.
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            // The writer is already closed, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 동적으로 할당된 리소스를 해제합니다. 파생 클래스에서 재정의할 수 있습니다.
        /// </summary>
        /// <param name="disposing">Dispose() 에서 호출된 경우 'true',
        /// 소멸자에서 호출된 경우 'false' 입니다.</param>
        public virtual void Dispose(bool disposing) {

            // Logger 닫음.
            if (disposing) {
                if (swForLog != null) {
                    swForLog.Close();
                    swForLog.Dispose();
                }
            }
        }

        /// <summary>
        /// 생성자
        /// </summary>
        public LogForDebug(INIUtil aManager, string pathAppData) {

            // Logger 파일 full 경로 설정
            string fileName = "\\log.txt";
            // pathAppData is expected without a trailing separator, because fileName starts with
            // one.
            string fullPath = pathAppData + fileName;
            this.fullPath = fullPath;

            // logging 활성화 여부 설정
            string logState = aManager.GetIniValue("log", "toFile");
            // Only the exact lowercase string "true" turns logging on; any other value, or a
            // missing key, leaves it off.
            if (logState == "true") {
                // Logger 구동
                flagForLog = true;
                // Opens in append mode, so log.txt grows across runs.
                swForLog = new StreamWriter(this.fullPath, true, Encoding.Default);
                // AutoFlush keeps the file current even if the process ends without Dispose.
                swForLog.AutoFlush = true;
                // Both Console streams now point at this writer until the process ends, even after
                // Dispose closes it.
                Console.SetOut(swForLog);
                Console.SetError(swForLog);
            }
            else {
                // Logger 구동 하지 않음.
                flagForLog = false;
            }
        }
    }
}
