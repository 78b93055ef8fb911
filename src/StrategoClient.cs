/*
 * Connects over TCP and exchanges line-based protocol messages for the lobby and the game.
 * connectToHost must succeed before any send method runs, since each send writes one
 * header-prefixed line to _output and flushes it at once. run() reads lines until the connection
 * ends and dispatches on the code digits after the header. Lobby replies go to the LoadingScreen
 * and game traffic to the GameLogic set by setGameLogic, with _protocol decoding payloads and UI
 * work passed through Invoke on the owning form. _inAGame, set when a game starts, decides whether
 * a lost connection shows the failure screen or ends the game.
 */
using System;
using System.Configuration;
using System.Net.Sockets;
using System.IO;
using System.Windows.Forms;
public class StrategoClient
{

    /// <summary>
    /// Must be set through setGameLogic before any in-game message arrives, because run()
    /// dereferences it for those codes.
    /// </summary>
    GameLogic _gameLogic;
    LoadingScreen _loadingScreen;
    /// <summary>
    /// Both streams stay null until connectToHost succeeds.
    /// </summary>
    StreamReader _input;
    StreamWriter _output;
    /// <summary>
    /// Set when the start-game message arrives; when run() fails, it chooses between the lobby
    /// failure screen and gameOver.
    /// </summary>
    bool _inAGame = false;
    /// <summary>
    /// run() decodes into this object and reads its getters right afterwards, so each group of
    /// getter calls must follow its own decode call with no other decode in between.
    /// </summary>
    ServerClientProtocol _protocol = new ServerClientProtocol();
    TcpClient _clientSocket = new TcpClient();

    //--------------------------------------------------------------------
    public StrategoClient(LoadingScreen loadingScreen)
    {
        _loadingScreen = loadingScreen;
    }

    //--------------------------------------------------------------------
    public void connectToHost()
    {
        try
        {
            // Host and port come from the application's appSettings keys host and port. A missing
            // or non-numeric port throws inside this try and is reported the same way as a refused
            // connection.
            _clientSocket.Connect(ConfigurationManager.AppSettings["host"], Int32.Parse(ConfigurationManager.AppSettings["port"]));
            // The reader and writer share the one network stream; every send method flushes the
            // writer after its line.
            _input = new StreamReader(_clientSocket.GetStream());
            _output = new StreamWriter(_clientSocket.GetStream());
        }
        catch
        {
            // If the failure screen is already showing, only its message changes; otherwise the
            // screen is created through Invoke so it is built on the loading form's UI thread.
            if (_loadingScreen.isFailureScreenShowing())
            {
                _loadingScreen.setFailureScreenMessage("Server is not online");
            }
            else
            {
                _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.createFailureScreenDelegate(_loadingScreen.createFailureScreen), new object [] { "Server is not online" });
            }
        }
    }

    //--------------------------------------------------------------------
    public void setGameLogic(GameLogic gameLogic)
    {
        _gameLogic = gameLogic;
    }

    //--------------------------------------------------------------------
    public bool isSocketConnected()
    {
        // Returns false instead of throwing when there is no client; otherwise it reports the
        // socket's Connected flag.
        if (_clientSocket == null)
        {
            return false;
        }
        return _clientSocket.Connected;
    }

    //--------------------------------------------------------------------
    public void checkNameValidation(string name)
    {
        // Sends HEADER, then 01, then the name. run() handles the reply under lobby code 1, which
        // either opens the server screen or closes the connection when the name is taken.
        string toServer = ServerClientProtocol.CHECK_NAME_VALIDATION;
        toServer += name;
        _output.WriteLine(toServer);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void writeToServerChatArea(string playerName, string message)
    {
        // Same name%message% layout that ServerClientProtocol.encodeServerChatFieldVariables
        // builds, placed after the server-chat code.
        string toServer = ServerClientProtocol.SERVER_CHAT_AREA;
        toServer += playerName;
        toServer += ServerClientProtocol.DELIMITER;
        toServer += message;
        toServer += ServerClientProtocol.DELIMITER;
        _output.WriteLine(toServer);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void writeToPendingGameChatArea(string playerName, string message)
    {
        // Same layout as writeToServerChatArea, under the pending-game chat code.
        string toServer = ServerClientProtocol.PENDING_GAME_CHAT_AREA;
            toServer += playerName;
        toServer += ServerClientProtocol.DELIMITER;
        toServer += message;
        toServer += ServerClientProtocol.DELIMITER;
        _output.WriteLine(toServer);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void createPendingGame(string gameName)
    {
        // The game name follows the code directly. The reply is handled under lobby code 4, where
        // anything but '0' makes run() send this client's checkbox values and open the host
        // screen.
        _output.WriteLine(ServerClientProtocol.CREATE_PENDING_GAME + gameName);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void cancelPendingGame(string gameName)
    {
        _output.WriteLine(ServerClientProtocol.CANCEL_PENDING_GAME + gameName);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void getListOfStrategoGames()
    {
        _output.WriteLine(ServerClientProtocol.GET_PENDING_GAMES);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void joinPendingGame(string gameName)
    {
        // Replies are handled under lobby code 8 in run().
        _output.WriteLine(ServerClientProtocol.JOIN_PENDING_GAME + gameName);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void leavePendingGame()
    {
        // run() also sends this automatically when this player is booted from a pending game.
        _output.WriteLine(ServerClientProtocol.LEAVE_PENDING_GAME);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void bootPlayer()
    {
        _output.WriteLine(ServerClientProtocol.BOOT_PLAYER);
        _output.Flush();
    }
  
    //--------------------------------------------------------------------
    public void startPendingGame()
    {
        _output.WriteLine(ServerClientProtocol.START_PENDING_GAME);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void showPiecesAtEnd(int show)
    {
        // The int is appended as decimal text, so the caller decides its meaning and digit count.
        string toServer = ServerClientProtocol.SHOW_PIECES_AT_END;
        toServer += show;
        _output.WriteLine(toServer);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void writeToStrategoGameChat(string message)
    {
        string toServer = ServerClientProtocol.STRATEGO_CHAT_AREA;
        toServer += message;
        _output.WriteLine(toServer);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void writeFinalized(BoardSquare[][] boardSquares, Player currentPlayer)
    {
        // The payload is the '%'-terminated board from encodeStrategoBoard, in which only
        // currentPlayer's own pieces carry a rank.
        string toServer = ServerClientProtocol.FINALIZE_BOARD;
        toServer += _protocol.encodeStrategoBoard(boardSquares, currentPlayer);
        _output.WriteLine(toServer);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void writePieceClicked(int index)
    {
        // The square index follows the code as decimal text.
        string toServer = ServerClientProtocol.PIECE_CLICKED + index;
        _output.WriteLine(toServer);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void writeChangeTurn()
    {
        string toServer = ServerClientProtocol.CHANGE_TURN;
        _output.WriteLine(toServer);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void proposeDraw(int draw)
    {
        string toServer = ServerClientProtocol.DRAW_REQUEST;
        toServer += draw;
        _output.WriteLine(toServer);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void writeMoveToServer(bool attackedUnit, int lastSquare, int newSquare)
    {
        string toServer = ServerClientProtocol.MOVING_PIECE;
        // The payload comes from encodeMovingPiece, so an attacking move from 12 to 22 sends the
        // MOVING_PIECE code followed by 112%22%.
        toServer += _protocol.encodeMovingPiece(attackedUnit, lastSquare, newSquare);
        _output.WriteLine(toServer);
        _output.Flush();
    }

    //--------------------------------------------------------------------
    public void leaveStrategoGame()
    {
        // The message is flushed before exit() closes the streams; writing after exit() would fail
        // on the closed writer.
        string toServer = ServerClientProtocol.LEAVE_STRATEGO_GAME;
        _output.WriteLine(toServer);
        _output.Flush();
        exit();
    }

    //--------------------------------------------------------------------
    public void exitServer()
    {
        // DOWN is sent only while connected, which also skips it when connectToHost never
        // connected; exit() runs either way.
        if (_clientSocket != null && _clientSocket.Connected)
        {
            _output.WriteLine(ServerClientProtocol.DOWN);
            _output.Flush();
        }
        exit();
    }

    //--------------------------------------------------------------------
    public void exit()
    {
        // The null-conditional calls let exit() run even when connectToHost failed before the
        // streams were created.
        _input?.Close();
        _output?.Close();
        _clientSocket.Close();
    }

    //--------------------------------------------------------------------
    public void run()
    {
        string fromServer;
        
        try
        {
            // Loops until the socket reports disconnected or ReadLine returns null at end of
            // stream; a read error throws into the catch below.
            while (_clientSocket.Connected && (fromServer = _input.ReadLine()) != null)
            {
                // Lines without the header are ignored. The character at HEADER_LENGTH picks the
                // group, and lobby replies in group 0 carry a second digit at HEADER_LENGTH + 1,
                // with some adding a third at HEADER_LENGTH + 2.
                if (fromServer.StartsWith(ServerClientProtocol.HEADER))
                {
                    switch (fromServer[ServerClientProtocol.HEADER_LENGTH])
                    {
                        //THIS STATE DEALS WITH ANYTHING HAVING TO DO WITH THE MAIN MENU CLIENT-SERVER COMMUNICATION
                        case '0':
                            switch (fromServer[ServerClientProtocol.HEADER_LENGTH + 1])
                            {
                                case '0': //Exit server
                                break;

                                //INITIAL REPLY TO CHECK NAME
                                case '1':
                            
                                if (fromServer[ServerClientProtocol.HEADER_LENGTH + 2] == '0') //Name was allowed to be played with
                                {
                                    _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.createServerScreenDelegate(_loadingScreen.createServerScreen));
                                    // Client names start after the flag digit, at HEADER_LENGTH +
                                    // 3.
                                    _protocol.decodeClientNames(fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 3));
                                    _loadingScreen.setPlayerNamesBox(_protocol.getClientNames());
                                }
                                else
                                {
                                    exit();
                                    if (_loadingScreen.isFailureScreenShowing())
                                    {
                                        _loadingScreen.setFailureScreenMessage("That name is already taken.\nEnter a different name.");
                                    }
                                    else
                                    {
                                        _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.createFailureScreenDelegate(_loadingScreen.createFailureScreen), new object[] { "That name is already taken.\nEnter a different name." });
                                    }
                                }
                                break;

                                //UPDATE CLIENT NAME
                                case '2':
                                // The updated name list starts right after the two code digits.
                                _protocol.decodeClientNames(fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 2));
                                _loadingScreen.setPlayerNamesBox(_protocol.getClientNames());
                                break;

                                //UPDATE SERVER CHAT AREA
                                case '3':
                                // The chat payload is name%message%; it is decoded into _protocol
                                // and read back at once.
                                _protocol.decodeServerChatFieldVariables(fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 2));
                                _loadingScreen.setChatBoxText(_protocol.getPlayerName(), _protocol.getMessage());
                                break;

                                case '4':
                                if (fromServer[ServerClientProtocol.HEADER_LENGTH + 2] == '0') //name is not valid
                                {
                                    _loadingScreen.setFailureScreenMessage ("Game name is already taken");
                                }
                                else
                                {
                                    // Game name accepted: this client sends its local checkbox
                                    // values, such as 101, before switching to the host screen.
                                    _output.WriteLine(ServerClientProtocol.INITIAL_LOCAL_CHECKBOX_VALUES
                                                               + _protocol.encodeCheckBoxValues(_loadingScreen.getCheckBoxValues()));
                                    _output.Flush();
                                    _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.createServerScreenHostDelegate(_loadingScreen.createServerScreenHost));
                                }
                                break;

                                case '5':
                                // The payload is name% followed by flag characters. The name is
                                // read up to '%', then decodeCheckBoxValues takes the next three
                                // characters, so g1%101 gives g1 with true, false, true.
                                string name = "";
                                int index = ServerClientProtocol.HEADER_LENGTH + 2;
                                while (fromServer[index] != '%')
                                {
                                    name += fromServer[index];
                                    index++;
                                }
                                index++;

                                _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.createServerScreenClientDelegate(_loadingScreen.createServerScreenClient),
                                                                        new object[] {name, _protocol.decodeCheckBoxValues(fromServer.Substring(index))});
                                break;

                                case '6':
                                // The third digit is 0 for a canceled game and 1 for a booted
                                // player; any other digit does nothing.
                                switch(fromServer[ServerClientProtocol.HEADER_LENGTH + 2])
                                {
                                    case '0'://Game canceled
                                    // The chat is cleared, the server screen is rebuilt, and then
                                    // the notice is written, each step through Invoke on the
                                    // loading form.
                                    _loadingScreen.getLoadingForm().Invoke(new MethodInvoker(delegate { _loadingScreen.getChatBox().Text = ""; }));                                  
                                    _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.createServerScreenDelegate(_loadingScreen.createServerScreen));
                                    _loadingScreen.getLoadingForm().Invoke(new MethodInvoker(delegate { _loadingScreen.getChatBox().Text = "Game has been canceled!"; }));
                                    break;

                                    case '1'://Joining Player Booted
                                    // Tells the server this client has left before it returns to
                                    // the server screen.
                                    leavePendingGame();
                                    _loadingScreen.getLoadingForm().Invoke(new MethodInvoker(delegate { _loadingScreen.getChatBox().Text = ""; }));                                  
                                    _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.createServerScreenDelegate(_loadingScreen.createServerScreen));
                                    _loadingScreen.getLoadingForm().Invoke(new MethodInvoker(delegate { _loadingScreen.getChatBox().Text = "Booted from game by host!"; }));
                                    break;
                                }
                                break;

                                case '7':
                                switch(fromServer[ServerClientProtocol.HEADER_LENGTH + 2])
                                {
                                    case '0': //Display games
                                    // The game list starts at HEADER_LENGTH + 3 in the
                                    // gameName%hostName% plus three flags layout, ending in '$'.
                                    // The three parallel lists are passed together.
                                    _protocol.decodeStrategoGame(fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 3));
                                    _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.createStrategoGameButtonsDelegate(_loadingScreen.createStrategoGameButtons),
                                                                            new object[] {_protocol.getGameNames(), _protocol.getHostNames(), _protocol.getCheckBoxValues()});
                                    break;

                                    case '1'://No games
                                    // The info box text keeps the Host and Game Name labels with
                                    // empty values.
                                    _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.setFindGameInfoBoxDelegate(_loadingScreen.setFindGameInfoBox), 
                                                                            new object[] {"No Games Found" + "\r\n\r\nHost: \r\n\r\nGame Name: "});
                                    break;
                                }
                                break;

                                case '8':
                                switch(fromServer[ServerClientProtocol.HEADER_LENGTH + 2])
                                {
                                    case '0': //No games found for joining
                                    _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.setFindGameInfoBoxDelegate(_loadingScreen.setFindGameInfoBox),
                                                                            new object[] {"Game canceled" + "\r\n\r\nHost: \r\n\r\nGame Name: "});
                                    break;

                                    case '1'://Game is full
                                    _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.setFindGameInfoBoxDelegate(_loadingScreen.setFindGameInfoBox), 
                                                                            new object[] {"Game is full" + "\r\n\r\nHost: \r\n\r\nGame Name: "});
                                    break;

                                    case '2':
                                    // Names are '%'-terminated up to '$'; decodePlayerNames drops
                                    // any name that is not followed by '%'.
                                    _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.setPlayerLabelsDelegate(_loadingScreen.setPlayerLabels),
                                                                             new object[] {_protocol.decodePlayerNames(fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 3))});
                                    break;

                                    case '3':
                                    // A 1 at HEADER_LENGTH + 3 calls setPlayerBooting(false); any
                                    // other character passes true.
                                    if (fromServer[ServerClientProtocol.HEADER_LENGTH + 3] - '0' == 1)
                                    {
                                        _loadingScreen.setPlayerBooting(false);
                                    }
                                    else
                                    {
                                        _loadingScreen.setPlayerBooting(true);
                                    }
                                    break;
                                }
                                break;
                            
                                case '9': //Start Game
                                // Set before the game screen is created, so any later failure in
                                // this loop goes to gameOver instead of the lobby failure screen.
                                _inAGame = true;
                                _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.startGameDelegate(_loadingScreen.startGame), 
                                                                        new object[] {fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 2)});
                                break;
                            }
                        break;

                        //THIS STATE DEALS WITH ANYTHING HAVING TO DO WITH THE CHAT AREA
                        case '2':
                            // Everything after the group digit is appended to the in-game chat as
                            // it stands.
                            _gameLogic.getGameGraphics().appendToChatBox(fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 1));
                        break;

                        //THIS STATE DEALS WITH ANYTHING HAVING TO DO WITH THE BOARD
                        case '3':
                            // Owner digits are decoded from the viewpoint of getPlayers()[0],
                            // which swaps 1 and 2 when that player is not red.
                            _gameLogic.updateBoard(_protocol.decodeStrategoBoard(fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 1), _gameLogic.getPlayers()[0]));
                        break;

                        //THIS STATE DEALS WHEN THE OTHER PLAYER CLICKS A PIECE
                        case '4':
                            // The rest of the line must be a plain integer square index, otherwise
                            // Int32.Parse throws and the catch ends the session.
                            _gameLogic.getGameGraphics().setLastClickedSquare(Int32.Parse(fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 1)));
                        break;

                        //THIS STATE DEALS WITH UPDATING EVERYTHING AFTER A TURN
                        case '5':
                            // The getter values are gathered into the object array before Invoke,
                            // so displayResultsOfMove receives this message's values on the game
                            // form's thread.
                            _protocol.decodeStrategoUpdates(fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 1), _gameLogic.getPlayers()[0]);
                            _gameLogic.getGameGraphics().getGameForm().Invoke(new GameLogic.displayResultsOfMoveDelegate(_gameLogic.displayResultsOfMove), 
                                                       new object[] {_protocol.getOutCome(),
                                                                     _protocol.getLastSquare(),
                                                                     _protocol.getNewSquare(),
                                                                     _protocol.getOtherPiece(),
                                                                     _protocol.getBoardSquares()});
                        break;

                        //THIS STATE DEALS WITH SOMETHING IF A PLAYER QUITS OR PROPOSES A DRAW
                        case '6':
                            // Winner and win type are single digits followed by three
                            // '%'-terminated ints, and they are passed to checkGameOver on the
                            // game form's thread.
                            _protocol.decodeEndGame(fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 1));
                            _gameLogic.getGameGraphics().getGameForm().Invoke(new GameLogic.checkGameOverDelegate(_gameLogic.checkGameOver),
                                                       new object[] {_protocol.getWinningPlayer(),
                                                                     _protocol.getWinType(),
                                                                     _protocol.getLastSquare(),
                                                                     _protocol.getNewSquare(),
                                                                     _protocol.getOtherPiece()});
                        break;

                        case '7':
                            // The sub-code at HEADER_LENGTH + 1 selects the action: 0 advances the
                            // turn, 1 shows the finalized alert, and 2 carries a full piece board
                            // starting at HEADER_LENGTH + 2.
                            switch(fromServer[ServerClientProtocol.HEADER_LENGTH + 1])
                            {
                                case '0':
                                _gameLogic.nextTurn();
                                break;

                                case '1':
                                _gameLogic.getGameGraphics().getGameForm().Invoke(new GameGraphics.setPlayerFinalizedAlertDelegate(_gameLogic.getGameGraphics().setPlayerFinalizedAlert));
                                break;

                                case '2':
                                // Piece values in the 100s and 200s are swapped when the first
                                // player is not red, matching the offsets encodeStrategoBoard adds
                                // to ranks.
                                _gameLogic.updateBoardPieces(_protocol.decodeStrategoBoardPieces(fromServer.Substring(ServerClientProtocol.HEADER_LENGTH + 2), _gameLogic.getPlayers()[0]));
                                break;
                            }
                        break;

                        case '8':
                        // No payload is read; checkGameOver gets fixed arguments, with NO_SQUARE
                        // for both squares and Piece.UNKNOWN for the other piece.
                        _gameLogic.getGameGraphics().getGameForm().Invoke(new GameLogic.checkGameOverDelegate(_gameLogic.checkGameOver),
                                                   new object[] {2,
                                                                 5,
                                                                 GameLogic.NO_SQUARE,
                                                                 GameLogic.NO_SQUARE,
                                                                 Piece.UNKNOWN});
                        break;

                        case '9':
                        // new object[2] passes two null arguments to displayPiece.
                        _gameLogic.getGameGraphics().getGameForm().Invoke(new GameGraphics.displayPieceDelegate(_gameLogic.getGameGraphics().displayPiece), new object[2]);
                        break;
                    }
                }
            }
            // Reaching this point with the socket still connected means ReadLine returned null.
            // Throwing sends that case to the same handler, while a loop that ended because
            // Connected turned false exits without any message.
            if (_clientSocket.Connected) //the server closed the connection
            {
                throw new IOException();
            }
        }
        catch (Exception) //the server is gone, or sent what could not be read
        {
            // Parse errors from any malformed payload land here too, and in every case exit() then
            // closes the streams and socket.
            if (!_inAGame)
            {
                _loadingScreen.getLoadingForm().Invoke(new LoadingScreen.createFailureScreenDelegate(_loadingScreen.createFailureScreen),
                                                       new object [] {"Server is down. Please try connecting later."});
            }
            else
            {
                _gameLogic.gameOver(null, 6);
            }
            exit();
        }
    }
}
