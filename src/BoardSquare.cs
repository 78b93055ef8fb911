/// <summary>
/// Stores one board square's fixed id, the piece standing on it (null when the square is empty) and
/// the squares that can be reached from it in one move.
/// </summary>
public class BoardSquare
{
    private int _id;
    private Piece _piece;
    /// <summary>
    /// Starts as an empty array rather than null, and GameGraphics draws an empty square whose list
    /// is still empty in SkyBlue instead of Tan.
    /// </summary>
    private BoardSquare[] _oneMoveSquares = new BoardSquare[0];

    //--------------------------------------------------------------------
    public BoardSquare(int id)
    {
        _id = id;
    }

    //--------------------------------------------------------------------
    public int getId()
    {
        return _id;
    }

    //--------------------------------------------------------------------
    public void setOneMoveSquares(BoardSquare[] oneMoveSquares)
    {
        _oneMoveSquares = oneMoveSquares;
    }

    //--------------------------------------------------------------------
    public BoardSquare[] getOneMoveSquares()
    {
        return _oneMoveSquares;
    }

    //--------------------------------------------------------------------
    public Piece getPiece()
    {
        return _piece;
    }

    //--------------------------------------------------------------------
    public void setPiece(Piece piece)
    {
        _piece = piece;
    }
}
