#region Using Statements
using System;
using System.Windows.Forms;
#endregion

namespace SunBurnWaterEntitySample
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      // The using block disposes the game once Run returns.
      using (WaterEntityGame game = new WaterEntityGame())
      {
        game.Run();
      }
    }
  }
}
