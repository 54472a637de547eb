/*
 * Static state shared by every form: the found game process and its name, the round status, and
 * whether the own-plays bar shows.
 */
using System;

namespace QQGameRecord
{
    public enum EnumGameStatus { Nothing, Start, Prepare, Playing, End }

    public class GameVar
    {
        public static string GameProcessName = "";
        public static string GameName = "";
        public static EnumGameStatus euGameStatus = EnumGameStatus.Nothing;
        /// <summary>是否显示"己"条</summary>
        public static bool bShowSelf = false;
    }
}
