/*
 * Keeps one player's view of a Stratego game on a 10 by 10 board. Squares are numbered row * 10 +
 * column. The local player's pieces are placed from a fixed set-up, and opponent pieces have no
 * known rank until a fight reveals it. squareClicked swaps the local player's own pieces until
 * finalizeBoard is called, and after that it sends selections and moves through the
 * StrategoClient. updateBoard, updateBoardPieces, displayResultsOfMove, nextTurn and checkGameOver
 * apply the results that come back. _finalized, _myTurn and _gameRunning decide which clicks and
 * calls still act, and runOnForm moves board and status changes onto the form's thread.
 */
using System;
using System.Drawing;
public class GameLogic
{
    /// <summary>
    /// These signatures match displayResultsOfMove and checkGameOver, so those two methods can be
    /// bound to these delegate types.
    /// </summary>
    public delegate void displayResultsOfMoveDelegate(int outCome, int lastSquare, int newSquare, int otherPiece, int[][] boardSquares);
    public delegate void checkGameOverDelegate(int winningPlayer, int winType, int lastSquare, int newSquare, int otherPiece);

    /// <summary>
    /// One past the last square id, 99. It marks "no selection" or "no square", and it also bounds
    /// the loops over all 100 squares.
    /// </summary>
    public const int NO_SQUARE = 100;
    public const string WAITING = "Waiting for your opponent.";
    //the fixed set-up, from the front row to the back row
    private static readonly int[] SET_UP = { 2, 2, 4, 2, 6, 2, 5, 2, 4, 2,
                                             7, 5, 3, 8, 1, 10, 9, 6, 5, 7,
                                             3, 6, 11, 4, 2, 8, 2, 4, 11, 3,
                                             11, 3, 5, 11, 0, 11, 7, 11, 6, 3 };
    /// <summary>
    /// Indexed by rank as it arrives in otherPiece; index 12 gives the plain word "piece".
    /// </summary>
    private static readonly string[] RANK_NAMES = { "Flag", "Spy", "Scout", "Miner", "Sergeant", "Lieutenant",
                                                    "Captain", "Major", "Colonel", "General", "Marshal", "Bomb", "piece" };
    /// <summary>
    /// Indexed by win type. Types 3 and 4 are a draw offer and a declined draw, which checkGameOver
    /// handles without calling gameOver, so their entries stay empty.
    /// </summary>
    private static readonly string[] WIN_TYPES = { "", "The flag was taken.", "Your opponent left the game.", "", "",
                                                   "The game is a draw.", "The connection to the server was lost." };

    private StrategoClient _client;
    private Board _board = new Board();
    /// <summary>
    /// Index 0 is always the local player and index 1 the opponent, whatever colour the local
    /// player has.
    /// </summary>
    private Player[] _players = new Player[2];
    private bool[] _options;
    private GameGraphics _gameGraphics;
    /// <summary>
    /// False during set-up, when clicks on own pieces swap them; true after finalizeBoard, when
    /// clicks select pieces and make moves.
    /// </summary>
    private bool _finalized;
    private bool _myTurn;
    private bool _gameRunning = true;
    /// <summary>
    /// Square id of the selected piece, or NO_SQUARE. It is only changed through selectSquare, so
    /// the highlight always matches it.
    /// </summary>
    private int _selectedSquare = NO_SQUARE;

    //--------------------------------------------------------------------
    public GameLogic(StrategoClient client, int playerNumber, bool[] options)
    {
        _client = client;
        _options = options;
        // Player 1 plays Red and any other number plays Blue; the opponent gets the other colour.
        _players[0] = new Player(playerNumber == 1 ? Color.Red : Color.Blue);
        _players[1] = new Player(playerNumber == 1 ? Color.Blue : Color.Red);
        for (int i = 0; i < SET_UP.Length; i++)
        {
            // Set-up index i goes to row 6 + i / 10 (rows 6 to 9) for player 1, or to row 3 - i /
            // 10 (rows 3 down to 0) otherwise, in column i % 10, so index 0 to 9 forms the row
            // facing the middle. For example, index 34, which holds the 0 of the flag, lands on
            // square 94 for player 1 and on square 4 otherwise.
            int row = playerNumber == 1 ? 6 + i / 10 : 3 - i / 10;
            getSquare(row * 10 + i % 10).setPiece(new Piece(SET_UP[i], _players[0]));
        }
        _gameGraphics = new GameGraphics(this, client, options);
    }

    //--------------------------------------------------------------------
    public GameGraphics getGameGraphics()
    {
        return _gameGraphics;
    }

    //--------------------------------------------------------------------
    public Player[] getPlayers()
    {
        return _players;
    }

    //--------------------------------------------------------------------
    public Board getBoard()
    {
        return _board;
    }

    //--------------------------------------------------------------------
    public void squareClicked(int square)
    {
        Piece piece = getSquare(square).getPiece();
        bool ownPiece = piece != null && piece.getPlayer() == _players[0];
        // During set-up, a click on an own piece selects it, or, if a piece is already selected,
        // swaps the two pieces and clears the selection. Clicking the selected square again swaps
        // it with itself, so that click only deselects.
        if (!_finalized && ownPiece)
        {
            if (_selectedSquare != NO_SQUARE)
            {
                getSquare(square).setPiece(getSquare(_selectedSquare).getPiece());
                getSquare(_selectedSquare).setPiece(piece);
                square = NO_SQUARE;
            }
            selectSquare(square);
        }
        else if (_myTurn && ownPiece && isMovable(piece))
        {
            // On the local turn, a click on another own movable piece moves the selection to it,
            // and the client is told which square was picked.
            selectSquare(square);
            _client.writePieceClicked(square);
        }
        else if (_myTurn && _selectedSquare != NO_SQUARE && isLegalMove(_selectedSquare, square))
        {
            // The turn is cleared before sending, so further clicks do nothing until nextTurn sets
            // it again. The first argument tells whether the target holds a piece, that is,
            // whether the move is an attack.
            _myTurn = false;
            _client.writeMoveToServer(piece != null, _selectedSquare, square);
            selectSquare(NO_SQUARE);
        }
    }

    //--------------------------------------------------------------------
    public bool isLegalMove(int lastSquare, int newSquare)
    {
        BoardSquare start = getSquare(lastSquare);
        Piece target = getSquare(newSquare).getPiece();
        // The start must hold a movable piece, and the target must not hold a piece of the same
        // player. An empty start returns false here, before its piece is used below.
        if (!isMovable(start.getPiece()) || (target != null && target.getPlayer() == start.getPiece().getPlayer()))
        {
            return false;
        }
        foreach (BoardSquare next in start.getOneMoveSquares())
        {
            // The step from the start to this neighbour; a Scout's walk repeats this same step.
            int direction = next.getId() - lastSquare;
            BoardSquare square = next;
            while (square != null && square.getId() != newSquare)
            {
                // Only a Scout passes over a square that is not the target, and only when that
                // square is empty. Any other piece stops at the first neighbour, so it can reach
                // only an adjacent one-move square.
                if (square.getPiece() != null || start.getPiece().getRank() != Piece.SCOUT)
                {
                    break;
                }
                int nextId = square.getId() + direction;
                // The next square must be one of the current square's one-move squares. When none
                // has that id, the walk ends with null and this direction fails. For example, a
                // Scout on 60 moving to 30 steps through 50, 40 and 30 with direction -10,
                // provided 50 and 40 are empty.
                square = Array.Find(square.getOneMoveSquares(), s => s.getId() == nextId);
            }
            if (square != null && square.getId() == newSquare)
            {
                return true;
            }
        }
        return false;
    }

    //--------------------------------------------------------------------
    public void finalizeBoard()
    {
        // From here on, clicks go through the turn checks in squareClicked instead of swapping
        // pieces. The whole board and the local player are then sent.
        _finalized = true;
        selectSquare(NO_SQUARE);
        _gameGraphics.setStatus(WAITING);
        _client.writeFinalized(_board.getBoardSquares(), _players[0]);
    }

    //--------------------------------------------------------------------
    public void offerDraw()
    {
        if (_gameRunning)
        {
            // 1 is the offer itself; the answer given in checkGameOver sends 2 to accept or 0 to
            // decline.
            _client.proposeDraw(1);
        }
    }

    //--------------------------------------------------------------------
    public void updateBoard(int[][] boardSquares)
    {
        // Runs through runOnForm, so the squares change on the form's thread.
        _gameGraphics.runOnForm(delegate
        {
            for (int i = 0; i < NO_SQUARE; i++)
            {
                // Each entry, indexed [row][column], is 0 or a player number. A 0 clears the
                // square. A 2 on a locally empty square adds an opponent piece of unknown rank.
                // Any other value keeps the local piece, so own pieces and ranks already revealed
                // stay as they are.
                int player = boardSquares[i / 10][i % 10];
                if (player == 0)
                {
                    getSquare(i).setPiece(null);
                }
                else if (player == 2 && getSquare(i).getPiece() == null)
                {
                    getSquare(i).setPiece(new Piece(Piece.UNKNOWN, _players[1]));
                }
            }
            _gameGraphics.displayPiece(null, null);
        });
    }

    //--------------------------------------------------------------------
    public void updateBoardPieces(int[][] boardPieces)
    {
        _gameGraphics.runOnForm(delegate
        {
            for (int i = 0; i < NO_SQUARE; i++)
            {
                int piece = boardPieces[i / 10][i % 10];
                // Each value is owner * 100 + rank. The hundreds digit is the _players index plus
                // one, so 211 puts a rank 11 piece of _players[1] on the square, and 0 empties it.
                // Every square is replaced, so ranks learned earlier are overwritten.
                getSquare(i).setPiece(piece == 0 ? null : new Piece(piece % 100, _players[piece / 100 - 1]));
            }
            _gameGraphics.displayPiece(null, null);
        });
    }

    //--------------------------------------------------------------------
    public void displayResultsOfMove(int outCome, int lastSquare, int newSquare, int otherPiece, int[][] boardSquares)
    {
        // This must be read before any piece moves, while lastSquare still holds the mover's
        // piece.
        bool myMove = getSquare(lastSquare).getPiece().getPlayer() == _players[0];
        if (outCome != 0)
        {
            // outCome 0 is a plain move and adds no chat line; 1 means the attacker won, 2 that it
            // lost, and 3 that both fell. The local side won when (outCome == 1) equals myMove: a
            // local Scout attacking a Sergeant with outCome 2 reads "you lost", and the defender
            // reads "you won".
            _gameGraphics.appendToChatBox((myMove ? "You attacked a " : "You were attacked by a ") + RANK_NAMES[otherPiece] + ": "
                                          + (outCome == 3 ? "both pieces are removed." : (outCome == 1) == myMove ? "you won." : "you lost."));
        }
        // Only a plain move or a won attack moves the piece here. A losing attacker, and both
        // pieces on outCome 3, are left in place and are cleared only if updateBoard below gets 0
        // for their squares.
        if (outCome <= 1)
        {
            movePiece(lastSquare, newSquare);
        }
        Piece survivor = getSquare(newSquare).getPiece();
        // After a fight, any opponent piece left on newSquare takes the rank otherPiece, so its
        // rank shows from then on. That piece is either the defender that beat the local attacker
        // or the attacker that won.
        if (outCome != 0 && survivor != null && survivor.getPlayer() == _players[1])
        {
            survivor.setRank(otherPiece);
        }
        _gameGraphics.setLastClickedSquare(NO_SQUARE);
        updateBoard(boardSquares);
        // Only the side that moved passes the turn on, so each move sends exactly one change of
        // turn.
        if (myMove)
        {
            _gameGraphics.setStatus(WAITING);
            _client.writeChangeTurn();
        }
    }

    //--------------------------------------------------------------------
    public void nextTurn()
    {
        _gameGraphics.runOnForm(delegate
        {
            // Ignored once the game is over, so a late turn message cannot reopen input.
            if (_gameRunning)
            {
                _myTurn = true;
                _gameGraphics.setStatus("Your turn.");
            }
        });
    }

    //--------------------------------------------------------------------
    public void checkGameOver(int winningPlayer, int winType, int lastSquare, int newSquare, int otherPiece)
    {
        // Win types 3 and 4 carry draw messages and leave the game running; every other type ends
        // it.
        if (winType == 3)
        {
            _gameGraphics.ask("Your opponent offers a draw. Accept it?", delegate(bool accept) { _client.proposeDraw(accept ? 2 : 0); });
        }
        else if (winType == 4)
        {
            _gameGraphics.appendToChatBox("Your opponent declined the draw.");
        }
        else
        {
            // A final move, such as the one that takes the flag, is carried out before the end is
            // shown. NO_SQUARE means there is no such move.
            if (lastSquare != NO_SQUARE)
            {
                movePiece(lastSquare, newSquare);
            }
            // winningPlayer 0 or 1 indexes _players, so 0 means the local player won. 2 means no
            // winner, as in a draw or a lost connection.
            gameOver(winningPlayer == 2 ? null : _players[winningPlayer], winType);
        }
    }

    //--------------------------------------------------------------------
    public void gameOver(Player winner, int winType)
    {
        // Only the first call acts. leaveGame also clears _gameRunning, so a game the local player
        // left shows no end message.
        if (!_gameRunning)
        {
            return;
        }
        // Cleared at once on the calling thread, before the form work runs, so offerDraw, nextTurn
        // and leaveGame stop acting straight away.
        _gameRunning = false;
        _gameGraphics.runOnForm(delegate
        {
            _myTurn = false;
            // With no winner the prefix is empty, giving for example "Game over: The game is a
            // draw.".
            string result = "Game over: " + (winner == null ? "" : winner == _players[0] ? "you win. " : "you lose. ") + WIN_TYPES[winType];
            _gameGraphics.setStatus(result);
            _gameGraphics.displayPiece(null, null);
            // The player is asked whether to show their pieces only when option 2 is set and the
            // game ended by the flag or by a draw. The answer is sent as 1 or 0.
            if (_options[2] && (winType == 1 || winType == 5))
            {
                _gameGraphics.ask(result + " Show your pieces to your opponent?", delegate(bool show) { _client.showPiecesAtEnd(show ? 1 : 0); });
            }
        });
    }

    //--------------------------------------------------------------------
    public void leaveGame()
    {
        // Acts only once, while the game is running. Clearing _gameRunning here makes a later
        // gameOver return at once.
        if (_gameRunning)
        {
            _gameRunning = false;
            _client.leaveStrategoGame();
        }
    }

    //--------------------------------------------------------------------
    private BoardSquare getSquare(int square)
    {
        // Turns a square id into [row][column]: 74 is row 7, column 4. Valid ids are 0 to 99.
        return _board.getBoardSquares()[square / 10][square % 10];
    }

    //--------------------------------------------------------------------
    private void movePiece(int lastSquare, int newSquare)
    {
        // Whatever stood on newSquare is overwritten, so a captured piece simply disappears. The
        // order matters: clearing lastSquare first would lose the moving piece.
        getSquare(newSquare).setPiece(getSquare(lastSquare).getPiece());
        getSquare(lastSquare).setPiece(null);
    }

    //--------------------------------------------------------------------
    private void selectSquare(int square)
    {
        // Keeps the stored selection and the highlighted square in step; NO_SQUARE clears both.
        _selectedSquare = square;
        _gameGraphics.setLastClickedSquare(square);
    }

    //--------------------------------------------------------------------
    private static bool isMovable(Piece piece)
    {
        // An empty square, a Flag or a Bomb cannot move.
        return piece != null && piece.getRank() != Piece.FLAG && piece.getRank() != Piece.BOMB;
    }
}
