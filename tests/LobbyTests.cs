/*
 * Drives client forms through the lobby end to end: logging in, the player list, lobby and
 * pending-game chat, creating, finding, joining, cancelling, leaving, booting and starting games,
 * and losing the server. Each test acts by typing into and clicking named controls, then waits for
 * text or an enabled state, because replies arrive from the server asynchronously. pendingGame
 * builds the two-player setup that several tests start from and returns the host's form first and
 * the joiner's second. The last test stops the server and answers a client itself with a plain
 * listener on the same port.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;
public class LobbyTests : Harness
{
    //bob hosts a game with the last option set, amy has joined it
    Form[] pendingGame()
    {
        Form bob = logIn("bob");
        Form amy = logIn("amy");
        createGame(bob, "g1", "showCheckBox");
        joinGame(amy, "g1");
        // Callers start only once the join has reached the host, shown by the boot button becoming
        // enabled.
        waitFor(() => find(bob, "bootButton").Enabled);
        return new Form[] { bob, amy };
    }

    [Fact]
    public void logInOpensTheLobbyOrSaysWhyNot()
    {
        Form bob = logIn("bob");
        Form other = newClient();
        type(other, "nameBox", "bob");
        click(other, "connectButton");
        waitForText(other, "messageLabel", "That name is already taken.");
        // The same form retries after the refusal, so a taken name leaves it usable.
        type(other, "nameBox", "amy");
        click(other, "connectButton");
        waitForText(other, "playerNamesBox", "bob\r\namy");
        // With the server stopped, a fresh client's connect attempt must fail with a message
        // rather than hang.
        _server.stop();
        Form late = newClient();
        click(late, "connectButton");
        waitForText(late, "messageLabel", "Server is not online");
        // A client built outside any form must also get through connect and exit with no server
        // running.
        run(() =>
        {
            StrategoClient client = new StrategoClient(new LoadingScreen());
            client.connectToHost();
            client.exitServer();
        });
    }

    [Fact]
    public void playerListFollowsLogInsAndExits()
    {
        Form bob = logIn("bob");
        Form amy = logIn("amy");
        waitForText(bob, "playerNamesBox", "amy");
        click(amy, "exitButton");
        // waitFor with a negated check is used because waitForText can only wait for text to
        // appear.
        waitFor(() => !text(bob, "playerNamesBox").Contains("amy"));
    }

    [Fact]
    public void lobbyChatReachesEveryoneInTheLobby()
    {
        Form bob = logIn("bob");
        Form amy = logIn("amy");
        type(bob, "chatInput", "hello");
        click(bob, "sendButton");
        waitForText(amy, "chatBox", "bob: hello");
        // The sender gets its own message back as well, under its own name.
        waitForText(bob, "chatBox", "bob: hello");
    }

    [Fact]
    public void createGameOpensTheHostScreenUnlessTheNameIsTaken()
    {
        Form bob = logIn("bob");
        Form amy = logIn("amy");
        // The last argument names an option checkbox to tick, which gameInfoBox then reports as
        // True.
        createGame(bob, "g1", "chatCheckBox");
        waitForText(bob, "gameInfoBox", "Game chat: True");
        createGame(amy, "g1");
        waitForText(amy, "messageLabel", "Game name is already taken");
    }

    [Fact]
    public void findGamesShowsEachPendingGame()
    {
        Form amy = logIn("amy");
        click(amy, "findButton");
        waitForText(amy, "findGameInfoBox", "No Games Found");
        Form bob = logIn("bob");
        createGame(bob, "g1", "drawCheckBox");
        click(amy, "findButton");
        // Listed games get buttons numbered from 0, so the only pending game is gameButton0.
        waitFor(() => find(amy, "gameButton0") != null);
        click(amy, "gameButton0");
        // Only draw offers is True, matching the single ticked drawCheckBox.
        Assert.Equal("Game chat: False\r\nDraw offers: True\r\nShow pieces at the end: False\r\n\r\nHost: bob\r\n\r\nGame Name: g1",
                     text(amy, "findGameInfoBox"));
    }

    [Fact]
    public void joinShowsBothPlayersUnlessTheGameIsFullOrGone()
    {
        // cat logs in first and stays in the lobby as an outside third player.
        Form cat = logIn("cat");
        Form[] game = pendingGame();
        waitForText(game[1], "gameInfoBox", "Show pieces at the end: True");
        waitForText(game[0], "playerLabels", "bob, amy");
        waitForText(game[1], "playerLabels", "bob, amy");
        click(cat, "findButton");
        waitFor(() => find(cat, "gameButton0") != null);
        click(cat, "gameButton0");
        // A game already holding bob and amy refuses a third player.
        click(cat, "joinButton");
        waitForText(cat, "findGameInfoBox", "Game is full");
        // cat's listing is now stale, so the same join reports the cancellation instead.
        click(game[0], "cancelButton");
        click(cat, "joinButton");
        waitForText(cat, "findGameInfoBox", "Game canceled");
    }

    [Fact]
    public void pendingGameChatReachesOnlyItsPlayers()
    {
        Form cat = logIn("cat");
        Form[] game = pendingGame();
        type(game[1], "chatInput", "hi");
        click(game[1], "sendButton");
        waitForText(game[0], "chatBox", "amy: hi");
        waitForText(game[1], "chatBox", "amy: hi");
        type(cat, "chatInput", "anyone?");
        click(cat, "sendButton");
        // Waiting for cat's own echo gives the server time to route messages before the absence
        // checks.
        waitForText(cat, "chatBox", "cat: anyone?");
        Assert.DoesNotContain("amy: hi", text(cat, "chatBox"));
        Assert.DoesNotContain("cat: anyone?", text(game[0], "chatBox"));
    }

    [Fact]
    public void hostCancelsAndBothAreBackInTheLobby()
    {
        Form[] game = pendingGame();
        click(game[0], "cancelButton");
        waitForText(game[1], "chatBox", "Game has been canceled!");
        // The host's form is back in the lobby, found by its player list.
        Assert.NotNull(find(game[0], "playerNamesBox"));
    }

    [Fact]
    public void joinerLeavesAndTheHostCannotBootAnymore()
    {
        Form[] game = pendingGame();
        click(game[1], "leaveButton");
        // Checked without waiting, so the joiner's form must switch to the lobby as soon as leave
        // is clicked.
        Assert.NotNull(find(game[1], "playerNamesBox"));
        waitFor(() => text(game[0], "playerLabels") == "Players: bob" && !find(game[0], "bootButton").Enabled);
    }

    [Fact]
    public void hostBootsTheJoinerBackToTheLobby()
    {
        Form[] game = pendingGame();
        click(game[0], "bootButton");
        waitForText(game[1], "chatBox", "Booted from game by host!");
        waitFor(() => text(game[0], "playerLabels") == "Players: bob" && !find(game[0], "bootButton").Enabled);
    }

    [Fact]
    public void startOpensTheGameWindowOnBothSides()
    {
        // Chat is ticked, so sending is enabled, while draw offers are not, so the draw button
        // stays disabled.
        Form[] game = startGame("chatCheckBox");
        Assert.True(find(game[0], "sendButton").Enabled);
        Assert.False(find(game[1], "drawButton").Enabled);
    }

    [Fact]
    public void serverGoingAwayIsShownInTheLobby()
    {
        Form bob = logIn("bob");
        _server.stop();
        waitForText(bob, "messageLabel", "Server is down. Please try connecting later.");
        // The listener takes the stopped server's port so amy's connect reaches this test instead.
        TcpListener listener = new TcpListener(IPAddress.Loopback, PORT);
        listener.Start();
        try
        {
            Form amy = newClient();
            type(amy, "nameBox", "amy");
            click(amy, "connectButton");
            using (TcpClient server = listener.AcceptTcpClient())
            {
                // A client that never closes makes the read fail after ten seconds instead of
                // blocking the test.
                server.ReceiveTimeout = 10000;
                StreamReader input = new StreamReader(server.GetStream());
                StreamWriter output = new StreamWriter(server.GetStream());
                // amy's first line, the name request, is read and ignored.
                input.ReadLine();
                output.WriteLine(ServerClientProtocol.HEADER + "01"); //a reply to the name without its answer
                output.Flush();
                waitForText(amy, "messageLabel", "Server is down. Please try connecting later.");
                // A null read means amy's client closed the connection after the broken reply.
                Assert.Null(input.ReadLine());
            }
        }
        finally
        {
            listener.Stop(); //frees the port for the next test's server, even when this one fails
        }
    }
}
