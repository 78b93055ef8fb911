/*
 * Builds and runs the game window: a grid of buttons, ten per row, mirrors the board, next to a
 * status label, a chat area and the Finalize, Offer Draw and Yes/No buttons. Square clicks go
 * straight to GameLogic, and displayPiece repaints every button from the board's squares. Methods
 * that other threads may call go through runOnForm, so control changes happen on the form's
 * thread. ask and answer work as a pair and pass a yes or no reply to one stored callback.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
public class GameGraphics
{
    public delegate void setPlayerFinalizedAlertDelegate();
    public delegate void displayPieceDelegate(object sender, EventArgs e);

    /// <summary>
    /// Indexed by piece rank: FLAG 0 shows F, index 1 shows S, BOMB 11 shows B, and UNKNOWN 12
    /// shows empty text, so only the owner's colour is visible.
    /// </summary>
    private static readonly string[] RANK_LETTERS = { "F", "S", "2", "3", "4", "5", "6", "7", "8", "9", "10", "B", "" };

    private GameLogic _gameLogic;
    private Form _gameForm = new Form();
    /// <summary>
    /// One button per board square, where index i sits at row i / 10 and column i % 10; for
    /// example, square 23 is row 2, column 3, drawn at (130, 90).
    /// </summary>
    private Button[] _squares = new Button[GameLogic.NO_SQUARE];
    private Label _statusLabel;
    private TextBox _chatBox;
    private Button _yesButton;
    private Button _noButton;
    private Action<bool> _answer;
    /// <summary>
    /// Starts at the array length, which matches no button index, so no square is highlighted until
    /// setLastClickedSquare is called.
    /// </summary>
    private int _lastClickedSquare = GameLogic.NO_SQUARE;

    //--------------------------------------------------------------------
    public GameGraphics(GameLogic gameLogic, StrategoClient client, bool[] options)
    {
        _gameLogic = gameLogic;
        _gameForm.Text = "Stratego - " + gameLogic.getPlayers()[0].getPlayerColor().Name;
        _gameForm.ClientSize = new Size(700, 420);
        for (int i = 0; i < _squares.Length; i++)
        {
            // Copied into a per-iteration local so that each click handler reports its own index
            // rather than the loop variable's final value.
            int square = i;
            _squares[i] = add(new Button(), "square" + i, "", 10 + 40 * (i % 10), 10 + 40 * (i / 10), 40, 40);
            _squares[i].FlatStyle = FlatStyle.Flat;
            _squares[i].ForeColor = Color.White;
            _squares[i].Click += delegate { _gameLogic.squareClicked(square); };
        }
        _statusLabel = add(new Label(), "statusLabel", "Set up: click two of your pieces to swap them, then Finalize.", 420, 10, 270, 40);
        _chatBox = add(new TextBox(), "chatBox", "", 420, 55, 270, 230);
        _chatBox.Multiline = true;
        _chatBox.ReadOnly = true;
        _chatBox.ScrollBars = ScrollBars.Vertical;
        TextBox chatInput = add(new TextBox(), "chatInput", "", 420, 290, 270, 25);
        Button sendButton = add(new Button(), "sendButton", "Send", 420, 320, 130, 30);
        sendButton.Click += delegate
        {
            client.writeToStrategoGameChat(chatInput.Text);
            chatInput.Text = "";
        };
        // options[0] enables chat and options[1] enables draw offers, following the order of
        // LoadingScreen's check box values.
        chatInput.Enabled = sendButton.Enabled = options[0];
        Button finalizeButton = add(new Button(), "finalizeButton", "Finalize", 420, 355, 130, 30);
        finalizeButton.Click += delegate
        {
            // Disabled before finalizing, so this window can finalize the board only once.
            finalizeButton.Enabled = false;
            _gameLogic.finalizeBoard();
        };
        Button drawButton = add(new Button(), "drawButton", "Offer Draw", 560, 355, 130, 30);
        drawButton.Click += delegate { _gameLogic.offerDraw(); };
        drawButton.Enabled = options[1];
        _yesButton = add(new Button(), "yesButton", "Yes", 420, 390, 130, 25);
        _noButton = add(new Button(), "noButton", "No", 560, 390, 130, 25);
        _yesButton.Click += delegate { answer(true); };
        _noButton.Click += delegate { answer(false); };
        _yesButton.Visible = _noButton.Visible = false;
        // Closing the window is treated as leaving the game.
        _gameForm.FormClosing += delegate { _gameLogic.leaveGame(); };
        // Paints the starting board before the form is shown.
        displayPiece(null, null);
    }

    //--------------------------------------------------------------------
    public Form getGameForm()
    {
        return _gameForm;
    }

    //--------------------------------------------------------------------
    public void displayPiece(object sender, EventArgs e)
    {
        BoardSquare[][] boardSquares = _gameLogic.getBoard().getBoardSquares();
        for (int i = 0; i < _squares.Length; i++)
        {
            // Turns the flat button index back into the board's [row][column] layout.
            BoardSquare square = boardSquares[i / 10][i % 10];
            Piece piece = square.getPiece();
            _squares[i].Text = piece == null ? "" : RANK_LETTERS[piece.getRank()];
            // An occupied square takes its owner's colour, an empty square with no one-move
            // neighbours is SkyBlue, and any other empty square is Tan.
            _squares[i].BackColor = piece != null ? piece.getPlayer().getPlayerColor()
                                  : square.getOneMoveSquares().Length == 0 ? Color.SkyBlue : Color.Tan;
            // Every repaint resets all borders, so only the last clicked square keeps the thick
            // yellow border.
            _squares[i].FlatAppearance.BorderColor = i == _lastClickedSquare ? Color.Yellow : Color.Black;
            _squares[i].FlatAppearance.BorderSize = i == _lastClickedSquare ? 3 : 1;
        }
    }

    //--------------------------------------------------------------------
    public void setLastClickedSquare(int square)
    {
        // Marshalled because the call may come from a non-UI thread, and the whole board is
        // repainted so the earlier highlight is cleared.
        runOnForm(delegate
        {
            _lastClickedSquare = square;
            displayPiece(null, null);
        });
    }

    //--------------------------------------------------------------------
    public void appendToChatBox(string text)
    {
        runOnForm(delegate { _chatBox.AppendText(text + "\r\n"); });
    }

    //--------------------------------------------------------------------
    public void setPlayerFinalizedAlert()
    {
        appendToChatBox("Your opponent has finalized its board.");
    }

    //--------------------------------------------------------------------
    public void setStatus(string status)
    {
        _statusLabel.Text = status;
    }

    //--------------------------------------------------------------------
    public void ask(string question, Action<bool> answer)
    {
        appendToChatBox(question);
        // Only one pending question is kept, so a second ask replaces the callback before the
        // first question is answered.
        _answer = answer;
        _yesButton.Visible = _noButton.Visible = true;
    }

    //--------------------------------------------------------------------
    public void runOnForm(MethodInvoker method)
    {
        // Invoke blocks the caller until the delegate has run on the form's thread.
        if (_gameForm.InvokeRequired)
        {
            _gameForm.Invoke(method);
        }
        else
        {
            method();
        }
    }

    //--------------------------------------------------------------------
    private void answer(bool yes)
    {
        // The buttons are hidden before the callback runs, so one question cannot be answered
        // twice.
        _yesButton.Visible = _noButton.Visible = false;
        _answer(yes);
    }

    //--------------------------------------------------------------------
    private T add<T>(T control, string name, string text, int x, int y, int width, int height) where T : Control
    {
        control.Name = name;
        control.Text = text;
        control.Bounds = new Rectangle(x, y, width, height);
        _gameForm.Controls.Add(control);
        return control;
    }
}
