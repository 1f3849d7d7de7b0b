/*
 * Registers the mod with BepInEx and requires the Inscryption API plugin to be loaded. On Awake it
 * stores its instance and logger. Then it runs setup for the masks, cards, encounter and opponent
 * in that order, and applies every Harmony patch in the assembly.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace DaoTrinityBoss
{
    [BepInPlugin(Guid, "天道三神", "1.0.0")]
    [BepInDependency("cyantist.inscryption.api")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "DaoTrinityBoss";

        /// <summary>
        /// Resolves to the folder holding this mod's assembly.
        /// </summary>
        public static string ModDirectory
        {
            get { return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        public static Plugin Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }

        /// <summary>
        /// Instance and Log are set first, so both are already assigned when the Initialize calls
        /// and patches run.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            Log = Logger;
            DaoMasks.Initialize();
            DaoCards.Initialize();
            DaoBossEncounter.Initialize();
            DaoBossOpponent.Initialize();
            // PatchAll scans this assembly for Harmony patch classes and registers them under the
            // mod's Guid.
            new Harmony(Guid).PatchAll();
            Logger.LogInfo("天道三神加载完成：时钟牌、九阶段 Boss、台词表已就绪。");
        }
    }
}
