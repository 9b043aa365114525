/*
 * Runs one side of a networked two-player ball game. It finds a partner over UDP broadcast, keeps
 * a TCP link to the broadcasting instance for tracked position and control messages, and accepts a
 * device connection (tagged MOBILE) and the other player on a TCP listener. It applies all of this
 * to the local player, the opponent model and the ball each frame. Background threads fill shared
 * fields (trackedPosition, nextplayer, brecvpos, yaw/roll/mag, forceflag, cflag, chance, calories)
 * that Update reads, and outgoing peer messages go through oplayer under sendLock. BroadcastClient
 * must run before StartBroadcasting, which needs localIP and localPort.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Jobs;
using UnityEngine.SceneManagement;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System.Threading;


public class player_movements : MonoBehaviour
{
    private Animator animator;
    /// <summary>
    /// Used first as the read buffer for the server greeting; ThreadFunction then replaces it with
    /// the encoded reply, so its length changes once connected.
    /// </summary>
    byte[] data = new byte[1024];
    public Rigidbody Ball;
    public Rigidbody player2;

    public AudioSource src;
    public AudioClip hit1;

    private TcpClient client;
    private TcpClient clientrcv;
    private string localIpAddress;
    public string IP;
    private NetworkStream stream;
    public float p1;
    public float p2;
    private Vector3 dist1;
    private Vector3 dist2;
    private Vector3 initialPos;
    /// <summary>
    /// Target of the local player's Lerp in Update. It is filled by "Player 1" messages and sent to
    /// the peer by HandleClientWrite. Starting at z = 7 makes the first relative-change test there
    /// divide by a zero-length vector, which yields infinity and forces an initial send.
    /// </summary>
    private Vector3 trackedPosition = new Vector3(0, 0, 7);
    private Vector3 v2 = new Vector3(0, 0, 0);
    private Vector3 angv = new Vector3(0, 0, 0);
    private Vector3 ballpos = new Vector3(0, 0, 0);
    private Vector3 prev = new Vector3(0, 0, 0);
    private Vector3 next = new Vector3(0, 0, 0);
    /// <summary>
    /// Opponent position taken from PLAYER messages; Update lerps player2 toward it.
    /// </summary>
    Vector3 nextplayer = new Vector3(0, 0, 0);
    Vector3 pnext = new Vector3(0, 0, 0);
    Vector3 pnow = new Vector3(0, 0, 0);
    /// <summary>
    /// Selects which fault zones Update checks and how a hit is applied. While false, the next hit
    /// stops the ball, applies five times the impulse and sets it true. It is set from the last
    /// field of CONNECTTO or from CHANCE messages.
    /// </summary>
    bool chance = false;
    bool opponentConnected = false;
    private Vector3 prevplayer = new Vector3(0, 0, 0);
    private int x1;
    private int y1;
    private int z1;
    /// <summary>
    /// Set to 1 by HandleClientRead when a BALL message arrives and cleared by Update after
    /// applying it, so each message is applied once.
    /// </summary>
    private int ballReceived;
    public float dy;
    public float dp;
    public float dr;
    public float yaw;
    public float roll;
    public float pitch;
    public float mag;
    public int id;
    public int bforce = 1;

    private Vector3 Force = new Vector3(0, 0, 0);
    /// <summary>
    /// Hit stage: 0 is idle. 1 means a hit is pending, set when the ball is close on this side or
    /// by a server ROTATION. 2 means the device supplied a rotation, so Update applies the hit and
    /// returns to 0.
    /// </summary>
    public int forceflag = 0;
    private float elapsedTime = 0.0f;
    /// <summary>
    /// Length in seconds of one interpolation cycle; elapsedTime / moveTime grows from 0 to 1 and
    /// then restarts.
    /// </summary>
    private float moveTime = 1.0f;
    private Vector3 sForce = new Vector3(0, 0, 0);
    private float mforce;
    public Quaternion referenceRotation = Quaternion.identity;

    private Quaternion initialRotation;
    /// <summary>
    /// Overwritten by StartBroadcasting with the port named in a matching broadcast, then dialed by
    /// ConnectToServer.
    /// </summary>
    public int port = 50000;
    public int unity2port = 50005;
    public int broadcastPort;
    private UdpClient broadcastClient;
    private TcpListener DeviceServer;
    private string broadcastMessage;
    private string localIP;
    private int localPort;
    private string name;
    public float[] rotationMatrix = new float[9];
    private bool isPaused = false;
    private Vector3 playersend = new Vector3(0, 0, 0);
    private Vector3 currentplayersend = new Vector3(0, 0, 0);
    private NetworkStream oplayer;
    /// <summary>
    /// Serialises writes to the peer stream between HandleClientWrite's thread and the main
    /// thread's hit, score and reset messages, so two messages' bytes do not interleave.
    /// </summary>
    private readonly object sendLock = new object();
    public Color dullColor;
    private NetworkStream playerstream;
    private Vector3 bvel = new Vector3(0, 0, 0);
    private Vector3 bpos = new Vector3(0, 0, 0);
    private Vector3 brecvpos = new Vector3(0, 0, 0);
    private Vector3 brecvvel = new Vector3(0, 0, 0);
    /// <summary>
    /// Stays -1 until a CONNECTTO or CHANCE message sets it. Update places the ball for 0 or 1,
    /// then sets it to 2 so the placement runs once per message.
    /// </summary>
    public int cflag = -1;
    private int opponentScore = 0;
    private int myScore = 0;
    /// <summary>
    /// Port of the listener started by DeviceThreadServer; it is also appended to the reply sent to
    /// the server in ThreadFunction.
    /// </summary>
    public int DSPort = 50011;
    public string publicIP = "8.8.8.8";
    public string broadcastIP = IPAddress.Broadcast.ToString();

    private Thread thread;
    private Thread broadcastThread;
    private Thread connectThread;
    private Thread ballThread;
    private Thread DeviceThread;
    private Thread ReadClientThread;
    private Thread WriteClientThread;
    private Thread ReadDeviceThread;
    private Thread WriteDeviceThread;

    public GameObject pauseMenu;
    public TextMeshProUGUI TextCalories;
    public float calories;

    /// <summary>
    /// Stores the broadcast settings and works out localIP and localPort for StartBroadcasting;
    /// nothing is sent from here.
    /// </summary>
    public void BroadcastClient(string message,string name1, int port)
    {
        broadcastMessage = message;
        broadcastPort = port;
        name = name1;
        // find local IP address

        using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
        {
            // Connecting a UDP socket sends no packet; it only makes the OS choose the outgoing
            // interface, whose address LocalEndPoint reports as localIP.
            socket.Connect(publicIP, 65530);
            IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
            localIP = endPoint.Address.ToString();
            socket.Close();
        }

        // find local port to listen to responses
        using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
        {
            // Port 0 asks the OS for a free ephemeral port. Its number is kept as localPort,
            // advertised in the broadcast and used to recognise this instance's own announcement.
            socket.Bind(new IPEndPoint(IPAddress.Any, 0));
            IPEndPoint localEndPoint = socket.LocalEndPoint as IPEndPoint;
            localPort = localEndPoint.Port;
            socket.Close();
        }

    }

    /// <summary>
    /// Runs on broadcastThread: it sends one announcement, then blocks on Receive in a loop and
    /// starts ConnectToServer for each matching reply from another instance.
    /// </summary>
    public void StartBroadcasting()
    {

        broadcastClient = new UdpClient();

        // Set a client to allow broadcast and bind it to a port

        broadcastClient.EnableBroadcast = true;
        // Binding to localIP on broadcastPort is what lets announcements and replies on that port
        // reach this client.
        broadcastClient.Client.Bind(new IPEndPoint(IPAddress.Parse(localIP), broadcastPort));

        // Encode a message and broadcast it on the network

        byte[] sendBytes = Encoding.UTF8.GetBytes($"{broadcastMessage}:{name}:{localIP}:{localPort}");
        UnityEngine.Debug.Log(broadcastMessage);
        UnityEngine.Debug.Log(localIP);
        UnityEngine.Debug.Log(localPort);
        // The datagram reads BROADCAST:playerone:<localIP>:<localPort> and goes to the broadcast
        // address on the bound port, so an echo of it can arrive here and is filtered by the port
        // test below.
        broadcastClient.Send(sendBytes, sendBytes.Length, new IPEndPoint(IPAddress.Parse(broadcastIP), broadcastPort));
        UnityEngine.Debug.Log("Broadcasting...");

        // Look for a response from a device

        while (true)
        {
            IPEndPoint remote = null;
            byte[] recBytes = broadcastClient.Receive(ref remote);
            if (recBytes.Length == 0) break; // broadcastClient is being closed
            string recMessage = Encoding.UTF8.GetString(recBytes);
            // Fields are message, name, IP and port in that order; a matching reply needs at least
            // four of them, since receivedParts[3] is read.
            string[] receivedParts = recMessage.Split(':');
            string receivedTextMessage = receivedParts[0];
            UnityEngine.Debug.Log(recMessage);

            if (receivedTextMessage == broadcastMessage)
            {
                // port is assigned before the comparison, so it keeps the last matching sender's
                // port; this instance's own echo carries localPort and goes no further.
                port = int.Parse(receivedParts[3]);
                if (port != localPort)
                {
                    // Only a reply with the same name starts a connection, and each such reply
                    // starts a new thread. IP is set first so ConnectToServer's wait ends
                    // immediately.
                    if (name == receivedParts[1])
                    {
                        IP = receivedParts[2];
                        UnityEngine.Debug.Log(recMessage);
                        connectThread = new Thread(new ThreadStart(ConnectToServer));
                        connectThread.Start();
                    }
                }
            }

        }

    }

    /// <summary>
    /// Waits for IP, opens the TCP connection to IP:port and hands it to ThreadFunction on a new
    /// thread.
    /// </summary>
    private void ConnectToServer()
    {
        UnityEngine.Debug.Log("No while");

        // Spins until IP holds at least six characters; StartBroadcasting sets IP before starting
        // this thread, so the condition is normally false at once.
        do
        {
        } while (IP.Length < 6 || IP==null);

        client = new TcpClient();
        client.Connect(IP, port);
        UnityEngine.Debug.Log("No error");
        new Thread(() => ThreadFunction(client)).Start();
    }

    /// <summary>
    /// Receivers compare the first field against the broadcast message, so the "shutdown" text
    /// starts no connection on other instances.
    /// </summary>
    public void StopBroadcasting()
    {
        byte[] stopBytes = Encoding.UTF8.GetBytes("shutdown");
        broadcastClient.Send(stopBytes, stopBytes.Length, new IPEndPoint(IPAddress.Parse(broadcastIP), broadcastPort));
        broadcastClient.Close();
    }



    /// <summary>
    /// BroadcastClient fills localIP and localPort before broadcastThread runs StartBroadcasting.
    /// The device listener is opened on this thread first, so DSPort is listening before the reply
    /// naming it is sent.
    /// </summary>
    void Start()
    {
        animator = GetComponent<Animator>();
        pauseMenu.SetActive(false);

        TextCalories.text = "Calories=" + calories.ToString();

        BroadcastClient("BROADCAST", "playerone", 12345);
        DeviceThreadServer();
        broadcastThread = new Thread(new ThreadStart(StartBroadcasting));
        broadcastThread.Start();


    }
    // Listen for device connection
    private void DeviceThreadServer()
    {
        // Listens on every interface for both the device and the other player; the first six
        // characters of each connection decide which handler pair serves it.
        DeviceServer = new TcpListener(IPAddress.Any, DSPort);
        DeviceServer.Start();
        UnityEngine.Debug.Log("Device server started...");

        // The accept loop runs as a thread-pool task so AcceptTcpClient does not block Start;
        // connections are taken one at a time until their tag is recognised.
        Task.Run(() =>
        {
            while (true)
            {
                UnityEngine.Debug.Log("waiting for device...");
                TcpClient clientr = DeviceServer.AcceptTcpClient();
                UnityEngine.Debug.Log("Client connected: " + clientr.Client.RemoteEndPoint);

                try
                {
                    NetworkStream streamr = clientr.GetStream();

                    // Ten bytes cover the six-character tag. A first read shorter than six
                    // characters makes Substring throw; the catch logs it and the loop accepts the
                    // next connection.
                    byte[] buffer = new byte[10];
                    int bytesRead;
                    while ((bytesRead = streamr.Read(buffer, 0, buffer.Length)) > 0)
                    {

                        string message = Encoding.ASCII.GetString(buffer, 0, bytesRead);
                        UnityEngine.Debug.Log("Server recieved: " + message);

                        if (message.Length > 0)
                        {
                            if (message.Substring(0, 6) == "MOBILE")
                            {
                                Thread ReadDeviceThread = new Thread(() => HandleDeviceRead(streamr));
                                Thread WriteDeviceThread = new Thread(() => HandleDeviceWrite(streamr));

                                ReadDeviceThread.Start();
                                WriteDeviceThread.Start();
                                // Leaving the tag loop returns to AcceptTcpClient while the two
                                // new threads keep using streamr.
                                break;
                            }
                            else if (message.Substring(0, 6) == "PLAYER")
                            {
                                UnityEngine.Debug.Log("I am The Player 2");
                                // The other instance reached here through its CONNECTTO path, so
                                // the same read/write pair that path uses is started on the
                                // accepted stream.
                                Thread ReadClientThread = new Thread(() => HandleClientRead(streamr));
                                Thread WriteClientThread = new Thread(() => HandleClientWrite(streamr));

                                ReadClientThread.Start();
                                WriteClientThread.Start();
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    UnityEngine.Debug.Log("error in my server");
                }
            }
        });
    }


    /// <summary>
    /// Owns the connection opened by ConnectToServer. After a greeting exchange it loops forever,
    /// parsing colon-separated messages of up to 62 bytes into the shared fields that Update reads.
    /// </summary>
    private void ThreadFunction(TcpClient clientr) {
        stream = clientr.GetStream();
        
        // Spins until the greeting has arrived; it is read first and then answered below.
        while (clientr.Available <= 0) { }
        int greetingLength = stream.Read(data, 0, data.Length);
        string responseData = Encoding.ASCII.GetString(data, 0, greetingLength);
        // The reply's last field is DSPort, telling the other end where this instance listens.
        data = Encoding.ASCII.GetBytes("1:22:-22:-45:45:" + DSPort.ToString());
        stream.Write(data, 0, data.Length);
        byte[] buffer = new byte[62];
        while (true)
        {
            // Checking Available first keeps Read from blocking; when nothing is waiting, the loop
            // simply spins.
            if (clientr.Available > 0)
            {
                int bytesRead;
                
                bytesRead = stream.Read(buffer, 0, buffer.Length);

                string receivedAllData = Encoding.ASCII.GetString(buffer, 0, bytesRead);

                if (receivedAllData.Length > 0)
                {
                    // Each read is handled as one message, and its first field names the kind.
                    string[] parts = receivedAllData.Split(":");

                    if (parts[0] == "Player 1")
                    {
                        trackedPosition.z = float.Parse(parts[1]);
                        trackedPosition.y = float.Parse(parts[2]);
                        // Fields arrive as z, y, x, and x is flipped around 1: a received 0.25
                        // becomes x = 0.75.
                        trackedPosition.x = 1f - float.Parse(parts[3]);
                    }
                    else if (parts[0] == "ROTATION")
                    {
                        yaw = float.Parse(parts[1]);
                        roll = float.Parse(parts[2]);
                        mag = float.Parse(parts[3]);
                        // This only marks a hit as pending; the hit is applied after
                        // HandleDeviceRead supplies a rotation and moves forceflag to 2.
                        forceflag = 1;
                    }
                    else if (parts[0] == "CONNECTTO")
                    {
                        UnityEngine.Debug.Log(receivedAllData);

                        // connects as a client to a host
                        client = new TcpClient();
                        // Dials the other player at the host and port in fields 1 and 2; field 3
                        // is the turn number used for chance and cflag.
                        client.Connect(parts[1], Int32.Parse(parts[2]));

                        

                        if (parts[3] == "1")
                        {
                            chance = true;
                        }
                        else
                        {
                            chance = false;
                        }
                        // Update acts only on cflag 0 or 1, so any other number leaves the ball
                        // where it is.
                        cflag = int.Parse(parts[3]);

                        // This local stream shadows the field and carries peer traffic, separate
                        // from the server connection.
                        NetworkStream stream = client.GetStream();

                        byte[] data = Encoding.ASCII.GetBytes("PLAYER");
                        UnityEngine.Debug.Log("Players connected");
                        // The receiving instance's DeviceThreadServer matches this tag and starts
                        // its own read/write pair, so both sides run the same handlers.
                        stream.Write(data, 0, data.Length);

                        // calls function to handle reads
                        Thread ReadClientThread = new Thread(() => HandleClientRead(stream));
                        Thread WriteClientThread = new Thread(() => HandleClientWrite(stream));

                        ReadClientThread.Start();
                        WriteClientThread.Start();

                    }
                    else if (parts[0] == "CHANCE")
                    {
                        UnityEngine.Debug.Log(parts[1]);
                        cflag = int.Parse(parts[1]);
                        if (parts[1] == "1")
                        {
                            chance = true;
                        }
                        else
                        {
                            chance = false;
                        }
                    }
                }
            }
        }
    }

    // reads all messages from the host
    private void HandleClientRead(NetworkStream stream)
    {
        try
        {
            // 52 bytes is one peer message. PLAYER is 7 + three 6-character values + 3 colons + 24
            // zeros, BALL is 5 + six 7-character values + 5 colons, and SCORE is padded to 52.
            // This holds while values stay below 100 and 1000 in magnitude respectively.
            byte[] buffer = new byte[52];
            UnityEngine.Debug.Log("I will read...");
            int bytesRead;
            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
            {

                string message = Encoding.ASCII.GetString(buffer, 0, bytesRead);

                if (message.Length > 0)
                {

                    string[] parts = message.Split(":");

                    if (parts[0] == "PLAYER")
                    {
                        nextplayer.x = float.Parse(parts[1]);
                        nextplayer.y = float.Parse(parts[2]);
                        nextplayer.z = float.Parse(parts[3]);

                    }
                    if(parts[0] == "BALL")
                    {
                        UnityEngine.Debug.Log(message);
                        brecvpos.x = float.Parse(parts[1]);
                        brecvpos.y = float.Parse(parts[2]);
                        brecvpos.z = float.Parse(parts[3]);

                        brecvvel.x = float.Parse(parts[4]);
                        brecvvel.y = float.Parse(parts[5]);
                        brecvvel.z = float.Parse(parts[6]);

                        // Leaves applying the data to Update on the main thread, which clears this
                        // flag afterwards.
                        ballReceived = 1;
                    }
                    if(parts[0] == "SCORE")
                    {
                        // The sender's opponentScore is this side's score.
                        myScore = int.Parse(parts[1]);
                    }
                }


            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("Error reading data from client: " + ex.Message);
        }
    }

    //write all messages to the host
    private void HandleClientWrite(NetworkStream stream)
    {
        // Publishing the stream as oplayer lets the main thread send ball, score and reset
        // messages on the same connection.
        oplayer = stream;
        opponentConnected = true;
        try
        {
            // Send movement data to the client
            UnityEngine.Debug.Log("I will send...");
            while (true)
            {
                // Sends only when trackedPosition has moved by at least 5% of the last sent
                // vector's length. From (0,0,7), z = 7.5 gives 0.5/7 ≈ 0.071 and sends, while z =
                // 7.3 gives ≈ 0.043 and does not. When both vectors are zero the ratio is NaN and
                // nothing is sent.
                if (Mathf.Abs((trackedPosition - currentplayersend).magnitude / currentplayersend.magnitude) >= 0.05f)
                {
                    currentplayersend = trackedPosition;
                    // x and z are negated because the receiver assigns these values straight to
                    // nextplayer; the 24 zeros pad the message to 52 bytes.
                    string playersend = "PLAYER:" +
                        (trackedPosition.x * -1).ToString("+00.00;-00.00;+00.00") + ":" +
                        trackedPosition.y.ToString("+00.00;-00.00;+00.00") + ":" +
                        (trackedPosition.z * -1).ToString("+00.00;-00.00;+00.00") + ":" +
                        "000000000000000000000000";
                    byte[] data = Encoding.ASCII.GetBytes(playersend);
                    lock (sendLock) stream.Write(data, 0, data.Length);
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Error writing data to client: " + e.Message);
        }
    }

    /// <summary>
    /// Reads device messages in 23-byte chunks. A ROTATION is taken only while a hit is pending,
    /// and CALORIE updates the value Update shows.
    /// </summary>
    private void HandleDeviceRead(NetworkStream stream)
    {
        try
        {
            byte[] buffer = new byte[23];
            int bytesRead;
            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                string message = Encoding.ASCII.GetString(buffer, 0, bytesRead);

                if (message.Length > 0)
                {

                    string[] parts = message.Split(":");

                    if (parts[0] == "ROTATION")
                    {
                        // Readings that arrive while no hit is pending are dropped, so yaw, roll
                        // and mag hold the reading that completes the hit.
                        if (forceflag == 1)
                        {
                            yaw = float.Parse(parts[1]);
                            roll = float.Parse(parts[2]);
                            mag = float.Parse(parts[3]);
                            forceflag = 2;
                        }
                    }
                    else if (parts[0] == "CALORIE")
                    {
                        UnityEngine.Debug.Log("Calories data :" + parts[1]);
                        calories = float.Parse(parts[1]);
                    }
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Error reading data from client: " + e.Message);
        }
    }

    private void HandleDeviceWrite(NetworkStream stream)
    {

    }

    /// <summary>
    /// Resets the ball, then counts a point for the opponent and sends the total: with
    /// opponentScore 7 the text is "SCORE:007:" padded with spaces to 52 bytes.
    /// </summary>
    private void giveOpponentScore(int i)
    {
        restart(i);
        opponentScore += 1;
        string oppscore = $"SCORE:{opponentScore:000}:";
        byte[] data = Encoding.ASCII.GetBytes(oppscore.PadRight(52, ' '));
        // oplayer is null until HandleClientWrite has run; in that case the score stays local.
        lock (sendLock) oplayer?.Write(data, 0, data.Length);
    }

    /// <summary>
    /// Puts the ball at rest 5 units up at z = -i × 45, so i = 1 gives z = -45 and i = -1 gives z =
    /// 45.
    /// </summary>
    private void restart(int i)
    {
        if (chance)
        {
            Ball.transform.position = new Vector3(0.0f, 5.0f, -i * 45.0f);
            Ball.velocity = new Vector3(0.0f, 0.0f, 0.0f);
        }
        else
        {
            Ball.transform.position = new Vector3(0.0f, 5.0f, -i * 45.0f);
            Ball.velocity = new Vector3(0.0f, 0.0f, 0.0f);
        }
    }

    /// <summary>
    /// Network threads only set fields; every change to transforms, the ball and the animator
    /// happens here on the main thread. Movement and hits sit under the !isPaused check, but the
    /// scoring checks at the end still run while paused.
    /// </summary>
    void Update()
    {
        TextCalories.text = "Calories=" + calories.ToString();
        // Check for the Escape key (27) to toggle pause
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            UnityEngine.Debug.Log("Escape");
            if (isPaused)
            {
                ResumeGame();
            }
            else
            {
                PauseGame();
            }
        }

        // if this is the client, set the ball position
        if (cflag == 0)
        {
            // cflag 0 puts the ball on the far side at z = 45 and cflag 1 on this side at z = -45;
            // resetting cflag to 2 stops this from repeating every frame.
            Ball.transform.position = new Vector3(0, 15, 45);
            Ball.velocity = new Vector3(0, 0, 0);
            Ball.AddForce(Physics.gravity, ForceMode.Acceleration);
            cflag = 2;
        }
        if (cflag == 1)
        {
            Ball.transform.position = new Vector3(0, 15, -45);
            Ball.velocity = new Vector3(0, 0, 0);
            Ball.AddForce(Physics.gravity, ForceMode.Acceleration);
            cflag = 2;
        }

        // Get the current animation state
        bool isMovingRight = animator.GetBool("isMovingRight");
        bool isMovingLeft = animator.GetBool("isMovingLeft");
        bool isMovingForward = animator.GetBool("isMovingForward");
        bool isMovingBackward = animator.GetBool("isMovingBackward");
        bool isHittingLeft = animator.GetBool("isHittingLeft");
        bool isHittingRight = animator.GetBool("isHittingRight");

        // Get keyboard input (A, D, W, S, O and P keys)
        bool movingleft = Input.GetKey("a");
        bool movingright = Input.GetKey("d");
        bool movingforward = Input.GetKey("w");
        bool movingbackward = Input.GetKey("s");
        // O drives isHittingRight and P drives isHittingLeft.
        bool hittingright = Input.GetKey("o");
        bool hittingleft = Input.GetKey("p");


        // Check movement and update animation state
        if (!isMovingRight && movingright)
        {
            // Started moving right
            animator.SetBool("isMovingRight", true);
            
        }
        else if (isMovingRight && !movingright)
        {
            // Stopped moving right
            animator.SetBool("isMovingRight", false);
        }

        // Each key follows one pattern: the animator bool is written only when it differs from the
        // key's held state.
        if (!isMovingLeft && movingleft)
        {
            // Started moving left
            animator.SetBool("isMovingLeft", true);
            
        }
        else if (isMovingLeft && !movingleft)
        {
            // Stopped moving left
            animator.SetBool("isMovingLeft", false);
        }


        if (!isMovingForward && movingforward)
        {
            // Started moving forward
            animator.SetBool("isMovingForward", true);
            
        }
        else if (isMovingForward && !movingforward)
        {
            // Stopped moving forward
            animator.SetBool("isMovingForward", false);
        }

        if (!isMovingBackward && movingbackward)
        {
            // Started moving backward
            animator.SetBool("isMovingBackward", true);
            
        }
        else if (isMovingBackward && !movingbackward)
        {
            // Stopped moving backward
            animator.SetBool("isMovingBackward", false);
        }


        if (!isHittingLeft && hittingleft)
        {
            // Started hitting left
            animator.SetBool("isHittingLeft", true);
           
        }
        else if (isHittingLeft && !hittingleft)
        {
            // Stopped hitting left
            animator.SetBool("isHittingLeft", false);
        }


        if (!isHittingRight && hittingright)
        {
            // Started hitting right
            animator.SetBool("isHittingRight", true);
            
        }
        else if (isHittingRight && !hittingright)
        {
            // Stopped hitting right
            animator.SetBool("isHittingRight", false);
        }

        if (!isPaused)
        {
            // Captured before anything moves the ball this frame; a hit sends this pre-hit
            // position to the peer.
            bpos = Ball.transform.position;
            bvel = Ball.velocity;

            // move towards next position (move=1)
            float interpolationFactor = elapsedTime / moveTime;
            // Lerp from the current position with a factor that grows over moveTime, so the player
            // closes in faster as the cycle runs. At factor 0.5 half of the remaining gap is
            // covered in that frame, and at 0 nothing moves.
            transform.position = Vector3.Lerp(this.transform.position, trackedPosition, interpolationFactor);
            player2.transform.position = Vector3.Lerp(player2.transform.position, nextplayer, interpolationFactor);

            // apply force of opp players
            if (ballReceived == 1)
            {
                // The received position is blended in with the same factor, and brecvvel, the
                // sender's hit force, is applied as an impulse.
                Ball.position = Vector3.Lerp(Ball.position, brecvpos, interpolationFactor);
                Ball.AddForce(brecvvel, ForceMode.Impulse);
                ballReceived = 0;
            }

            // If there's been less than a second, update the timer.
            // Otherwise, if we go back to towards trackedPosition again.
            elapsedTime += Time.deltaTime;
            // Once the factor reaches 1 the timer restarts from 0.
            if (interpolationFactor >= 1.0f)
            {
                elapsedTime = 0.0f;
            }
            dist1 = transform.position - Ball.transform.position;
            p1 = dist1.magnitude;

            prev = next;
            next = ballpos;

            angv = next - prev;
            // A hit becomes pending when the ball is on this side (z < 0), within 5 units of the
            // player, and no hit is already in progress.
            if (Ball.transform.position.z < 0 && p1 < 5 && forceflag == 0)
            {
                forceflag = 1;
            }

            // if facing ball hit
            if (forceflag == 2)
            {
                // face hitter to ball
                if ((this.transform.position.x - Ball.transform.position.x) > 0)
                {
                    animator.SetBool("isHittingLeft", true);
                }
                if ((this.transform.position.x - Ball.transform.position.x) < 0)
                {
                    animator.SetBool("isHittingRight", true);
                }
                if ((this.transform.position.x - Ball.transform.position.x) == 0)
                {
                    animator.SetBool("isHittingRight", false);
                    animator.SetBool("isHittingLeft", false);
                }

                forceflag = 0;
                // The direction comes from the device angles. With roll 0 and yaw 180 the rotation
                // is identity and the direction is (0, 0, 1); mag 2 then gives sForce (0, 0, 50).
                Vector3 directionvector = Quaternion.Euler(-roll, yaw - 180, 0f) * Vector3.forward;
                if (chance)
                {
                    Ball.AddForce(directionvector * mag * 25, ForceMode.Impulse);
                }
                sForce = directionvector * (mag) * 25;
                // Exactly one impulse is applied per hit: the plain one above when chance is
                // already true, or here, after stopping the ball, five times sForce, which also
                // sets chance.
                if (!chance)
                {
                    Ball.velocity = new Vector3(0, 0, 0);
                    Ball.AddForce(sForce*5, ForceMode.Impulse);
                    chance = true;
                }
                UnityEngine.Debug.Log("ball force : " + sForce.x.ToString() + " " + sForce.y.ToString() + " " + sForce.z.ToString());
                // Position and force are sent with x and z negated, matching how PLAYER messages
                // are mirrored.
                string playersend = "BALL:" +
                        (bpos.x * -1).ToString("+000.00;-000.00;+000.00") + ":" +
                        bpos.y.ToString("+000.00;-000.00;+000.00") + ":" +
                        (bpos.z * -1).ToString("+000.00;-000.00;+000.00") + ":" +
                        (sForce.x * -1).ToString("+000.00;-000.00;+000.00") + ":" +
                        sForce.y.ToString("+000.00;-000.00;+000.00") + ":" +
                        (sForce.z * -1).ToString("+000.00;-000.00;+000.00");
                byte[] data = Encoding.ASCII.GetBytes(playersend);
                if (chance)
                {
                    lock (sendLock) oplayer?.Write(data, 0, data.Length);
                }
                roll = 0;
                yaw = 0;
                mag = 0;
            }
            else
            {
                // (move=0)
                bforce = 1;

                animator.SetBool("isHittingLeft", false);
                animator.SetBool("isHittingRight", false);

                // Move animations use a 1% band. With pnow.x = 10 and pnext.x = 9.8, 9.8 < 9.9
                // sets isMovingLeft, and 10 < 9.898 fails, so isMovingRight is cleared.
                if (pnext.x < pnow.x*0.99)
                {
                    animator.SetBool("isMovingLeft", true);
                }
                else
                {
                    animator.SetBool("isMovingLeft", false);
                }

                if (pnow.x < pnext.x*1.01)
                {
                    animator.SetBool("isMovingRight", true);
                }
                else
                {
                    animator.SetBool("isMovingRight", false);
                }





            }

        }
        // Second Escape check in the same frame. It puts the ball at rest at z = -45 and tells the
        // peer; the z of 45 in the message is the negated local value, as in other BALL messages.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            brecvpos = new Vector3(0, 15, 45);
            Ball.transform.position = new Vector3(0, 15, -45);
            Ball.velocity = new Vector3(0, 0, 0);
            Ball.AddForce(Physics.gravity, ForceMode.Acceleration);

            byte[] data = Encoding.ASCII.GetBytes("BALL:" +
                        (0f).ToString("+000.00;-000.00") + ":" +
                        (15f).ToString("+000.00;-000.00") + ":" +
                        (45f).ToString("+000.00;-000.00") + ":" +
                        (0f).ToString("+000.00;-000.00") + ":" +
                        (0f).ToString("+000.00;-000.00") + ":" +
                        (0f).ToString("+000.00;-000.00"));
            lock (sendLock) oplayer?.Write(data, 0, data.Length);

            bforce = 1;
            forceflag = 0;
            // isPaused was already toggled by PauseGame or ResumeGame earlier in this frame, so
            // this applies the new state's time scale and background colour.
            if (isPaused)
            {
                Time.timeScale = 0f;
                Camera.main.backgroundColor = dullColor;
            }
            else
            {
                Time.timeScale = 1f;
                Camera.main.backgroundColor = Color.white;
            }
        }

        // if won by the opponent player due to mistake
        if (!chance)
        {
            // Tests run in order and the first match scores; the net box is |x| ≤ 17, 0 ≤ y ≤ 5,
            // |z| ≤ 0.3. giveOpponentScore(1) moves the ball to (0, 5, -45), outside every zone
            // here, so one fault counts once.
            if (Ball.position.x >= -17 && Ball.position.x <= 17 && Ball.position.y >= 0 && Ball.position.y <= 5 && Ball.position.z >= -0.3 && Ball.position.z <= 0.3)
            {
                UnityEngine.Debug.Log("NET HIT");
                giveOpponentScore(1);
            }
            else if (Ball.position.y <= 0.5 && Ball.position.z <= 36 && Ball.position.z > -40)
            {
                UnityEngine.Debug.Log("Opponent GROUND HIT ");
                giveOpponentScore(1);
            }
            else if (Ball.position.z <= 20 && Ball.position.z >= 0 && Ball.position.y <= .5)
            {
                UnityEngine.Debug.Log("Your GROUND HIT lol");
                giveOpponentScore(1);
            }
            else if (Ball.position.y >= 50)
            {
                UnityEngine.Debug.Log("CEIL HIT ");
                giveOpponentScore(1);
            }
            else if (Ball.position.x <= -16 || Ball.position.x >= 16)
            {
                UnityEngine.Debug.Log("LEFT OR RIGHT BOUNDARY HIT ");
                giveOpponentScore(1);
            }
        }
        else
        {
            // giveOpponentScore(-1) moves the ball to z = 45, clear of both tests, so the same
            // fall is not counted again on the next frame.
            if (Ball.position.z <= -36 && Ball.position.y <= 0.5)
            {
                UnityEngine.Debug.Log("BALL FELL AFTER IMG LINE ");
                giveOpponentScore(-1);
            }
            else if (Ball.position.z <= -45)
            {
                UnityEngine.Debug.Log("BALL CROSSED BACK LINE ");
                giveOpponentScore(-1);
            }
        }

    }

    public void ResumeGame()
    {
        // Resume the game by setting the time scale back to normal

        pauseMenu.SetActive(false);
        // With timeScale back at 1, Time.deltaTime advances again and the interpolation timer in
        // Update resumes.
        Time.timeScale = 1f;
        isPaused = false;
        UnityEngine.Debug.Log("Resumed");
        // You can also perform other actions here when the game is resumed.
    }
    public void PauseGame()
    {
        pauseMenu.SetActive(true);
        // With timeScale 0, Time.deltaTime is 0, so elapsedTime stops advancing as well as the
        // isPaused block being skipped.
        Time.timeScale = 0f;
        isPaused = true;
        UnityEngine.Debug.Log("Paused");
        // You can also perform other actions here when the game is paused.
    }

    public void ExitGame()
    {
        UnityEngine.Debug.Log("Quit!");
        Application.Quit();
    }

    public void MainMenu()
    {
        // Normal time is restored before loading scene 0 so that scene does not start frozen.
        Time.timeScale = 1f;
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Null-conditional calls let cleanup run even if Start stopped before creating every object.
    /// </summary>
    void OnDestroy()
    {
        // Clean up any resources used for connecting to Host GUI/API server when the script is destroyed.
        client?.Close();
        broadcastClient?.Close();
        DeviceServer?.Stop();
        thread?.Abort();
        broadcastThread?.Abort();
        connectThread?.Abort();
    }
}
