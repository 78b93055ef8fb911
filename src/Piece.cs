/// <summary>
/// Holds one piece's rank and its owning player, where the rank indexes GameGraphics' label table
/// from 0 to 12. The owner is fixed once created, but setRank can change the rank later.
/// </summary>
public class Piece
{
    public const int FLAG = 0;
    public const int SCOUT = 2;
    public const int BOMB = 11;
    /// <summary>
    /// GameGraphics shows a piece of this rank with empty text.
    /// </summary>
    public const int UNKNOWN = 12;

    private int _rank;
    private Player _player;

    //--------------------------------------------------------------------
    public Piece(int rank, Player player)
    {
        _rank = rank;
        _player = player;
    }

    //--------------------------------------------------------------------
    public int getRank()
    {
        return _rank;
    }

    //--------------------------------------------------------------------
    public void setRank(int rank)
    {
        _rank = rank;
    }

    //--------------------------------------------------------------------
    public Player getPlayer()
    {
        return _player;
    }
}
