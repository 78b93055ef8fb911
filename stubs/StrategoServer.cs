// Stand-in for the real Stratego game server, which is not part of this project.
// A plain console program: on 127.0.0.1 (port 4567, or the one on its command line) it does the
// server's side of every message that StrategoClient sends and reads, computed from what the clients send.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
public class StrategoServer
{
    const string HEADER = "%$!*&#";
    const string NO_SQUARES = "100%100%12%";

    class Client
    {
        public TcpClient socket;
        public StreamWriter output;
        public string name;
        public Game game;
    }

    class Game
    {
        public string name;
        public string options = "000";
        public Client host;
        public Client joiner;
        public bool over;
        public int boards;
        public int[] owner = new int[100];
        public int[] rank = new int[100];
    }

    int _port;
    bool _stopped;
    TcpListener _listener;
    object _lock = new object();
    List<Client> _clients = new List<Client>();
    List<Game> _games = new List<Game>();

    //--------------------------------------------------------------------
    public StrategoServer(int port)
    {
        _port = port;
    }

    //--------------------------------------------------------------------
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 4567;
        new StrategoServer(port).start();
        Console.WriteLine("Stratego stand-in server listening on 127.0.0.1:" + port);
        Thread.Sleep(Timeout.Infinite);
    }

    //--------------------------------------------------------------------
    public void start()
    {
        _listener = new TcpListener(IPAddress.Loopback, _port);
        _listener.Start();
        background(acceptClients);
    }

    //--------------------------------------------------------------------
    public void stop()
    {
        lock (_lock)
        {
            _stopped = true;
            _listener.Stop();
            foreach (Client client in _clients)
            {
                drop(client);
            }
        }
    }

    //--------------------------------------------------------------------
    static void background(ThreadStart work)
    {
        Thread thread = new Thread(work);
        thread.IsBackground = true;
        thread.Start();
    }

    //--------------------------------------------------------------------
    static void drop(Client client)
    {
        client.socket.Close();
    }

    //--------------------------------------------------------------------
    void acceptClients()
    {
        try
        {
            while (true)
            {
                Client client = new Client();
                client.socket = _listener.AcceptTcpClient();
                client.output = new StreamWriter(client.socket.GetStream());
                lock (_lock)
                {
                    _clients.Add(client);
                    if (_stopped)
                    {
                        drop(client);
                    }
                }
                background(() => serve(client));
            }
        }
        catch
        {
        }
    }

    //--------------------------------------------------------------------
    void serve(Client client)
    {
        try
        {
            StreamReader input = new StreamReader(client.socket.GetStream());
            string line;
            while ((line = input.ReadLine()) != null && line != HEADER + "00")
            {
                if (line.StartsWith(HEADER, StringComparison.Ordinal))
                {
                    lock (_lock)
                    {
                        try
                        {
                            handle(client, line.Substring(HEADER.Length));
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        catch
        {
        }
        lock (_lock)
        {
            leave(client);
        }
        client.socket.Close();
    }

    //--------------------------------------------------------------------
    void handle(Client c, string m)
    {
        Game g = c.game;
        Client o = g == null ? null : g.host == c ? g.joiner : g.host;
        string code = m.Substring(0, m.StartsWith("03") ? 4 : m.StartsWith("02") || m.StartsWith("25") ? 3 : 2);
        string p = m.Substring(code.Length);
        switch (code)
        {
            case "01":
            if (_clients.Exists(x => x.name == p))
            {
                send(c, "011");
                return;
            }
            c.name = p;
            send(c, "010" + names());
            sendNames(c);
            break;

            case "020":
            foreach (Client x in _clients)
            {
                if (x.name != null && x.game == null)
                {
                    send(x, "03" + p);
                }
            }
            break;

            case "0310":
            if (_games.Exists(x => x.name == p))
            {
                send(c, "040");
                return;
            }
            g = new Game();
            g.name = p;
            g.host = c;
            c.game = g;
            _games.Add(g);
            send(c, "041");
            break;

            case "0311":
            g.options = p;
            break;

            case "0312":
            string list = "";
            foreach (Game x in _games)
            {
                list += x.name + "%" + x.host.name + "%" + x.options;
            }
            send(c, _games.Count == 0 ? "071" : "070" + list + "$");
            break;

            case "0313":
            g = _games.Find(x => x.name == p);
            if (g == null)
            {
                send(c, "080");
            }
            else if (g.joiner != null)
            {
                send(c, "081");
            }
            else
            {
                g.joiner = c;
                c.game = g;
                send(c, "05" + g.name + "%" + g.options);
                sendBoth(g, "082" + g.host.name + "%" + c.name + "%$");
                send(g.host, "0832");
            }
            break;

            case "022":
            sendBoth(g, "03" + p);
            break;

            case "0314":
            cancel(g);
            break;

            case "0315":
            leavePending(c);
            break;

            case "0316":
            send(o, "061");
            break;

            case "0317":
            if (o != null)
            {
                _games.Remove(g);
                send(c, "091" + g.options);
                send(o, "092" + g.options);
            }
            break;

            case "21":
            string[] board = p.Split('%');
            for (int i = 0; i < 100; i++)
            {
                int piece = int.Parse(board[i]);
                if (piece != 0)
                {
                    g.owner[i] = piece / 100;
                    g.rank[i] = piece % 100;
                }
            }
            send(o, "71");
            if (++g.boards == 2)
            {
                sendBoth(g, "3" + squares(g));
                send(g.host, "70");
            }
            break;

            case "22":
            send(o, "4" + p);
            break;

            case "23":
            move(g, c, o, p.Substring(1).Split('%'));
            break;

            case "24":
            send(o, "70");
            break;

            case "20":
            sendBoth(g, "2" + c.name + ": " + p);
            break;

            case "251":
            send(o, "623" + NO_SQUARES);
            break;

            case "252":
            g.over = true;
            sendBoth(g, "8");
            break;

            case "250":
            send(o, "624" + NO_SQUARES);
            break;

            case "26":
            g.over = true;
            send(o, "602" + NO_SQUARES);
            break;

            case "27":
            if (p == "1")
            {
                string pieces = "";
                for (int i = 0; i < 100; i++)
                {
                    pieces += (g.owner[i] == 0 ? 0 : g.owner[i] * 100 + g.rank[i]) + "%";
                }
                send(o, "72" + pieces);
            }
            else
            {
                send(o, "9");
            }
            break;
        }
    }

    //--------------------------------------------------------------------
    void move(Game g, Client c, Client o, string[] squareIds)
    {
        int from = int.Parse(squareIds[0]);
        int to = int.Parse(squareIds[1]);
        int a = g.rank[from];
        int d = g.owner[to] == 0 ? 12 : g.rank[to];
        string fromTo = from + "%" + to + "%";
        int outcome = d == 12 ? 0 : a == d ? 3 : (a == 1 && d == 10) || (d == 11 ? a == 3 : a > d) ? 1 : 2;
        if (outcome < 2)
        {
            g.owner[to] = g.owner[from];
            g.rank[to] = a;
        }
        g.owner[from] = 0;
        if (outcome == 3)
        {
            g.owner[to] = 0;
        }
        if (d == 0)
        {
            g.over = true;
            send(c, "601" + fromTo + "0%");
            send(o, "611" + fromTo + a + "%");
            return;
        }
        send(c, "5" + outcome + fromTo + d + "%" + squares(g));
        send(o, "5" + outcome + fromTo + (d == 12 ? 12 : a) + "%" + squares(g));
    }

    //--------------------------------------------------------------------
    void cancel(Game g)
    {
        _games.Remove(g);
        g.host.game = null;
        if (g.joiner != null)
        {
            g.joiner.game = null;
            send(g.joiner, "060");
        }
    }

    //--------------------------------------------------------------------
    void leavePending(Client c)
    {
        Game g = c.game;
        g.joiner = null;
        c.game = null;
        send(g.host, "082" + g.host.name + "%$");
        send(g.host, "0831");
    }

    //--------------------------------------------------------------------
    void leave(Client c)
    {
        _clients.Remove(c);
        if (c.name != null)
        {
            sendNames(c);
        }
        Game g = c.game;
        if (g == null)
        {
            return;
        }
        if (_games.Contains(g))
        {
            if (g.host == c)
            {
                cancel(g);
            }
            else
            {
                leavePending(c);
            }
        }
        else if (!g.over)
        {
            g.over = true;
            send(g.host == c ? g.joiner : g.host, "602" + NO_SQUARES);
        }
    }

    //--------------------------------------------------------------------
    string names()
    {
        string list = "";
        foreach (Client x in _clients)
        {
            if (x.name != null)
            {
                list += x.name + "%";
            }
        }
        return list + "$";
    }

    //--------------------------------------------------------------------
    void sendNames(Client except)
    {
        foreach (Client x in _clients)
        {
            if (x != except && x.name != null)
            {
                send(x, "02" + names());
            }
        }
    }

    //--------------------------------------------------------------------
    static string squares(Game g)
    {
        string digits = "";
        for (int i = 0; i < 100; i++)
        {
            digits += g.owner[i];
        }
        return digits;
    }

    //--------------------------------------------------------------------
    static void sendBoth(Game g, string message)
    {
        send(g.host, message);
        send(g.joiner, message);
    }

    //--------------------------------------------------------------------
    static void send(Client c, string message)
    {
        try
        {
            c.output.WriteLine(HEADER + message);
            c.output.Flush();
        }
        catch
        {
        }
    }
}
