/*
 * End-to-end tests that use Harness to open two client windows, log in as red and blue, and play
 * against a fresh StrategoServer. They check squares, chat and status text as each window shows
 * them. Square ids follow the fixed set-up placed by GameLogic's constructor, and Blue's set-up is
 * changed only by swapping squares before finalizing.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;
public class GameTests : Harness
{
    /// <summary>
    /// Red's set-up index 0, a Scout, in row 6 + 0 and column 0.
    /// </summary>
    const int RED_SCOUT = 60;
    /// <summary>
    /// Blue's set-up index 34, the flag, in row 3 - 3 and column 4.
    /// </summary>
    const int BLUE_FLAG = 4;
    /// <summary>
    /// Blue's set-up index 0, a Scout until swapped. A Scout on RED_SCOUT reaches it in one
    /// straight move across the empty squares 50 and 40.
    /// </summary>
    const int BLUE_FRONT = 30;
    /// <summary>
    /// Blue's set-up index 2, a Sergeant (rank 4). Swapping it with BLUE_FRONT puts it in
    /// RED_SCOUT's path.
    /// </summary>
    const int BLUE_SERGEANT = 32;

    [Fact]
    public void setUpSwapsPiecesAndFinalizeShowsTheOpponent()
    {
        Form[] game = startGame();
        Assert.Equal("2/Red", square(game[0], RED_SCOUT));
        Assert.Equal("F/Red", square(game[0], 94));
        Assert.Equal("F/Blue", square(game[1], BLUE_FLAG));
        // Before both sides finalize, Red's board shows nothing on Blue's half.
        Assert.Equal("/Tan", square(game[0], BLUE_FRONT));
        Assert.Equal("/SkyBlue", square(game[0], 42));
        // During set-up, two clicks on own pieces swap them.
        move(game[0], 94, RED_SCOUT);
        Assert.Equal("F/Red", square(game[0], RED_SCOUT));
        Assert.Equal("2/Red", square(game[0], 94));
        click(game[0], "finalizeButton");
        waitForText(game[1], "chatBox", "Your opponent has finalized its board.");
        click(game[1], "finalizeButton");
        waitForText(game[0], "statusLabel", "Your turn.");
        // Once both boards are finalized, opponent pieces appear in their colour but without a
        // rank.
        waitFor(() => square(game[0], BLUE_FRONT) == "/Blue" && square(game[1], RED_SCOUT) == "/Red");
        Assert.Equal(GameLogic.WAITING, text(game[1], "statusLabel"));
    }

    [Fact]
    public void selectedPieceIsMarkedOnTheOtherBoard()
    {
        Form[] game = playGame(new int[0]);
        click(game[0], "square" + RED_SCOUT);
        waitFor(() => ((Button)find(game[1], "square" + RED_SCOUT)).FlatAppearance.BorderColor == Color.Yellow);
    }

    [Fact]
    public void attackShowsTheOpposingRankOnBothBoardsAndPassesTheTurn()
    {
        // Blue's Sergeant ends up on 30, so Red's Scout loses the fight. The Scout's old square
        // becomes empty on both boards, and the Sergeant's rank, 4, is now shown to Red.
        Form[] game = playGame(new int[] { BLUE_FRONT, BLUE_SERGEANT });
        move(game[0], RED_SCOUT, BLUE_FRONT);
        waitForText(game[0], "chatBox", "You attacked a Sergeant: you lost.");
        waitForText(game[1], "chatBox", "You were attacked by a Scout: you won.");
        Assert.Equal("4/Blue", square(game[0], BLUE_FRONT));
        Assert.Equal("/Tan", square(game[0], RED_SCOUT));
        Assert.Equal("/Tan", square(game[1], RED_SCOUT));
        waitForText(game[1], "statusLabel", "Your turn.");
        Assert.Equal(GameLogic.WAITING, text(game[0], "statusLabel"));
    }

    [Fact]
    public void gameChatReachesBothPlayers()
    {
        Form[] game = startGame("chatCheckBox");
        type(game[1], "chatInput", "good luck");
        click(game[1], "sendButton");
        waitForText(game[0], "chatBox", "blue: good luck");
        waitForText(game[1], "chatBox", "blue: good luck");
    }

    [Fact]
    public void takingTheFlagEndsTheGameOnBothSides()
    {
        // Swapping 30 and 4 puts Blue's flag where the Scout lands.
        Form[] game = playGame(new int[] { BLUE_FRONT, BLUE_FLAG });
        move(game[0], RED_SCOUT, BLUE_FRONT);
        waitForText(game[0], "statusLabel", "Game over: you win. The flag was taken.");
        waitForText(game[1], "statusLabel", "Game over: you lose. The flag was taken.");
        Assert.Equal("2/Red", square(game[0], BLUE_FRONT));
    }

    [Fact]
    public void drawOfferIsDeclinedOrAccepted()
    {
        Form[] game = playGame(new int[0], "drawCheckBox");
        // The first offer is declined and the second accepted, so both windows end with no winner.
        click(game[0], "drawButton");
        waitForText(game[1], "chatBox", "Your opponent offers a draw.");
        click(game[1], "noButton");
        waitForText(game[0], "chatBox", "Your opponent declined the draw.");
        click(game[0], "drawButton");
        waitFor(() => find(game[1], "yesButton").Visible);
        click(game[1], "yesButton");
        waitForText(game[0], "statusLabel", "Game over: The game is a draw.");
        waitForText(game[1], "statusLabel", "Game over: The game is a draw.");
    }

    [Fact]
    public void leavingTellsTheOpponentThatItWon()
    {
        Form[] game = playGame(new int[0]);
        // Closing Red's window is expected to end Blue's game as a win because the opponent left.
        run(() => game[0].Close());
        waitForText(game[1], "statusLabel", "Game over: you win. Your opponent left the game.");
    }

    [Fact]
    public void piecesShownAtTheEndRevealEveryRank()
    {
        Form[] game = playGame(new int[] { BLUE_FRONT, BLUE_FLAG }, "showCheckBox");
        move(game[0], RED_SCOUT, BLUE_FRONT);
        // Red, the winner, and Blue are both asked about showing their pieces. Red's yes reveals
        // its flag on Blue's board, while Blue's no leaves its Sergeant unranked on Red's board.
        waitFor(() => find(game[0], "yesButton").Visible && find(game[1], "noButton").Visible);
        click(game[0], "yesButton");
        waitFor(() => square(game[1], 94) == "F/Red");
        click(game[1], "noButton");
        Assert.Equal("/Blue", square(game[0], BLUE_SERGEANT));
    }

    [Fact]
    public void losingTheServerEndsTheGame()
    {
        Form[] game = startGame();
        // Stopping the server closes both connections in the middle of the game.
        _server.stop();
        waitForText(game[0], "statusLabel", "Game over: The connection to the server was lost.");
    }
}
