// Stand-in for the Mac, a host this machine lacks: a console program that plays the Mac against the
// AutoLoaderServer, speaking the protocol described at the top of AutoLoaderServer.cs.
//
//   MacPeer <host> <port> <output folder> [--protocol N] [--leave-before-trust] [--cancel]
//           [--drop-after N [--stay-away]]
//
// It prints and sends a passcode, waits to be trusted, prints the components, picks them all and
// writes the files it receives under the output folder, keeping their relative paths, then confirms.
// The options take the server's other branches: another protocol version, leaving before being
// trusted, cancelling during the copy once the first file is received, and dropping the connection
// once after N files, coming back at once or (--stay-away) not at all.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace MacPeer
{
    public static class Program
    {
        private const byte HelloMessage = 1, PasscodeMessage = 2, ReconnectMessage = 3, TrustedMessage = 4, ComponentsMessage = 5,
            StartMessage = 6, FileMessage = 7, DoneMessage = 8, ConfirmMessage = 9, CancelMessage = 10;

        public static int Main(string[] args)
        {
            var host = args[0];
            var port = int.Parse(args[1]);
            var output = args[2];
            var options = args.Skip(3).ToList();
            var version = Option(options, "--protocol", 1);
            var dropAfter = Option(options, "--drop-after", -1);
            var macId = Guid.NewGuid().ToString();
            var passcode = new Random().Next(10000).ToString("D4");

            var client = Connect(host, port, version, out var reader, out var writer, out var serverVersion);
            if (serverVersion != version)
            {
                Console.WriteLine($"The PC speaks protocol {serverVersion}, this Mac {version}.");
                return 2;
            }
            writer.Write(PasscodeMessage);
            writer.Write(passcode);
            writer.Write(macId);
            Console.WriteLine("Passcode: " + passcode);
            if (options.Contains("--leave-before-trust"))
            {
                client.Close();
                return 0;
            }

            Expect(reader, TrustedMessage);
            Console.WriteLine("Trusted by the PC.");
            Expect(reader, ComponentsMessage);
            var ids = new List<int>();
            for (var count = reader.ReadInt32(); count > 0; count--)
            {
                ids.Add(reader.ReadInt32());
                Console.WriteLine($"Component {ids.Last()}: {reader.ReadString()}, {reader.ReadInt64()} bytes");
            }
            writer.Write(StartMessage);
            writer.Write(ids.Count);
            ids.ForEach(writer.Write);

            var received = 0;
            while (true)
            {
                var kind = reader.ReadByte();
                if (kind == DoneMessage)
                {
                    reader.ReadInt32();
                    writer.Write(ConfirmMessage);
                    Console.WriteLine($"Received {received} files.");
                    client.Close();
                    return 0;
                }
                if (kind != FileMessage)
                    throw new InvalidDataException("Unexpected message " + kind);
                reader.ReadInt32();
                var relativePath = reader.ReadString();
                var length = reader.ReadInt64();
                if (length >= 0)
                {
                    var path = Path.Combine(output, relativePath.Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, reader.ReadBytes((int)length));
                }
                received++;
                if (options.Contains("--cancel"))
                {
                    writer.Write(CancelMessage);
                    Console.WriteLine($"Cancelled after {received} files.");
                    // Reads on until the PC closes the connection, so the Cancel is not lost to a reset.
                    try
                    {
                        client.GetStream().CopyTo(Stream.Null);
                    }
                    catch (IOException)
                    {
                    }
                    client.Close();
                    return 0;
                }
                if (received == dropAfter)
                {
                    client.Close();
                    Console.WriteLine($"Dropped the connection after {received} files.");
                    if (options.Contains("--stay-away"))
                        return 0;
                    client = Connect(host, port, version, out reader, out writer, out _);
                    writer.Write(ReconnectMessage);
                    writer.Write(macId);
                    writer.Write(received);
                    Console.WriteLine("Reconnected.");
                }
            }
        }

        private static TcpClient Connect(string host, int port, int version,
            out BinaryReader reader, out BinaryWriter writer, out int serverVersion)
        {
            var client = new TcpClient(host, port);
            reader = new BinaryReader(client.GetStream());
            writer = new BinaryWriter(client.GetStream());
            writer.Write(HelloMessage);
            writer.Write(version);
            Expect(reader, HelloMessage);
            serverVersion = reader.ReadInt32();
            return client;
        }

        private static void Expect(BinaryReader reader, byte kind)
        {
            var got = reader.ReadByte();
            if (got != kind)
                throw new InvalidDataException($"Expected message {kind}, got {got}");
        }

        private static int Option(List<string> options, string name, int otherwise)
        {
            var index = options.IndexOf(name);
            return index < 0 ? otherwise : int.Parse(options[index + 1]);
        }
    }
}
