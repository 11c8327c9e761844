using UnityEngine;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO.Ports;
using XLua;

[Hotfix(HotfixFlag.Stateless)]
public class SocketManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake; with several instances, the last one to wake is returned.
    /// </summary>
    private static SocketManager _instance;
    public static SocketManager GetInstance
    {
        get => _instance;
    }

    private string ip = "127.0.0.1";
    private int dkint = 6666;
    public Text tishi;
    public Text revices;
    string tmpstr = "";
    static Socket socketwatch = null;
    static Dictionary<string, Socket> clientConnectionItems = new Dictionary<string, Socket>();
    Thread threadwatch;
    Thread thread;

    private ComPort comport;

    private void Awake()
    {
        _instance = this;
    }
    public void OpenSocket()
    {
        if (!string.IsNullOrEmpty(ip) && dkint != 0)
        {
            IPAddress ip = IPAddress.Parse(this.ip);

            socketwatch = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint point = new IPEndPoint(ip, dkint);
            socketwatch.Bind(point);
            // Up to 20 pending connections can wait in the queue before Accept takes them.
            socketwatch.Listen(20);

            threadwatch = new Thread(watchconnecting);
            threadwatch.IsBackground = true;
            threadwatch.Start();

            if (comport == null)
            {
                // The ComPort on the main camera receives every relayed chunk from the receive
                // threads.
                comport = Camera.main.GetComponent<ComPort>();
            }

            UIManager.GetInstance.isopensocket = true;
        }
    }


    private void watchconnecting()
    {
        Socket connection = null;
        while (true)
        {
            try
            {
                // Accept blocks; once socketwatch is closed, as in OnDestroy, it throws and the
                // loop ends.
                connection = socketwatch.Accept();
            }
            catch (Exception)
            {
                break;
            }
            IPAddress ipadress = (connection.RemoteEndPoint as IPEndPoint).Address;
            int ports = (connection.RemoteEndPoint as IPEndPoint).Port;
            string str = "连接服务端成功！\n本地IP:" + ipadress + "，本地端口" + ports.ToString();
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
            connection.Send(bytes);

            string remoteEndPoint = connection.RemoteEndPoint.ToString();
            tmpstr = "成功与" + remoteEndPoint + "客户端建立连接！\n";

            // Keyed by remote endpoint; the dictionary is shared across threads under a lock.
            lock (clientConnectionItems)
            {
                clientConnectionItems.Add(remoteEndPoint, connection);
            }

            thread = new Thread(recv);
            thread.IsBackground = true;
            // The field keeps only the most recent receive thread; each thread gets its socket as
            // the Start argument.
            thread.Start(connection);
        }
    }


    private void recv(object socketclientpara)
    {
        Socket socketServer = socketclientpara as Socket;
        while (true)
        {
            // Each Receive result is handled on its own, without tracking message boundaries, so
            // one client write may arrive as several chunks.
            byte[] buffer = new byte[1024 * 1024];
            try
            {
                int n = socketServer.Receive(buffer);//接受客户端的数据
                // Zero bytes means the peer closed; throwing sends it through the same catch that
                // unregisters and closes the socket.
                if (n == 0)
                {
                    throw new SocketException((int)SocketError.Disconnecting);
                }
                string str = Encoding.UTF8.GetString(buffer, 0, n);

                tmpstr = "客户端:" + socketServer.RemoteEndPoint + ",time:" + GetCurrentTime() + '\n' + str + "\n";
                // GetByteArray reads this as hex pairs, so "0aff" becomes bytes 0x0A and 0xFF.
                comport.SendData(str);
                socketServer.Send(Encoding.UTF8.GetBytes("测试server 是否可以发送数据给client "));//给客户端发送数据 
            }
            catch (Exception ex)
            {
                lock (clientConnectionItems)
                {
                    // Removal uses the same RemoteEndPoint.ToString() form as the key added in
                    // watchconnecting.
                    clientConnectionItems.Remove(socketServer.RemoteEndPoint.ToString());
                }
                tmpstr = "客户端" + socketServer.RemoteEndPoint + "已经中断连接" + '\n' + ex.Message + "\n";
                socketServer.Close();
                break;
            }
        }
    }

    private DateTime GetCurrentTime()
    {
        return DateTime.Now;
    }

    private void Update()
    {
    }

    void OnDestroy()
    {
        // Clears the flag that OpenSocket set, then stops the threads and releases the listening
        // socket.
        UIManager.GetInstance.isopensocket = false;

        if (thread != null) thread.Abort();
        if (threadwatch != null) threadwatch.Abort();
        if (socketwatch != null) socketwatch.Close();
    }
}
