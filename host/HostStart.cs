using System;
using System.Diagnostics;
using CodeStage.AntiCheat.ObscuredTypes;
using Talletra.Logging;
using UnityEngine;
using UnityEngine.StandIn;

namespace GolfMini.Host
{
    /// <summary>
    /// What Unity does before and around the game: stored preferences that point the game at the
    /// server, the scenes, and the player loop.
    /// </summary>
    public static class HostStart
    {
        /// <summary>
        /// Registers the scenes and prefabs, opens the stored preferences, and points the game at
        /// the server (Custom endpoint "host:port"; the addresses the code names are never used).
        /// </summary>
        public static void Prepare(string serverEndpoint, string prefsFile)
        {
            var parts = (serverEndpoint ?? "").Split(':');
            int port;
            if (parts.Length != 2 || parts[0].Length == 0 || !int.TryParse(parts[1], out port))
                throw new ArgumentException("The server endpoint must be host:port, e.g. 127.0.0.1:5080, not '" + serverEndpoint + "'.");
            Scenes.Register();
            LaneScenes.Register();
            PlayerPrefs.FilePath = prefsFile;
            // A first launch resets every stored preference once ("PrefWasFixed" below 2); the
            // seeded endpoint must outlive that, as it would on an installed game.
            ObscuredPrefs.SetInt("PrefWasFixed", 2);
            ObscuredPrefs.SetInt("ServerEndpoint", (int)EServerEndpoint.Custom);
            ObscuredPrefs.SetString("CustomEndpoint", serverEndpoint);
        }

        /// <summary>Loads splash, the game's first scene.</summary>
        public static void LoadSplash()
        {
            Application.LoadLevel("splash");
        }

        /// <summary>Runs frames paced to real time until the game quits or the time limit passes.</summary>
        public static void Run(TimeSpan limit)
        {
            var clock = Stopwatch.StartNew();
            double next = 0;
            while (!Player.QuitRequested && clock.Elapsed < limit)
            {
                Player.Frame();
                next += Player.FrameStep;
                double wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }
    }

    /// <summary>Prints the game's log (Talletra logger, which also carries Debug.Log) to the console.</summary>
    public class ConsoleLogRepository : ILogRepository
    {
        private readonly FlatLogRepositoriesHelper _format = new FlatLogRepositoriesHelper();

        void ILogRepository.OpenSection(LogSection section) { Console.WriteLine(_format.FormatStartSectionMessage(section)); }
        void ILogRepository.CloseSection(LogSection section) { Console.WriteLine(_format.FormatClosedSectionMessage(section)); }
        void ILogRepository.AddLog(Log log) { Console.WriteLine(_format.FormatInfoMessage(log)); }
    }
}
