/*
 * Runs the salvager game; if any exception escapes it, runs a fallback game given that exception's
 * text.
 */
using System;
namespace SpaceSalvagerBeta
{
    static class Program
    {
        static void Main(string[] args)
        {
            try
            {
                using (SalvagerGame game = SalvagerGame.GetGame())
                    game.Run();
            }
            catch (Exception e)
            {
                // The first game is already disposed here, because its using block ends before
                // this catch runs.
                using (ExceptionGame expGame = new ExceptionGame(e.ToString()))
                    expGame.Run();
            }
        }
    }
}
