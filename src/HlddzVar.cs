/*
 * Static per-round values for the landlord game: the seat index of the player and of each
 * neighbour, card counts, each seat's ready value and who is landlord, plus tables of memory
 * addresses. HlddzAddr keeps one row per game version, picked by VerIdx, with one column per seat.
 */
using System;
using System.Collections.Generic;

namespace QQGameRecord
{
    public class HlddzVar
    {
        public enum euSeat { none, left, right, mine }
        /// <summary>
        /// A value of -1 marks a seat index that hasn't been read yet.
        /// </summary>
        public static int intSeat = -1;
        public static int intSeatMine = -1;
        public static int intSeatLeft = -1;
        public static int intSeatRight = -1;
        // 本局见过的最多张数，与当前张数之差就是刚出的牌
        public static int intPMineNum = 0;
        public static int intPLeftNum = 0;
        public static int intPRightNum = 0;
        public static int intPNowMineNum = 0;
        public static int intPNowLeftNum = 0;
        public static int intPNowRightNum = 0;
        /// <summary>
        /// There is one ready value per seat index, 0 to 2.
        /// </summary>
        public static int[] ready = new int[3];
        public static euSeat euBoss = euSeat.none;
        /// <summary>
        /// Both card lists start null until they are assigned.
        /// </summary>
        public static List<String> listMyPAll;
        public static List<String> listPAll;
    }

    /// <summary>游戏内存地址，每个版本一行，VerIdx 选行；座位下标 0..2</summary>
    public class HlddzAddr
    {
        /// <summary>
        /// VerIdx selects the row in every table below, so all tables must have a row for each
        /// version.
        /// </summary>
        public static int VerIdx = 0;
        public static int[] Seat = { 0x00500000 };
        public static int[,] Ready = { { 0x00500010, 0x00500014, 0x00500018 } };
        public static int[,] PNum = { { 0x00500020, 0x00500024, 0x00500028 } };
        // 牌与牌相隔 12 字节
        public static int[] MyP = { 0x00500040 };
        public static int[] Pdi = { 0x00500200 };
        public static int[,] POut = { { 0x00500300, 0x00500400, 0x00500500 } };
    }
}
