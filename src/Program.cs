/*
 * Entry point: runs the loading form on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;
public class Program
{
    //--------------------------------------------------------------------
    [STAThread]
    public static void Main()
    {
        Application.Run(new LoadingScreen().getLoadingForm());
    }
}
