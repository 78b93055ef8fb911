/*
 * Test base that runs every client window on one shared background UI thread and gives each test
 * its own StrategoServer on the port from the app settings. All control access goes through run,
 * which invokes onto that thread. The other helpers build on run to log in, create and join a
 * game, start and finalize it, and read squares back. Dispose closes every window the test opened
 * and then stops the server. Tests run one at a time because they share the port, the UI thread
 * and Application.OpenForms.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the program's windows on one UI thread, each test against a stand-in server of its own.
public class Harness : IDisposable
{
    static Form _ui;
    protected static readonly int PORT = Int32.Parse(ConfigurationManager.AppSettings["port"]);
    protected StrategoServer _server = new StrategoServer(PORT);

    static Harness()
    {
        Control.CheckForIllegalCrossThreadCalls = true; //a control changed off its own thread throws, as it does under a debugger
        ManualResetEvent ready = new ManualResetEvent(false);
        Form ui = null;
        Thread uiThread = new Thread(() =>
        {
            ui = new Form();
            // Reading Handle creates the window handle that _ui.Invoke needs, before ready lets
            // the static constructor go on.
            IntPtr handle = ui.Handle;
            ready.Set();
            // A message loop with no main form, which keeps running until the process ends.
            Application.Run();
        });
        // A background thread, so it does not keep the test process alive.
        uiThread.IsBackground = true;
        uiThread.Start();
        ready.WaitOne();
        _ui = ui;
    }

    public Harness()
    {
        _server.start();
    }

    public void Dispose()
    {
        try
        {
            // Closes every open form except the hidden _ui form. The finally block still stops the
            // server when closing throws.
            run(() => Array.ForEach(Application.OpenForms.Cast<Form>().Where(form => form != _ui).ToArray(), form => form.Close()));
        }
        finally
        {
            _server.stop();
        }
    }

    protected static T run<T>(Func<T> work)
    {
        // Invoke runs work on the UI thread and returns its result as object, so it is cast back
        // here.
        return (T)_ui.Invoke(work);
    }

    protected static void run(Action work)
    {
        _ui.Invoke(work);
    }

    protected static void waitFor(Func<bool> condition)
    {
        // Polls up to 500 times at 20 ms intervals, about 10 seconds in total, then checks once
        // more so a timeout fails the assertion.
        for (int i = 0; i < 500 && !run(condition); i++)
        {
            Thread.Sleep(20);
        }
        Assert.True(run(condition), "timed out");
    }

    protected static Control find(Form form, string name)
    {
        // Searches nested controls too, and gives null when no control has that name.
        return run(() => form.Controls.Find(name, true).FirstOrDefault());
    }

    protected static string text(Form form, string name)
    {
        return run(() => find(form, name).Text);
    }

    protected static void waitForText(Form form, string name, string expected)
    {
        // Checks for null first, because the control may not exist yet, then matches any part of
        // its text.
        waitFor(() => find(form, name) != null && find(form, name).Text.Contains(expected));
    }

    protected static void type(Form form, string name, string text)
    {
        run(() => find(form, name).Text = text);
    }

    protected static void click(Form form, string name)
    {
        run(() => ((Button)find(form, name)).PerformClick());
    }

    protected static Form newClient()
    {
        return run(() =>
        {
            Form form = new LoadingScreen().getLoadingForm();
            form.Show();
            return form;
        });
    }

    protected static Form logIn(string name)
    {
        Form form = newClient();
        type(form, "nameBox", name);
        click(form, "connectButton");
        waitForText(form, "playerNamesBox", name);
        return form;
    }

    protected static void createGame(Form host, string gameName, params string[] checkBoxes)
    {
        type(host, "gameNameBox", gameName);
        run(() => Array.ForEach(checkBoxes, name => ((CheckBox)find(host, name)).Checked = true));
        click(host, "createButton");
        // Waits until the host either shows bootButton or a non-empty messageLabel, so it returns
        // whether the game was created or refused.
        waitFor(() => find(host, "bootButton") != null || text(host, "messageLabel") != "");
    }

    protected static void joinGame(Form joiner, string gameName)
    {
        click(joiner, "findButton");
        // Picks the first listed game, so the new game must be the only one or the first in the
        // list.
        waitFor(() => find(joiner, "gameButton0") != null);
        click(joiner, "gameButton0");
        click(joiner, "joinButton");
        waitForText(joiner, "gameInfoBox", gameName);
    }

    //logs in two players, starts a game with these options, and returns the windows of Red and Blue
    protected static Form[] startGame(params string[] checkBoxes)
    {
        Form host = logIn("red");
        Form joiner = logIn("blue");
        createGame(host, "game", checkBoxes);
        joinGame(joiner, "game");
        waitFor(() => find(host, "startButton").Enabled);
        click(host, "startButton");
        // Game windows are found by their titles, "Stratego - Red" and "Stratego - Blue".
        waitFor(() => gameForm("Red") != null && gameForm("Blue") != null);
        return new Form[] { gameForm("Red"), gameForm("Blue") };
    }

    //starts a game and finalizes both set-ups, after Blue has swapped the squares given
    protected static Form[] playGame(int[] blueSwap, params string[] checkBoxes)
    {
        Form[] game = startGame(checkBoxes);
        // Every two squares in blueSwap are swapped, because during set-up a second click on an
        // own piece swaps it with the selected one, so the list needs an even length.
        Array.ForEach(blueSwap, square => click(game[1], "square" + square));
        click(game[0], "finalizeButton");
        click(game[1], "finalizeButton");
        // Red's status reaching "Your turn" shows that both boards are finalized and Red moves
        // first.
        waitForText(game[0], "statusLabel", "Your turn");
        return game;
    }

    protected static Form gameForm(string color)
    {
        return run(() => Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Visible && form.Text == "Stratego - " + color));
    }

    //a square as the window shows it: its text, then its colour
    protected static string square(Form game, int square)
    {
        // Gives values such as "2/Red", which GameTests expects on Red's Scout square.
        return run(() => find(game, "square" + square).Text + "/" + find(game, "square" + square).BackColor.Name);
    }

    protected static void move(Form game, int lastSquare, int newSquare)
    {
        // The first click selects the piece; the second moves or attacks.
        click(game, "square" + lastSquare);
        click(game, "square" + newSquare);
    }
}
