/*
 * Encodes outgoing game data as delimited text and decodes incoming text into fields and arrays
 * for StrategoClient. A message is HEADER plus a digit code plus a payload, where '%' ends each
 * field and '$' ends a list. Callers cut off the header and code with Substring before passing the
 * payload to a decode method. Decoders that return nothing store their results in private fields
 * that the getters then read, so each getter reflects the latest decode call that wrote that
 * field. The board decoders swap owner and piece codes for any player who is not red.
 */
using System;
using System.Collections;
using System.Drawing;
public class ServerClientProtocol
{
    /// <summary>
    /// Every board decoder reads exactly NUM_ROWS by NUM_COLUMNS, which is 100 squares, so a
    /// shorter payload throws IndexOutOfRangeException.
    /// </summary>
    const int NUM_ROWS = 10;
    const int NUM_COLUMNS = 10;
    /// <summary>
    /// HEADER contains both '%' and '$', the same characters the decoders treat as field and list
    /// ends, so a payload must be cut off after the header and code before it is decoded.
    /// </summary>
    public const string HEADER = "%$!*&#";
    /// <summary>
    /// Must equal HEADER.Length, which is 6; run() reads the first code digit at this index of each
    /// incoming line.
    /// </summary>
    public const int HEADER_LENGTH = 6;
    public const string DELIMITER = "%";
    /// <summary>
    /// Outgoing prefixes. The payload follows the code directly with no separator, so
    /// CREATE_PENDING_GAME for game g1 becomes HEADER followed by 0310g1.
    /// </summary>
    public const string DOWN = HEADER + "00";
    public const string CHECK_NAME_VALIDATION = HEADER + "01";
    public const string SERVER_CHAT_AREA = HEADER + "020";
    public const string INITIAL_LOCAL_CHECKBOX_VALUES = HEADER + "0311";
    public const string CREATE_PENDING_GAME = HEADER + "0310";
    public const string CANCEL_PENDING_GAME = HEADER + "0314";
    public const string GET_PENDING_GAMES = HEADER + "0312";
    public const string JOIN_PENDING_GAME = HEADER + "0313";
    public const string PENDING_GAME_CHAT_AREA = HEADER + "022";
    public const string LEAVE_PENDING_GAME = HEADER + "0315";
    public const string BOOT_PLAYER = HEADER + "0316";
    public const string START_PENDING_GAME = HEADER + "0317";
    public const string FINALIZE_BOARD = HEADER + "21";
    public const string STRATEGO_CHAT_AREA = HEADER + "20";
    public const string PIECE_CLICKED = HEADER + "22";
    public const string CHANGE_TURN = HEADER + "24";
    public const string SHOW_PIECES_AT_END = HEADER + "27";
    public const string DRAW_REQUEST = HEADER + "25";
    public const string MOVING_PIECE = HEADER + "23";
    public const string LEAVE_STRATEGO_GAME = HEADER + "26";
    

    private int _outCome;
    /// <summary>
    /// _lastSquare, _newSquare and _otherPiece are written by both decodeStrategoUpdates and
    /// decodeEndGame, so their getters return values from whichever of the two ran last.
    /// </summary>
    private int _lastSquare;
    private int _newSquare;
    private int _otherPiece;
    /// <summary>
    /// Set only by decodeEndGame, each from a single digit character.
    /// </summary>
    private int _winningPlayer;
    private int _winType;

    /// <summary>
    /// Each list holds one entry per pending game from the latest decodeStrategoGame call. Entries
    /// at the same index belong to the same game, and each _checkBoxValues entry is a bool[3].
    /// </summary>
    private ArrayList _checkBoxValues = new ArrayList();
    private ArrayList _gameNames = new ArrayList();
    private ArrayList _hostNames = new ArrayList();
    /// <summary>
    /// The outer array is allocated once and reused; only decodeStrategoUpdates fills it, so its
    /// rows stay null until that method first runs.
    /// </summary>
    private int[][] _boardSquares = new int[NUM_ROWS][];
    private string _clientNames = "";

    private string _message = "";
    private string _playerName = "";
        
    //--------------------------------------------------------------------
	public ServerClientProtocol()
	{
		
	}

    //--------------------------------------------------------------------
	public void decodeClientNames(string fromServer)
	{
        // Copies characters up to the first '$' and turns each '%' into a CR LF line break, so
        // a%b%$ gives a and b, each followed by a line break. The payload must contain '$',
        // otherwise indexing runs past the end and throws.
        _clientNames = "";
        for (int i = 0; fromServer[i] != '$'; i++)
        {
            if (fromServer[i] == '%')
            {
                _clientNames += "\r\n";
            }
            else
            {
                _clientNames += fromServer[i];
            }
        }
	}

    //--------------------------------------------------------------------
    public string encodeServerChatFieldVariables(string playerName, string message)
    {
        // Builds name%message%, the layout decodeServerChatFieldVariables reads, so p1 and hi give
        // p1%hi%. A '%' inside either value would split that field when it is decoded.
        string chatFields = "";

        chatFields += playerName;
        chatFields += DELIMITER;
        chatFields += message;
        chatFields += DELIMITER;
        return chatFields;
    }

    //--------------------------------------------------------------------
    public void decodeServerChatFieldVariables(string serverClient)
    {
        // Reads the name up to the first '%' and the message up to the next one, storing both for
        // getPlayerName and getMessage. Input with fewer than two '%' characters throws
        // IndexOutOfRangeException.
        int index = 0;

        _playerName = "";
        while (serverClient[index] != '%')
        {
            _playerName += serverClient[index];
            index++;
        }
        // Skip the '%' that ended the name.
        index++;
        _message = "";
        while (serverClient[index] != '%')
        {
            _message += serverClient[index];
            index++;
        }
    }

    //--------------------------------------------------------------------
    public string encodeCheckBoxValues(bool[] checkBoxValues)
    {
        // Writes one character per flag in array order, so {true, false, true} gives 101 and an
        // empty array gives an empty string.
        string encodedValues = "";
        for(int i = 0; i < checkBoxValues.Length; i++)
        {
            if (!checkBoxValues[i])
            {
                encodedValues += "0";
            }
            else
            {
                encodedValues += "1";
            }
        }
        return encodedValues;
    }

    //--------------------------------------------------------------------
    public void decodeStrategoGame(string fromServer)
    {
        // New lists are created on each call, so lists returned by earlier getter calls keep the
        // old results and are not cleared.
        _checkBoxValues = new ArrayList();
        _gameNames = new ArrayList();
        _hostNames = new ArrayList();

        int index = 0;
        // Each record is gameName%hostName% followed by exactly three flag characters, and records
        // repeat until '$'. For example, g1%h1%101$ yields one game g1 hosted by h1 with flags
        // true, false, true.
        while (fromServer[index] != '$')
        {
            bool[] checkBoxValues = new bool[3];
            string gameName = "";
            string hostName = "";

            while (fromServer[index] != '%')
            {
                gameName += fromServer[index];
                index++;
            }
            index++;
            _gameNames.Add(gameName);

            while (fromServer[index] != '%')
            {
                hostName += fromServer[index];
                index++;
            }
            index++;
            _hostNames.Add(hostName);

            for (int i = 0; i < checkBoxValues.Length; i++)
            {
                // Only '0' gives false; any other character, digit or not, gives true.
                if (fromServer[index] - '0' == 0)
                {
                    checkBoxValues[i] = false;
                }
                else
                {
                    checkBoxValues[i] = true;
                }

                index++;
            }
            _checkBoxValues.Add(checkBoxValues);
        }
    }

    //--------------------------------------------------------------------
    public ArrayList decodePlayerNames(string serverClient)
    {
        // A name is added only when its closing '%' is reached, so characters after the last '%'
        // and before '$' are dropped. a%b%$ gives [a, b], but a%b$ gives [a].
        ArrayList playerNames = new ArrayList();
        int index = 0;
        string playerName = "";
        while (serverClient[index] != '$')
        {
            if (serverClient[index] == '%')
            {
                playerNames.Add(playerName);
                playerName = "";
            }
            else
            {
                playerName += serverClient[index];
            }
            index++;
        }
        return playerNames;
    }

    //--------------------------------------------------------------------
    public bool[] decodeCheckBoxValues(string serverClient)
    {
        // Reads only the first three characters, so the input needs at least three. Any character
        // other than '0' counts as true.
        bool[] checkBoxValues = new bool[3];

        for (int i = 0; i < checkBoxValues.Length; i++)
        {
           if (serverClient[i] - '0' == 0)
                {
                    checkBoxValues[i] = false;
                }
                else
                {
                    checkBoxValues[i] = true;
                }
        }
        return checkBoxValues;
    }

    //---------------------------------------------------------------------
    public string encodeStrategoBoard(BoardSquare[][] boardSquares, Player currentPlayer)
    {
        // Walks the board row by row and writes one '%'-terminated field per square.
        string board = "";
		// Marker added to each rank: 200 for a blue player and 100 for any other colour. A blue
		// player's rank 5 piece therefore encodes as 205%.
		int playerOffset = 100;
        if (currentPlayer.getPlayerColor().Equals(Color.Blue))
        {
            playerOffset += 100;
        }
        for (int row = 0; row < boardSquares.Length; row++)
        {
            for (int column = 0; column < boardSquares[row].Length; column++)
            {
                // Empty squares and the other player's pieces both encode as 0, so only the
                // current player's own pieces carry a rank.
                if (boardSquares[row][column].getPiece() != null &&
                    boardSquares[row][column].getPiece().getPlayer().Equals(currentPlayer))
                {
                    board += (boardSquares[row][column].getPiece().getRank() + playerOffset).ToString();
                }
                else
                {
                    board += "0";
                }
                board += ServerClientProtocol.DELIMITER;
            }
        }
        return board;
    }

    //---------------------------------------------------------------------
    public int[][] decodeStrategoBoard(string fromServer, Player player)
    {
        // Reads one digit per square from the start of the payload, with no delimiters, 100 digits
        // in all.
        int[][] boardSquares = new int[NUM_ROWS][];
        int index = 0;
        for (int row = 0; row < boardSquares.Length; row++)
        {
            boardSquares[row] = new int[NUM_COLUMNS];
            for (int column = 0; column < boardSquares[row].Length; column++)
            {
                int owner = fromServer[index] - '0';
                // For a red player the digits pass through unchanged. For any other colour, owner
                // codes 1 and 2 are swapped and every other digit is kept, so a 1 read by blue
                // becomes 2.
                if (player.getPlayerColor().Equals(Color.Red)) 
                {
                    boardSquares[row][column] = fromServer[index] - '0';
                }
                else
                {
					if (owner == 1)
                    {
                        boardSquares[row][column] = 2;
                    }
                    else if (owner == 2)
                    {
                        boardSquares[row][column] = 1;
                    }
                    else
                    {
                        boardSquares[row][column] = owner;
                    }
                }
                index++;
            }
        }
        return boardSquares;
    }

    //---------------------------------------------------------------------
    public int[][] decodeStrategoBoardPieces(string fromServer, Player player)
    {
        // Reads 100 '%'-terminated integers in row order; an empty field makes Int32.Parse throw
        // FormatException.
        int[][] boardSquares = new int[NUM_ROWS][];
        int index = 0;
        for (int row = 0; row < boardSquares.Length; row++)
        {
            boardSquares[row] = new int[NUM_COLUMNS];
            for (int column = 0; column < boardSquares[row].Length; column++)
            {
                string pieceEncoding = "";
                while (fromServer[index] != '%')
                {
                    pieceEncoding += fromServer[index];
                    index++;
                }
                int piece = Int32.Parse(pieceEncoding);
                if (player.getPlayerColor().Equals(Color.Red))
                {
                    boardSquares[row][column] = piece;
                }
                else
                {
					// For a non-red player the hundreds digit is swapped between 1 and 2, so 105
					// becomes 205 and 207 becomes 107. Zero and values in any other hundred stay
					// as they are.
					if (piece / 100 == 1)
                    {
                        boardSquares[row][column] = piece + 100;
                    }
                    else if (piece / 100 == 2)
                    {
                        boardSquares[row][column] = piece - 100;
                    }
                    else
                    {
                        boardSquares[row][column] = piece;
                    }
                }
                // Step past the '%' that ended this field.
                index++;
            }
        }
        return boardSquares;
    }

    //---------------------------------------------------------------------
    public void decodeStrategoUpdates(string fromServer, Player player)
    {
        // Layout is one outcome digit, then lastSquare%, newSquare% and otherPiece%, then 100
        // single-digit owner codes. A payload starting 112%22%105% gives outcome 1, squares 12 and
        // 22, and other piece 105.
        int index = 0;
        string pieceEncoding = ""; 
        _outCome = fromServer[index] - '0';
        index++;
        while (fromServer[index] != '%')
        {
            pieceEncoding += fromServer[index];
            index++;
        }
        _lastSquare = Int32.Parse(pieceEncoding);
        pieceEncoding = ""; 
        index++;
        while (fromServer[index] != '%')
        {
            pieceEncoding += fromServer[index];
            index++;
        }
        _newSquare = Int32.Parse(pieceEncoding);
        pieceEncoding = "";
        index++;
        while (fromServer[index] != '%')
        {
            pieceEncoding += fromServer[index];
            index++;
        }
        _otherPiece = Int32.Parse(pieceEncoding);
        index++;
        // Owner codes are decoded exactly as in decodeStrategoBoard, but into the shared
        // _boardSquares field that getBoardSquares returns.
        for (int row = 0; row < _boardSquares.Length; row++)
        {
            // Rows are replaced rather than reused, so a caller holding the outer array from
            // getBoardSquares sees the new rows after the next call.
            _boardSquares[row] = new int[NUM_COLUMNS];
            for (int column = 0; column < _boardSquares[row].Length; column++)
            {
                int owner = fromServer[index] - '0';
                if (player.getPlayerColor().Equals(Color.Red))
                {
                    _boardSquares[row][column] = fromServer[index] - '0';
                }
                else
                {
                    if (owner == 1)
                    {
                        _boardSquares[row][column] = 2;
                    }
                    else if (owner == 2)
                    {
                        _boardSquares[row][column] = 1;
                    }
                    else
                    {
                        _boardSquares[row][column] = owner;
                    }
                }
                index++;
            }
       }
    }

    //---------------------------------------------------------------------
    public void decodeEndGame(string fromServer)
    {
        // Layout is a winner digit and a win-type digit, then lastSquare%, newSquare% and
        // otherPiece%, with no board. For example, 2312%22%105% gives winner 2, type 3, squares 12
        // and 22, and other piece 105.
        int index = 0;
        string pieceEncoding = "";
        _winningPlayer = (fromServer[index] - '0');
        index++;
        _winType = fromServer[index] - '0';
        index++;
        while (fromServer[index] != '%')
        {
            pieceEncoding += fromServer[index];
            index++;
        }
        _lastSquare = Int32.Parse(pieceEncoding);
        pieceEncoding = "";
        index++;
        while (fromServer[index] != '%')
        {
            pieceEncoding += fromServer[index];
            index++;
        }
        _newSquare = Int32.Parse(pieceEncoding);
        pieceEncoding = "";
        index++;
        while (fromServer[index] != '%')
        {
            pieceEncoding += fromServer[index];
            index++;
        }
        _otherPiece = Int32.Parse(pieceEncoding);
    }

    //---------------------------------------------------------------------
    public string encodeMovingPiece(bool attackedUnit, int lastSquare, int newSquare)
    {
        // Produces the attack-flag digit followed by lastSquare% and newSquare%, so true, 12, 22
        // gives 112%22%, the same layout decodeStrategoUpdates reads at the start of its payload.
        string movingPiece = "";
        if (attackedUnit)
        {
            movingPiece = "1";
        }
        else
        {
            movingPiece = "0";
        }
        movingPiece += lastSquare;
        movingPiece += DELIMITER;
        movingPiece += newSquare;
        movingPiece += DELIMITER;
        return movingPiece;
    }

    //---------------------------------------------------------------------
    public ArrayList getCheckBoxValues()
    {   
        // A list of bool[3], one per game, aligned by index with getGameNames and getHostNames.
        return _checkBoxValues;
    }

    //---------------------------------------------------------------------
    public ArrayList getGameNames()
    {
        return _gameNames;
    }

    //---------------------------------------------------------------------
    public ArrayList getHostNames()
    {
        return _hostNames;
    }

    //---------------------------------------------------------------------
    public string getMessage()
    {
        return _message;
    }

    //---------------------------------------------------------------------
    public string getPlayerName()
    {
        return _playerName;
    }

    //---------------------------------------------------------------------
    public string getClientNames()
    {
        return _clientNames;
    }

    //---------------------------------------------------------------------
    public int getOutCome()
    {
        return _outCome;
    }

    //---------------------------------------------------------------------
    public int getLastSquare()
    {
        return _lastSquare;
    }

    //---------------------------------------------------------------------
    public int getNewSquare()
    {
        return _newSquare;
    }

    //---------------------------------------------------------------------
    public int getOtherPiece()
    {
        return _otherPiece;
    }

    //---------------------------------------------------------------------
    public int[][] getBoardSquares()
    {
        // Returns the shared array itself, not a copy; its rows change on the next
        // decodeStrategoUpdates call.
        return _boardSquares;
    }

    //---------------------------------------------------------------------
    public int getWinningPlayer()
    {
        return _winningPlayer;
    }

    //---------------------------------------------------------------------
    public int getWinType()
    {
        return _winType;
    }
}
