using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;

namespace FSiOSvr {
    // 클라이언트의 접속을 허용하고, 
    // 접속을 요청한 클라이언트에 대하여, Connector 를 생성
    // (0-1) 주어진 Port상에서, Client 로부터의 접속을 Listening 한다.
    // ...................................
    // (1-0) 새로운 Client 로부터의 접속에 대하여, 접속을 허용한다.
    class Listener {

        // Listening 스레드 동작 상태에 대한 변수들
        private bool isStopped;
        /// <summary>
        /// Default port; setServerPort takes effect at the next start().
        /// </summary>
        private int portListen = 8009;

        // Parent 참조 변수 및 Aggregation 변수들
        private BridgeModel parent = null;

        // Internet 상에서의 Socket 을 이용한 Accept 처리를 위한 객체
        private IPHostEntry hostInfo;
        private VelreZa.ListenSocket listener;

        // 생성자
        public Listener(BridgeModel aParent) {
            // parent 참조변수 저장
            this.parent = aParent;
        }

        // BackThread execution logic
        // **************************************
        // Listening 스레드 동작 로직
        private void procAccepting(IAsyncResult ar) {

            // stop 할 때, 프로세스를 점검중이지 않도록 한다.
            if (this.isStopped == true) {
                // After stop() the callback still fires once for the pending accept; this check
                // returns before EndAcceptTcpClient touches the stopped socket.
                return;
            }

            // AsyncCallback 구현 함수에서는 항상 마지막에 넘겨준 객체 얻음.
            VelreZa.ListenSocket listener = (VelreZa.ListenSocket)ar.AsyncState;

            // listen 이 중지된 상태이면, 처리 중시한다.
            if (!listener.isListeningNow()) {
                System.Console.WriteLine("Listening 상태가 아님");
                return;
            }

            TcpClient client = null;

            // An unbound socket has no pending accept to complete, so the callback ends here
            // without re-arming.
            if (!listener.Server.IsBound) {
                return;
            }

            // 신규 Client 접속 요청을 수용함.
            try {
                // On failure client stays null: no Connector is made, and the accept is armed again.
                client = listener.EndAcceptTcpClient(ar);
            } catch (Exception excp) {
                System.Console.WriteLine("Listener_procAccepting :: 신규 접속 연동중 문제 발생." + excp.ToString());
            }

            // 신규 Client 접속 Connector 를 생성하여, ConnectorLine 에 추가
            // The Connector hands itself to the parent before it reads. The next
            // BeginAcceptTcpClient is issued only after the parent has taken this client,
            // so clients are accepted one at a time in this callback chain.
            if (client != null) {
                new Connector(client, this.parent);
            }

            // 다시 클라이언트의 요청을 대기한다.
            // 비동기 방식으로 다시 클라이언트의 접속 요청을 대기함.
            this.listener.BeginAcceptTcpClient(new AsyncCallback(procAccepting), this.listener);
        }

        // 현재 주어진 포트 상에서
        // 외부 Client 로부터의 접속 요청을 Listening 한다.
        public void start() {

            // stop
            this.isStopped = false;

            // 서버 포트 리슨 객체 초기화
            // Binds to every local interface on portListen; made anew at each start, so a changed
            // port takes effect.
            listener = new VelreZa.ListenSocket(System.Net.IPAddress.Any, this.portListen);

            // 서버 포트 리슨 수행
            listener.Start();

            // 비동기 방식으로 클라이언트의 접속 요청을 대기함.
            listener.BeginAcceptTcpClient(new AsyncCallback(procAccepting), listener);

            // 서버 프로그램이 가동중임을 알리는 초기 화면 표시
            this.showLog("Waiting connection");
        }

        // 현재 주어진 포트 상에서
        // 외부 Client 로부터의 접속 요청 Listening 을 중단한다.
        public void stop() {

            // stop
            this.isStopped = true;

            // 서버 포트 리슨 중지
            this.listener.Stop();

            // 서버 프로그램이 중지되었음을 표시
            this.showLog("-");
        }

        // 현재 주어진 포트 상에서
        // 외부 Client 로부터의 접속 요청을 Listening 하고 있는지 확인한다.
        public bool isListening() {
            // Returns false before the first start(), when no socket exists yet.
            bool result = false;
            if (listener != null) {
                result = listener.isListeningNow();
            }

            return result;
        }

        public bool refreshLocalStatus() {
            collectServerInfo();
            return true;
        }

        // 네트워크 정보를 획득하여, 서버의 IP Address 들을 Check 한다.
        private void collectServerInfo() {

            // 서버의 Local IP Address 확인
            String serverName = System.Net.Dns.GetHostName();
            this.showLog(serverName);
            // serverIP() reads hostInfo, so this must run before serverIP() is called.
            hostInfo = System.Net.Dns.GetHostEntry(serverName);

        }

        private void showLog(String stringMessage) {
            this.parent.showLog(stringMessage);
        }

        public String serverIP() {
            // The list is rebuilt on each call, so only the latest addresses are kept.
            this.arrayIPAddress = new ArrayList();
            String result = "Network not available...";
            foreach (IPAddress address in hostInfo.AddressList) {
                if (address.AddressFamily == AddressFamily.InterNetwork) {
                    // With several IPv4 addresses the last one is returned, while all of them go
                    // into arrayIPAddress.
                    result = address.ToString();
                    this.arrayIPAddress.Add(result);
                }
            }
            if (arrayIPAddress.Count == 0) {
                // With no IPv4 address the list holds just the fallback text, so it is never empty
                // after this call.
                this.arrayIPAddress.Add(result);
            }
            return result;
        }

        public ArrayList arrayIPAddress;

        public int serverPort() {
            return this.portListen;
        }

        public void setServerPort(int aNewPort) {
            this.portListen = aNewPort;
        }

    }
}
