// Stand-in for the update server that UPDATE talks to, for running UPDATE on this machine; it is
// not the real service. It listens on 127.0.0.1:6567 and serves the setup packages in the folder
// named on its command line, one file per version, named APPLICATION_VERSION.msi. Every message is
// a 1024-byte frame whose first four bytes add up to the length of the UTF-8 text after them,
// that text in the protocol's own encoding. Each frame goes out in two parts, as a network may
// deliver it. What it reads is written to its output.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    static class Program
    {
        static readonly Random random = new Random();

        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 6567);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:6567, packages in " + args[0]);
            while (true)
            {
                using (Socket client = listener.AcceptSocket())
                {
                    try
                    {
                        Serve(client, args[0]);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("error: " + ex.Message);
                    }
                }
            }
        }

        static void Serve(Socket client, string folder)
        {
            Console.WriteLine("request: " + Receive(client));
            Send(client, "id");
            Console.WriteLine("id: " + Receive(client));
            // Any id and password pass: sign-in is not rebuilt here.
            Send(client, "password");
            Receive(client);
            Send(client, "[Equipment Application]");
            string application = Receive(client);
            Console.WriteLine("application: " + application);

            string package = null, version = "";
            foreach (string file in Directory.GetFiles(folder, application + "_*.msi"))
            {
                string name = Path.GetFileNameWithoutExtension(file).Substring(application.Length + 1);
                if (version == "" || Convert.ToDouble(name) > Convert.ToDouble(version))
                {
                    package = file;
                    version = name;
                }
            }
            Send(client, version);
            if (package == null)
            {
                return;
            }

            string command = Receive(client);
            Console.WriteLine(command);
            if (command != "NEW")
            {
                return;
            }
            byte[] data = File.ReadAllBytes(package);
            Send(client, data.Length.ToString());

            // The client reads FileLength / 1024 + 1 blocks, the last one holding the tail, and
            // then the tail once more when FileLength % 1024 != 0. It echoes every block whole.
            int x = data.Length / 1024, y = data.Length % 1024;
            bool pass = true;
            for (int i = 0; i <= x; i++)
            {
                pass &= SendBlock(client, data, i * 1024, i == x ? y : 1024);
            }
            if (y != 0)
            {
                pass &= SendBlock(client, data, x * 1024, y);
            }
            Send(client, pass ? "CHECKISPASS" : "CHECKISFAIL");
            Console.WriteLine("sent " + Path.GetFileName(package) + (pass ? ", every echo matched" : ", an echo differed"));
        }

        static bool SendBlock(Socket client, byte[] data, int start, int size)
        {
            byte[] block = new byte[1024];
            Array.Copy(data, start, block, 0, size);
            Write(client, block);
            byte[] echo = ReceiveFrame(client);
            for (int i = 0; i < block.Length; i++)
            {
                if (echo[i] != block[i])
                {
                    return false;
                }
            }
            return true;
        }

        static void Send(Socket client, string text)
        {
            // The protocol's encoding: the ASCII characters in reverse order, each the high byte
            // of a UTF-16 unit whose low byte is random.
            StringBuilder coded = new StringBuilder();
            for (int i = text.Length - 1; i >= 0; i--)
            {
                coded.Append((char)((text[i] << 8) | random.Next(1, 254)));
            }
            byte[] body = Encoding.UTF8.GetBytes(coded.ToString());
            byte[] frame = new byte[1024];
            int rest = body.Length;
            for (int i = 0; i < 4; i++)
            {
                frame[i] = (byte)Math.Min(rest, 255);
                rest -= frame[i];
            }
            Array.Copy(body, 0, frame, 4, body.Length);
            Write(client, frame);
        }

        /// <summary>Sends a frame in two parts, so that the client reads it in more than one go.</summary>
        static void Write(Socket client, byte[] frame)
        {
            client.Send(frame, 0, frame.Length / 2, SocketFlags.None);
            Thread.Sleep(20);
            client.Send(frame, frame.Length / 2, frame.Length - frame.Length / 2, SocketFlags.None);
        }

        static string Receive(Socket client)
        {
            byte[] frame = ReceiveFrame(client);
            string coded = Encoding.UTF8.GetString(frame, 4, frame[0] + frame[1] + frame[2] + frame[3]);
            StringBuilder text = new StringBuilder();
            for (int i = coded.Length - 1; i >= 0; i--)
            {
                text.Append((char)(coded[i] >> 8));
            }
            return text.ToString();
        }

        static byte[] ReceiveFrame(Socket client)
        {
            byte[] frame = new byte[1024];
            for (int read = 0; read < frame.Length; )
            {
                int count = client.Receive(frame, read, frame.Length - read, SocketFlags.None);
                if (count == 0)
                {
                    throw new IOException("the client closed the connection");
                }
                read += count;
            }
            return frame;
        }
    }
}
