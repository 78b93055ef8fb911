/*
 * Wraps the colour that marks a player, which GameGraphics uses to paint that player's pieces and
 * to title the window.
 */
using System.Drawing;
public class Player
{
    private Color _playerColor;

    //--------------------------------------------------------------------
    public Player(Color playerColor)
    {
        _playerColor = playerColor;
    }

    //--------------------------------------------------------------------
    public Color getPlayerColor()
    {
        return _playerColor;
    }
}
