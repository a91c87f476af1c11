/*
 * Main window that builds the models over a per-user data folder, links them to each other and
 * starts or stops the bridge and FSUIPC connection from its buttons. Its view-setting and log
 * methods may be called from any thread. runInView queues that work onto the form's thread without
 * waiting. flightPlan instead waits there for the text. Closing stops a running server before
 * disposing the FSUIPC model and the logger.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace FSiOSvr
{
    partial class frmMain : Form
    {
        private LogForDebug logForDebug;

        public ChartFileModel modelCF;
        public FsuipcModel modelFS;
        public PathTrackingModel modelPT;
        public BridgeModel bridge;

        public frmMain()
        {
            InitializeComponent();

            // LogForDebug 는 끝에 구분자가 없는 경로를 받음
            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FSiOSvr");
            // Does nothing if the folder exists; setting.ini, record.csv and log.txt are kept
            // here.
            Directory.CreateDirectory(dataFolder);

            modelCF = new ChartFileModel(dataFolder);
            // The logger takes modelCF's ini manager, so modelCF must be built first.
            logForDebug = new LogForDebug(modelCF.ManagerIni, dataFolder);
            modelFS = new FsuipcModel(this);
            modelPT = new PathTrackingModel(modelFS, dataFolder);
            bridge = new BridgeModel(this);

            // The links are set after construction because the bridge and modelFS point at each
            // other.
            bridge.modelFS = modelFS;
            bridge.modelCF = modelCF;
            bridge.modelPT = modelPT;
            modelFS.modelBridge = bridge;

            txtChartPath.Text = modelCF.getBasePath();
        }

        // 모델들은 소켓, 타이머 스레드에서 부르므로 화면 스레드로 넘김
        private void runInView(MethodInvoker work)
        {
            // BeginInvoke returns without waiting, so a caller may go on before the label changes.
            if (InvokeRequired)
                BeginInvoke(work);
            else
                work();
        }

        public int userSettedPortNo()
        {
            // The control limits this to 1–65535.
            return (int)numPort.Value;
        }

        public void setIPinView(string ip)
        {
            runInView(delegate { lblIP.Text = ip; });
        }

        public void setPORTinView(int port)
        {
            // Outside 1–65535 the NumericUpDown setter throws ArgumentOutOfRangeException on the
            // form's thread.
            runInView(delegate { numPort.Value = port; });
        }

        public void setListIPinView(ArrayList listIP)
        {
            runInView(delegate
            {
                lstIP.Items.Clear();
                lstIP.Items.AddRange(listIP.ToArray());
            });
        }

        public void setServerLog(string message)
        {
            runInView(delegate { lblServerLog.Text = message; });
        }

        public void setFsuipcLog(string message)
        {
            runInView(delegate { lblFsuipcLog.Text = message; });
        }

        public string flightPlan()
        {
            // Unlike the setters this blocks on Invoke, since the caller needs the text.
            if (InvokeRequired)
                return (string)Invoke(new Func<string>(flightPlan));
            return txtFlightPlan.Text;
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Exactly one of Start and Stop stays enabled, and FormClosing reads btnStop.Enabled
            // as the running flag.
            bridge.start();
            modelFS.start();
            btnStart.Enabled = false;
            btnStop.Enabled = true;
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            bridge.stop();
            modelFS.stop();
            btnStart.Enabled = true;
            btnStop.Enabled = false;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = modelCF.getBasePath();
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    modelCF.setBasePath(dialog.SelectedPath);
                    txtChartPath.Text = modelCF.getBasePath();
                }
            }
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops only a running server, so stop is never called twice.
            if (btnStop.Enabled)
                btnStop_Click(this, EventArgs.Empty);
            modelFS.Dispose();
            logForDebug.Dispose();
        }
    }
}
