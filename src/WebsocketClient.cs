/*
 * Wraps a BestHTTP WebSocket that opens as soon as the object is constructed, sends commands as
 * small binary frames and logs whatever arrives. GetBytes builds each outgoing frame as one
 * command-code byte followed by the command struct's marshalled bytes. Incoming binary frames go
 * to FromBytes, which switches on the first byte and unpacks the rest into a struct. The owner
 * must call Update every frame, and it sends the init, jump and finish commands on the i, j and f
 * keys.
 */
using BestHTTP.WebSocket;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class WebsocketClient
{
    WebSocket _webSocket;

    public WebsocketClient()
    {
        var url = new Uri("ws://10.105.183.220/jumping");
        this._webSocket = new WebSocket(url);
        this._webSocket.OnOpen += OnWebSocketOpen;
        this._webSocket.OnMessage += OnMessageReceived;
        this._webSocket.OnBinary += OnBinaryMessageReceived;
        this._webSocket.OnClosed += OnWebSocketClosed;
        this._webSocket.OnError += OnError;

        // Added before Open, which sends the handshake request carrying this header.
        this._webSocket.InternalRequest.AddHeader("reqToken", "token1");

        _webSocket.Open();
    }


    /// <summary>
    /// Both data bytes default to 0, so the frame sent is [1, 0, 0].
    /// </summary>
    public void Match()
    {
        byte[] data = GetBytes(new MatchJumpingCommand());
        Debug.Log("send!! m");
        _webSocket.Send(data);
    }

    /// <summary>
    /// Not a MonoBehaviour, so the owner calls this every frame.
    /// </summary>
    public void Update()
    {
        if (Input.GetKeyDown("i"))
        {
            byte[] data = GetBytes(new InitCompleteCommand());
            Debug.Log("send!! i");
            _webSocket.Send(data);
        }

        // Sends the frame [3, 1, 9].
        if (Input.GetKeyDown("j"))
        {
            // jumpCommand
            byte[] data = GetBytes(new JumpCommand { data1 = 1, data2 = 9 });
            Debug.Log("send!! j");
            _webSocket.Send(data);
        }

        // Sends the frame [4, 1, 9].
        if (Input.GetKeyDown("f"))
        {
            byte[] data = GetBytes(new FinishCommand { data1 = 1, data2 = 9 });
            Debug.Log("send!! f");
            _webSocket.Send(data);
        }
    }
    

    /// <summary>
    /// The struct arrives boxed through the interface, and Marshal.SizeOf gives its packed size. A
    /// JumpCommand therefore yields 1 + 2 = 3 bytes, and an InitCompleteCommand 1 + 1 = 2 bytes.
    /// </summary>
    public static byte[] GetBytes(IJumpingCommand command)
    {
        var size = Marshal.SizeOf(command);
        Debug.Log(command.ToString() +  " size : " + size);
        byte[] rawDatas = new byte[size + 1];

        rawDatas[0] = command.getCommand();

        // StructureToPtr writes the struct into an unmanaged scratch buffer, Copy moves those
        // bytes in after the code byte at offset 1, and the buffer is then freed.
        IntPtr ptr = Marshal.AllocHGlobal(size);
        Marshal.StructureToPtr(command, ptr, true);
        Marshal.Copy(ptr, rawDatas, 1, size);
        Marshal.FreeHGlobal(ptr);

        return rawDatas;
    }


    /// <summary>
    /// Code 1 unpacks InitData and logs its fields; code 2 and any other code are ignored. An empty
    /// buffer throws on buffer[0].
    /// </summary>
    public static void FromBytes(byte[] buffer)
    {
        switch (buffer[0])
        {
            case 1:
                var d = FromBytes<InitData>(buffer, new InitData());
                Debug.Log("initData aa : " + d.aa);
                Debug.Log("initData a : " + d.a);
                Debug.Log("initData b : " + d.b);
        
                break;
            case 2:
                break;
        }
    }

    /// <summary>
    /// The passed value only supplies the type. SizeOf(T) bytes are copied from offset 1 into
    /// unmanaged memory and read back as T, so the buffer needs at least 1 + SizeOf(T) bytes, or
    /// Marshal.Copy throws.
    /// </summary>
    public static T FromBytes<T>(byte[] buffer, T a) where T : new()
    {
        T obj = a;
        var objsize = Marshal.SizeOf(obj);
        var size = Marshal.SizeOf(a);
        Debug.Log("buffer size : " + buffer.Length);
        Debug.Log("struct size : " + objsize);
        Debug.Log("struct size : " + size);

        IntPtr ptr = Marshal.AllocHGlobal(objsize);
        Marshal.Copy(buffer, 1, ptr, objsize);
        obj = (T) Marshal.PtrToStructure(ptr, obj.GetType());
        Marshal.FreeHGlobal(ptr);
        return obj;
    }


    #region websocket

    /// <summary>
    /// Called when the web socket is open, and we are ready to send and receive data
    /// </summary>
    void OnWebSocketOpen(WebSocket webSocket)
    {
        Debug.Log("WebSocket Open!");
    }

    /// <summary>
    /// Called when we received a text message from the server
    /// </summary>
    void OnMessageReceived(WebSocket webSocket, string message)
    {
        Debug.Log("Text Message received from server: " + message);
    }

    /// <summary>
    /// Called when we received a binary message from the server
    /// </summary>
    void OnBinaryMessageReceived(WebSocket webSocket, byte[] message)
    {
        Debug.Log("Binary Message received from server. Length: " + message.Length);
        FromBytes(message);
    }


    /// <summary>
    /// Called when the web socket closed
    /// </summary>
    void OnWebSocketClosed(WebSocket webSocket, UInt16 code, string message)
    {
        Debug.Log("websocket close!! code : " + code + " ,message : " + message);
    }


    /// <summary>
    /// Called when an error occured on client side
    /// </summary>
    void OnError(WebSocket ws, Exception ex)
    {
        // The exception message is preferred; the server's status and message are used only when
        // no exception is given.
        string errorMsg = string.Empty;
        if (ws.InternalRequest.Response != null)
            errorMsg = string.Format("Status Code from Server: {0} and Message: {1}",
                ws.InternalRequest.Response.StatusCode, ws.InternalRequest.Response.Message);

        Debug.Log("An error occured: " + (ex != null ? ex.Message : ("Unknown: " + errorMsg)));
    }

    #endregion
}

/// <summary>
/// Default sequential layout aligns the int to 4, so aa is followed by three padding bytes and the
/// struct marshals to 12 bytes; an incoming frame needs 13 bytes including the code.
/// </summary>
public struct InitData
{
    public byte aa;
    public int a;

    public float b;
}
