/*
 * Runs the pre-game window, a single form whose contents switch between a connect screen, a server
 * lobby and a pending-game screen. Each screen is rebuilt from scratch by newScreen into one
 * top-down flow panel. connect creates the StrategoClient, starts its run loop on a background
 * thread and sends the name for validation. The public create and set methods then rebuild or
 * update the screens, and several of them go through onForm so they can be called from another
 * thread. startGame hands control to a GameLogic window and hides this one.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
public class LoadingScreen
{
    /// <summary>
    /// These delegate types have the same signatures as the public screen methods with matching
    /// names.
    /// </summary>
    public delegate void createFailureScreenDelegate(string message);
    public delegate void createServerScreenDelegate();
    public delegate void createServerScreenHostDelegate();
    public delegate void createServerScreenClientDelegate(string gameName, bool[] checkBoxValues);
    public delegate void createStrategoGameButtonsDelegate(ArrayList gameNames, ArrayList hostNames, ArrayList checkBoxValues);
    public delegate void setFindGameInfoBoxDelegate(string info);
    public delegate void setPlayerLabelsDelegate(ArrayList playerNames);
    public delegate void startGameDelegate(string game);

    private Form _loadingForm = new Form();
    private FlowLayoutPanel _screen;
    private StrategoClient _client;
    private GameLogic _gameLogic;
    /// <summary>
    /// True only while the connect screen built by createFailureScreen is showing, and newScreen
    /// clears it.
    /// </summary>
    private bool _failureScreenShowing;
    /// <summary>
    /// Kept so that a rebuilt connect screen shows the last name typed.
    /// </summary>
    private string _playerName = "";
    /// <summary>
    /// A cached copy of the online player list, so createServerScreen can refill its box after a
    /// rebuild.
    /// </summary>
    private string _playerNames = "";
    /// <summary>
    /// Set by the Create Game button and used again by the host screen and by Cancel Game.
    /// </summary>
    private string _gameName = "";
    /// <summary>
    /// Stays null until a game button is clicked, and Join Game does nothing before then.
    /// </summary>
    private string _selectedGame;
    private Label _messageLabel;
    private Label _playerLabels;
    private TextBox _playerNamesBox;
    private TextBox _chatBox;
    private TextBox _findGameInfoBox;
    private CheckBox[] _checkBoxes;
    private FlowLayoutPanel _gameButtons;
    private Button _bootButton;
    private Button _startButton;

    //--------------------------------------------------------------------
    public LoadingScreen()
    {
        _loadingForm.Text = "Stratego";
        _loadingForm.ClientSize = new Size(820, 560);
        _loadingForm.FormClosing += delegate
        {
            // Tells the server the player is leaving only while still outside a game, because once
            // a game starts _gameLogic is set and this step is skipped.
            if (_gameLogic == null && _client != null && _client.isSocketConnected())
            {
                _client.exitServer();
            }
        };
        createFailureScreen("Enter your name and connect to the server.");
    }

    //--------------------------------------------------------------------
    public Form getLoadingForm()
    {
        return _loadingForm;
    }

    //--------------------------------------------------------------------
    public TextBox getChatBox()
    {
        return _chatBox;
    }

    //--------------------------------------------------------------------
    public bool isFailureScreenShowing()
    {
        return _failureScreenShowing;
    }

    //--------------------------------------------------------------------
    public void setFailureScreenMessage(string message)
    {
        // Marshalled onto the form's thread; _messageLabel is the label of whichever screen is
        // current.
        onForm(delegate { _messageLabel.Text = message; });
    }

    //--------------------------------------------------------------------
    public void createFailureScreen(string message)
    {
        newScreen();
        _messageLabel.Text = message;
        TextBox nameBox = add(new TextBox(), "nameBox", _playerName);
        addButton("connectButton", "Connect", delegate { connect(nameBox.Text); });
        _failureScreenShowing = true;
    }

    //--------------------------------------------------------------------
    public void createServerScreen()
    {
        newScreen();
        add(new Label(), "", "Players online:");
        _playerNamesBox = addBox("playerNamesBox", 100);
        _playerNamesBox.Text = _playerNames;
        addChat(false);
        add(new Label(), "", "New game: its name and options");
        TextBox gameNameBox = add(new TextBox(), "gameNameBox", "");
        // The order matters, because getCheckBoxValues and describeOptions read index 0 as chat, 1
        // as draw offers and 2 as showing pieces.
        _checkBoxes = new CheckBox[] { add(new CheckBox(), "chatCheckBox", "Game chat"),
                                       add(new CheckBox(), "drawCheckBox", "Draw offers"),
                                       add(new CheckBox(), "showCheckBox", "Show pieces at the end") };
        addButton("createButton", "Create Game", delegate
        {
            _gameName = gameNameBox.Text;
            _client.createPendingGame(_gameName);
        });
        add(new Label(), "", "Pending games:");
        addButton("findButton", "Find Games", delegate { _client.getListOfStrategoGames(); });
        _gameButtons = add(new FlowLayoutPanel(), "gameButtons", "");
        _gameButtons.AutoScroll = true;
        _findGameInfoBox = addBox("findGameInfoBox", 100);
        addButton("joinButton", "Join Game", delegate
        {
            if (_selectedGame != null)
            {
                _client.joinPendingGame(_selectedGame);
            }
        });
        addButton("exitButton", "Exit", delegate { _loadingForm.Close(); });
    }

    //--------------------------------------------------------------------
    public void createServerScreenHost()
    {
        // getCheckBoxValues runs before createPendingGameScreen clears the form and reads the
        // lobby's check boxes, so createServerScreen must have run first.
        createPendingGameScreen(_gameName, getCheckBoxValues());
        _bootButton = addButton("bootButton", "Boot Player", delegate { _client.bootPlayer(); });
        _startButton = addButton("startButton", "Start Game", delegate { _client.startPendingGame(); });
        addButton("cancelButton", "Cancel Game", delegate
        {
            _client.cancelPendingGame(_gameName);
            createServerScreen();
        });
        // Boot and Start stay disabled until setPlayerBooting(true) is called.
        setPlayerBooting(false);
    }

    //--------------------------------------------------------------------
    public void createServerScreenClient(string gameName, bool[] checkBoxValues)
    {
        createPendingGameScreen(gameName, checkBoxValues);
        addButton("leaveButton", "Leave Game", delegate
        {
            _client.leavePendingGame();
            createServerScreen();
        });
    }

    //--------------------------------------------------------------------
    public void createStrategoGameButtons(ArrayList gameNames, ArrayList hostNames, ArrayList checkBoxValues)
    {
        // Removes the buttons from any earlier search, so each call shows only the newest list.
        _gameButtons.Controls.Clear();
        // The three lists run in parallel, so entry i of each describes the same game, and each
        // checkBoxValues entry must be a bool[].
        for (int i = 0; i < gameNames.Count; i++)
        {
            // Declared inside the loop so that each button's handler captures its own name and
            // description.
            string gameName = (string)gameNames[i];
            string info = describeOptions((bool[])checkBoxValues[i]) + "\r\n\r\nHost: " + hostNames[i] + "\r\n\r\nGame Name: " + gameName;
            Button gameButton = new Button();
            gameButton.Name = "gameButton" + i;
            gameButton.Text = gameName;
            gameButton.Click += delegate
            {
                _selectedGame = gameName;
                setFindGameInfoBox(info);
            };
            _gameButtons.Controls.Add(gameButton);
        }
    }

    //--------------------------------------------------------------------
    public void setFindGameInfoBox(string info)
    {
        _findGameInfoBox.Text = info;
    }

    //--------------------------------------------------------------------
    public void setPlayerLabels(ArrayList playerNames)
    {
        // Every element must be a string or ToArray throws InvalidCastException, and an empty list
        // gives just "Players: ".
        _playerLabels.Text = "Players: " + String.Join(", ", (string[])playerNames.ToArray(typeof(string)));
    }

    //--------------------------------------------------------------------
    public void setPlayerBooting(bool booting)
    {
        onForm(delegate { _bootButton.Enabled = _startButton.Enabled = booting; });
    }

    //--------------------------------------------------------------------
    public void setPlayerNamesBox(string playerNames)
    {
        // Updates the cache and the visible box together, so a rebuilt lobby shows the same list.
        onForm(delegate { _playerNames = _playerNamesBox.Text = playerNames; });
    }

    //--------------------------------------------------------------------
    public void setChatBoxText(string playerName, string message)
    {
        onForm(delegate { _chatBox.AppendText(playerName + ": " + message + "\r\n"); });
    }

    //--------------------------------------------------------------------
    public bool[] getCheckBoxValues()
    {
        return new bool[] { _checkBoxes[0].Checked, _checkBoxes[1].Checked, _checkBoxes[2].Checked };
    }

    //--------------------------------------------------------------------
    public void startGame(string game)
    {
        // The first character is read as one digit, so "1..." passes 1 as GameLogic's second
        // argument, and the rest of the string is decoded into the game's option flags.
        _gameLogic = new GameLogic(_client, game[0] - '0', new ServerClientProtocol().decodeCheckBoxValues(game.Substring(1)));
        _client.setGameLogic(_gameLogic);
        // Closing the game window also closes this hidden main form, which ends Application.Run,
        // and because _gameLogic is set by then, FormClosing skips exitServer.
        _gameLogic.getGameGraphics().getGameForm().FormClosed += delegate { _loadingForm.Close(); };
        _gameLogic.getGameGraphics().getGameForm().Show();
        // Hidden rather than closed, because closing the main form would end the application.
        _loadingForm.Hide();
    }

    //--------------------------------------------------------------------
    private void connect(string playerName)
    {
        _playerName = playerName;
        _client = new StrategoClient(this);
        _client.connectToHost();
        if (_client.isSocketConnected())
        {
            // Copied into a local so the thread keeps running this client even if a later connect
            // replaces _client.
            StrategoClient client = _client;
            Thread clientThread = new Thread(delegate()
            {
                try
                {
                    client.run();
                }
                catch (InvalidOperationException)
                {
                    //the window that it reports to was closed: the user has left
                }
            });
            // A background thread, so it does not keep the process alive after the windows close.
            clientThread.IsBackground = true;
            clientThread.Start();
            // Reached only when the socket is connected, and the run thread has already started by
            // this point.
            _client.checkNameValidation(playerName);
        }
    }

    //--------------------------------------------------------------------
    private void createPendingGameScreen(string gameName, bool[] checkBoxValues)
    {
        newScreen();
        // Shows the game name first, then the three option lines from describeOptions.
        addBox("gameInfoBox", 60).Text = "Game Name: " + gameName + "\r\n" + describeOptions(checkBoxValues);
        _playerLabels = add(new Label(), "playerLabels", "Players: " + _playerName);
        addChat(true);
    }

    //--------------------------------------------------------------------
    private string describeOptions(bool[] checkBoxValues)
    {
        // Each flag prints as True or False, for example "Game chat: True", and the array needs at
        // least three entries.
        return "Game chat: " + checkBoxValues[0] + "\r\nDraw offers: " + checkBoxValues[1] + "\r\nShow pieces at the end: " + checkBoxValues[2];
    }

    //--------------------------------------------------------------------
    private void addChat(bool pendingGame)
    {
        add(new Label(), "", "Chat:");
        // _chatBox is replaced on every screen that has a chat area, so getChatBox returns the
        // current one.
        _chatBox = addBox("chatBox", 140);
        TextBox chatInput = add(new TextBox(), "chatInput", "");
        addButton("sendButton", "Send", delegate
        {
            // A pending-game screen sends to that game's chat, while the lobby sends to the server
            // chat.
            if (pendingGame)
            {
                _client.writeToPendingGameChatArea(_playerName, chatInput.Text);
            }
            else
            {
                _client.writeToServerChatArea(_playerName, chatInput.Text);
            }
            chatInput.Text = "";
        });
    }

    //--------------------------------------------------------------------
    private void newScreen()
    {
        _failureScreenShowing = false;
        // Removing the old controls lets each create method start from an empty form, though
        // fields such as _checkBoxes still refer to the removed controls.
        _loadingForm.Controls.Clear();
        _screen = new FlowLayoutPanel();
        _screen.Dock = DockStyle.Fill;
        _screen.FlowDirection = FlowDirection.TopDown;
        _loadingForm.Controls.Add(_screen);
        // Every screen starts with a message label at the top.
        _messageLabel = add(new Label(), "messageLabel", "");
    }

    //--------------------------------------------------------------------
    private T add<T>(T control, string name, string text) where T : Control
    {
        control.Name = name;
        control.Text = text;
        // A fixed width keeps every control aligned in the single top-down column.
        control.Width = 390;
        _screen.Controls.Add(control);
        return control;
    }

    //--------------------------------------------------------------------
    private TextBox addBox(string name, int height)
    {
        TextBox box = add(new TextBox(), name, "");
        box.Multiline = true;
        box.ReadOnly = true;
        box.ScrollBars = ScrollBars.Vertical;
        box.Height = height;
        return box;
    }

    //--------------------------------------------------------------------
    private Button addButton(string name, string text, EventHandler click)
    {
        Button button = add(new Button(), name, text);
        button.Click += click;
        return button;
    }

    //--------------------------------------------------------------------
    private void onForm(MethodInvoker method)
    {
        // The same thread check as GameGraphics.runOnForm: Invoke blocks until the method has run
        // on the form's thread.
        if (_loadingForm.InvokeRequired)
        {
            _loadingForm.Invoke(method);
        }
        else
        {
            method();
        }
    }
}
