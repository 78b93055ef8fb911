/*
 * Checks GameLogic and ServerClientProtocol directly without forms: how a board is encoded and
 * decoded for each player, and which moves isLegalMove accepts. Games are built through run, and
 * the tests then read or change the board's squares in place.
 */
using Xunit;
public class RuleTests : Harness
{
    [Fact]
    public void gameSetUpIsEncodedAndDecodedForEitherColour()
    {
        GameLogic game = run(() => new GameLogic(null, 2, new bool[3]));
        Player blue = game.getPlayers()[0];
        ServerClientProtocol protocol = new ServerClientProtocol();
        string[] board = protocol.encodeStrategoBoard(game.getBoard().getBoardSquares(), blue).Split('%');
        // 100 fields each followed by '%', like the hand-built piece string below, split into 101
        // entries.
        Assert.Equal(101, board.Length);
        Assert.Equal("200", board[4]);
        Assert.Equal("202", board[30]);
        Assert.Equal("0", board[40]);
        Assert.Equal("0", board[99]);
        string squares = new string('2', 40) + new string('0', 20) + new string('1', 40);
        // The string begins with '2' yet blue's [0][0] decodes to 1 and [9][9] to 2, so decoding
        // for blue reverses the squares, while for the other player [0][0] stays 2.
        Assert.Equal(1, protocol.decodeStrategoBoard(squares, blue)[0][0]);
        Assert.Equal(2, protocol.decodeStrategoBoard(squares, blue)[9][9]);
        Assert.Equal(2, protocol.decodeStrategoBoard(squares, game.getPlayers()[1])[0][0]);
        int[][] pieces = protocol.decodeStrategoBoardPieces("200%110%" + new string('0', 98).Replace("0", "0%"), blue);
        Assert.Equal(100, pieces[0][0]);
        Assert.Equal(210, pieces[0][1]);
    }

    [Fact]
    public void movesFollowTheRules()
    {
        GameLogic game = run(() => new GameLogic(null, 1, new bool[3]));
        BoardSquare[][] squares = game.getBoard().getBoardSquares();
        Player blue = game.getPlayers()[1];
        // Moves name squares as row times ten plus column, matching pieces placed at squares[5][1]
        // and moved from 51.
        Assert.True(game.isLegalMove(64, 54));
        Assert.False(game.isLegalMove(64, 44));
        Assert.False(game.isLegalMove(64, 55));
        Assert.False(game.isLegalMove(70, 60));
        Assert.False(game.isLegalMove(62, 52));
        // The piece on 60 may cross three rows in a straight line, unlike the one on 64.
        Assert.True(game.isLegalMove(60, 30));
        // With square 40 occupied, 60 may still move onto it but no longer past it to 30.
        squares[4][0].setPiece(new Piece(Piece.UNKNOWN, blue));
        Assert.True(game.isLegalMove(60, 40));
        Assert.False(game.isLegalMove(60, 30));
        squares[5][1].setPiece(new Piece(Piece.SCOUT, game.getPlayers()[0]));
        Assert.False(game.isLegalMove(51, 54));
        // The bomb on 55 and the flag on 54 may not move even one step.
        squares[5][5].setPiece(new Piece(Piece.BOMB, game.getPlayers()[0]));
        squares[5][4].setPiece(new Piece(Piece.FLAG, game.getPlayers()[0]));
        Assert.False(game.isLegalMove(55, 45));
        Assert.False(game.isLegalMove(54, 44));
    }
}
