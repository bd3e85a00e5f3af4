// The server the Mac connects to. Its protocol runs over TCP; every message is a byte naming it,
// then its fields as BinaryWriter writes them (int32 and int64 little-endian, strings as a length
// followed by UTF-8).
//
//   Mac -> PC  Hello(int version)            first message of every connection
//   PC -> Mac  Hello(int version)            the server's answer; on a mismatch it closes
//   Mac -> PC  Passcode(string passcode, string macId)          a Mac asking to pair
//   Mac -> PC  Reconnect(string macId, int entriesReceived)     a trusted Mac back after a drop
//   PC -> Mac  Trusted                       the user accepted the passcode
//   PC -> Mac  Components(int n, n x (int id, string name, long size))   once the profile is ready
//   Mac -> PC  Start(int n, n x int id)      the components the Mac picked
//   PC -> Mac  File(int componentId, string relativePath, long length, length bytes)
//              one entry per picked file, '/' between folders; length -1 for a file not readable
//   PC -> Mac  Done(int entries)             every entry has been sent
//   Mac -> PC  Confirm                       the Mac has everything
//   Mac -> PC  Cancel                        the Mac gave up the copy
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PritaVo.Core.Resources;

namespace PritaVo.Core.AutoLoader;

public class AutoLoaderServer
{
    public const int ProtocolVersion = 1;

    private const byte HelloMessage = 1, PasscodeMessage = 2, ReconnectMessage = 3, TrustedMessage = 4, ComponentsMessage = 5,
        StartMessage = 6, FileMessage = 7, DoneMessage = 8, ConfirmMessage = 9, CancelMessage = 10;

    public delegate void AutoLoaderPasscodeHandler(object sender, string passcode);
    public event AutoLoaderPasscodeHandler AutoLoaderPasscodeEvent;
    public delegate void AutoLoaderUnknownDeviceHandler(object sender);
    public event AutoLoaderUnknownDeviceHandler AutoLoaderUnknownDeviceEvent;
    public delegate void AutoLoaderVersionMismatchHandler(object sender);
    public event AutoLoaderVersionMismatchHandler AutoLoaderVersionMismatchEvent;
    public delegate void AutoLoaderLostUnauthenticatedClientHandler(object sender);
    public event AutoLoaderLostUnauthenticatedClientHandler AutoLoaderLostUnauthenticatedClientEvent;
    public delegate void AutoLoaderReconnectingHandler(object sender);
    public event AutoLoaderReconnectingHandler AutoLoaderReconnectingEvent;
    public delegate void AutoLoaderReconnectedHandler(object sender);
    public event AutoLoaderReconnectedHandler AutoLoaderReconnectedEvent;
    public delegate void AutoLoaderStatusUpdateHandler(object sender, Dictionary<string, object> status);
    public event AutoLoaderStatusUpdateHandler AutoLoaderStatusUpdateEvent;
    public delegate void AutoLoaderFatalErrorHandler(object sender, Exception e);
    public event AutoLoaderFatalErrorHandler AutoLoaderFatalErrorEvent;

    private class FileEntry
    {
        public int ComponentId;
        public string Path;
        public string RelativePath;
        public long Length;
    }

    private readonly int _port;
    private readonly TimeSpan _reconnectWait;
    private readonly object _lock = new object();
    private readonly ManualResetEvent _reconnected = new ManualResetEvent(false);
    private TcpListener _listener;
    private bool _running;

    // The Mac connection in use; its writer is locked while a message is written to it.
    private TcpClient _connection;
    private BinaryWriter _writer;
    private string _pendingPasscode, _pendingMacId, _trustedMacId;
    private bool _started, _ended, _waitingForReconnect;
    private List<FileEntry> _files;
    private int _nextFile;
    private long _bytesSent, _bytesPicked;
    private readonly List<string> _unreadable = new List<string>();
    private Stopwatch _copyClock;

    public AutoLoaderServer()
    {
        _port = int.Parse(ConfigurationManager.AppSettings["AutoLoaderPort"]);
        _reconnectWait = TimeSpan.FromSeconds(double.Parse(ConfigurationManager.AppSettings["AutoLoaderReconnectSeconds"],
            System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>True once the user has trusted a Mac.</summary>
    public bool HasEverBeenConnected { get; private set; }

    public void Start()
    {
        lock (_lock)
        {
            if (_running)
                return;
            var listener = new TcpListener(IPAddress.Any, _port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            _listener = listener;
            _running = true;
            new Thread(() => AcceptConnections(listener)) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// Closes the listener and the Mac's connection and forgets the session; Start listens afresh.
    /// </summary>
    public void Stop()
    {
        lock (_lock)
        {
            _running = false;
            _listener?.Stop();
            _listener = null;
            _connection?.Close();
            _connection = null;
            _writer = null;
            _pendingPasscode = _pendingMacId = _trustedMacId = null;
            _started = _ended = _waitingForReconnect = false;
            _files = null;
            _unreadable.Clear();
            _reconnected.Set();
        }
    }

    /// <summary>Trusts the Mac that sent this passcode and tells it so.</summary>
    public void UserAcceptedPasscode(string passcode)
    {
        BinaryWriter writer;
        lock (_lock)
        {
            if (_writer == null || passcode != _pendingPasscode)
                return;
            _trustedMacId = _pendingMacId;
            HasEverBeenConnected = true;
            writer = _writer;
        }
        if (Send(writer, w => w.Write(TrustedMessage)))
            SendComponentsWhenReady(writer);
    }

    /// <summary>Waits until what is being written to the Mac is written.</summary>
    public void WaitForPendingWrites()
    {
        var writer = _writer;
        if (writer != null)
            Send(writer, w => { });
    }

    private void AcceptConnections(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return;
            }
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    private void Serve(TcpClient client)
    {
        try
        {
            var reader = new BinaryReader(client.GetStream());
            var writer = new BinaryWriter(client.GetStream());
            if (reader.ReadByte() != HelloMessage)
                return;
            var version = reader.ReadInt32();
            Send(writer, w => { w.Write(HelloMessage); w.Write(ProtocolVersion); });
            if (version > ProtocolVersion)
            {
                AutoLoaderUnknownDeviceEvent?.Invoke(this);
                return;
            }
            if (version < ProtocolVersion)
            {
                AutoLoaderVersionMismatchEvent?.Invoke(this);
                return;
            }

            var kind = reader.ReadByte();
            if (kind == PasscodeMessage)
            {
                var passcode = reader.ReadString();
                var macId = reader.ReadString();
                lock (_lock)
                {
                    if (!_running)
                        return;
                    _connection = client;
                    _writer = writer;
                    _pendingPasscode = passcode;
                    _pendingMacId = macId;
                }
                AutoLoaderPasscodeEvent?.Invoke(this, passcode);
            }
            else if (kind == ReconnectMessage)
            {
                var macId = reader.ReadString();
                var entriesReceived = reader.ReadInt32();
                bool started;
                lock (_lock)
                {
                    if (macId != _trustedMacId)
                        return;
                    // The Mac may be back before its old connection is seen to drop: close that
                    // one and wait until the drop has been handled.
                    _connection?.Close();
                    while (!_waitingForReconnect)
                    {
                        if (!Monitor.Wait(_lock, _reconnectWait) || macId != _trustedMacId)
                            return;
                    }
                    _connection = client;
                    _writer = writer;
                    _waitingForReconnect = false;
                    started = _started;
                    if (started)
                    {
                        _nextFile = entriesReceived;
                        _bytesSent = _files.Take(entriesReceived).Sum(entry => entry.Length);
                    }
                    _reconnected.Set();
                }
                AutoLoaderReconnectedEvent?.Invoke(this);
                if (started)
                    new Thread(() => SendFiles(writer)) { IsBackground = true }.Start();
                else
                    SendComponentsWhenReady(writer);
            }
            else
            {
                return;
            }
            ReadFromMac(reader, writer);
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
        }
        finally
        {
            client.Close();
            ConnectionClosed(client);
        }
    }

    private void ReadFromMac(BinaryReader reader, BinaryWriter writer)
    {
        while (true)
        {
            var kind = reader.ReadByte();
            if (kind == StartMessage)
            {
                var ids = new int[reader.ReadInt32()];
                for (var i = 0; i < ids.Length; i++)
                    ids[i] = reader.ReadInt32();
                var files = ListFiles(ids);
                lock (_lock)
                {
                    _files = files;
                    _nextFile = 0;
                    _bytesSent = 0;
                    _bytesPicked = files.Sum(entry => entry.Length);
                    _started = true;
                    _copyClock = Stopwatch.StartNew();
                }
                AutoLoaderStatusUpdateEvent?.Invoke(this, new Dictionary<string, object> { { "started", true } });
                new Thread(() => SendFiles(writer)) { IsBackground = true }.Start();
            }
            else if (kind == ConfirmMessage || kind == CancelMessage)
            {
                var status = new Dictionary<string, object> { { kind == ConfirmMessage ? "finished" : "cancelled", true } };
                lock (_lock)
                {
                    _ended = true;
                    if (kind == ConfirmMessage && _unreadable.Count > 0)
                        status["error"] = string.Format(Localizable.FILES_NOT_COPIED, string.Join(", ", _unreadable));
                }
                AutoLoaderStatusUpdateEvent?.Invoke(this, status);
                return;
            }
        }
    }

    /// <summary>
    /// A Mac that leaves before it is trusted is lost; a trusted one gets the reconnect wait to come back.
    /// </summary>
    private void ConnectionClosed(TcpClient client)
    {
        bool trusted;
        lock (_lock)
        {
            if (client != _connection)
                return;
            _connection = null;
            _writer = null;
            if (!_running || _ended)
                return;
            trusted = _trustedMacId != null;
            _waitingForReconnect = trusted;
            _reconnected.Reset();
            Monitor.PulseAll(_lock);
        }
        if (!trusted)
        {
            AutoLoaderLostUnauthenticatedClientEvent?.Invoke(this);
            return;
        }
        AutoLoaderReconnectingEvent?.Invoke(this);
        if (_reconnected.WaitOne(_reconnectWait))
            return;
        lock (_lock)
        {
            if (!_waitingForReconnect)
                return;
            _waitingForReconnect = false;
            _ended = true;
        }
        AutoLoaderFatalErrorEvent?.Invoke(this, new TimeoutException("The Mac did not reconnect in time."));
    }

    private void SendComponentsWhenReady(BinaryWriter writer)
    {
        new Thread(() =>
        {
            SystemProfiler.ProfileComplete.WaitOne();
            var components = SystemProfiler.GetCurrentProfile().Components;
            Send(writer, w =>
            {
                w.Write(ComponentsMessage);
                w.Write(components.Count);
                foreach (var component in components)
                {
                    w.Write(component.Id);
                    w.Write(component.Name());
                    w.Write(component.Size);
                }
            });
        }) { IsBackground = true }.Start();
    }

    private static List<FileEntry> ListFiles(int[] ids)
    {
        var files = new List<FileEntry>();
        var profile = SystemProfiler.GetCurrentProfile();
        foreach (var component in ids.Select(profile.ComponentWithID).Where(component => component != null))
        {
            var parent = Path.GetDirectoryName(component.Folder);
            foreach (var file in new DirectoryInfo(component.Folder).EnumerateFiles("*", SearchOption.AllDirectories))
            {
                files.Add(new FileEntry
                {
                    ComponentId = component.Id,
                    Path = file.FullName,
                    RelativePath = file.FullName.Substring(parent.Length + 1).Replace('\\', '/'),
                    Length = file.Length,
                });
            }
        }
        return files;
    }

    /// <summary>
    /// Sends the picked files from the next one on, as long as this writer's connection is the Mac's.
    /// </summary>
    private void SendFiles(BinaryWriter writer)
    {
        int count;
        while (true)
        {
            FileEntry entry;
            lock (_lock)
            {
                if (writer != _writer || _ended)
                    return;
                count = _files.Count;
                if (_nextFile == count)
                    break;
                entry = _files[_nextFile];
            }

            FileStream stream = null;
            try
            {
                stream = File.OpenRead(entry.Path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                lock (_lock)
                    _unreadable.Add(entry.RelativePath);
            }
            using (stream)
            {
                if (!Send(writer, w =>
                    {
                        w.Write(FileMessage);
                        w.Write(entry.ComponentId);
                        w.Write(entry.RelativePath);
                        w.Write(stream == null ? -1L : stream.Length);
                        stream?.CopyTo(w.BaseStream);
                    }))
                    return;
            }

            Dictionary<string, object> status;
            lock (_lock)
            {
                if (writer != _writer)
                    return;
                _nextFile++;
                _bytesSent += entry.Length;
                status = ProgressStatus(entry.ComponentId);
            }
            AutoLoaderStatusUpdateEvent?.Invoke(this, status);
        }
        Send(writer, w => { w.Write(DoneMessage); w.Write(count); });
    }

    private Dictionary<string, object> ProgressStatus(int componentId)
    {
        var percent = _bytesPicked == 0 ? 100.0 : 100.0 * _bytesSent / _bytesPicked;
        var bytesPerSecond = _bytesSent / Math.Max(_copyClock.Elapsed.TotalSeconds, 0.001);
        var minutes = bytesPerSecond <= 0 ? 0 : (long)Math.Ceiling((_bytesPicked - _bytesSent) / bytesPerSecond / 60);
        return new Dictionary<string, object>
        {
            { "percentComplete", percent },
            { "statusKey", "COPYING_X" },
            { "arguments", new object[] { (long)componentId } },
            { "minutesRemaining", minutes },
        };
    }

    /// <summary>
    /// Writes one message while holding the writer; false when the connection is gone.
    /// </summary>
    private static bool Send(BinaryWriter writer, Action<BinaryWriter> write)
    {
        try
        {
            lock (writer)
            {
                write(writer);
                writer.Flush();
            }
            return true;
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
            return false;
        }
    }
}
