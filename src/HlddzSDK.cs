/*
 * Follows a running game session by polling another process's memory through MemHlddz, and mirrors
 * what it finds into FormBar and FormRemain windows. UpdateStatus drives everything, one poll per
 * call. It fixes the seat indices relative to the local seat, reads the hand counts and the
 * per-seat ready values, classifies the phase with GetGameStatus, and reacts mostly to phase
 * changes. Cards played are still read on every poll during play. Shared state lives in the static
 * HlddzVar and GameVar fields, and GetGameStatus itself writes the boss seat. getPAll builds the
 * full list of 54 card codes. Cards seen in the own hand, the bottom cards or plays are taken out
 * of it, which leaves the "not yet seen" list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QQGameRecord
{
    class HlddzSDK
    {
        /// <summary>
        /// CheckProcess sets this reader's pid at the top of every UpdateStatus call, and every
        /// later read in that call depends on it.
        /// </summary>
        MemHlddz memRead;
        FormMain frmMain;
        /// <summary>
        /// These windows are created lazily by FrmInit (frmMine in the Prepare branch) and stay
        /// null until then, so any code that calls into them depends on FrmInit having run for the
        /// current game.
        /// </summary>
        private FormBar frmLeft;
        private FormBar frmRight;
        private FormBar frmSelf;
        private FormBar frmMine;
        private FormRemain frmRemain;

        /// <summary>
        /// Hex codes of the cards most recently played by a seat, rebuilt each time that seat's
        /// count drops; frmTopPAdd is only cleared in GameEnd and PTopAll only in the End branch.
        /// </summary>
        public string[] frmLeftPAdd;
        public string[] frmRightPAdd;
        public string[] frmTopPAdd;
        public string[] PTopAll;
        public string[] frmMinePAdd;
        /// <summary>
        /// Null means the three bottom cards have not been read yet; the Playing handler reads them
        /// once per game and the End branch sets this back to null.
        /// </summary>
        public string[] arrPdi;

        /// <summary>
        /// When true, the transition into Prepare reads the own hand and shows it in frmMine.
        /// </summary>
        public bool bShowPre = true;
        /// <summary>
        /// Set by FrmInit and cleared at End; while false, FrmShow does nothing and ShowSingleFrm
        /// keeps frmSelf hidden.
        /// </summary>
        public bool bFrmShow = false;
        public string GameStatus = "等待开始";
        public int TableNo = 0;
        public String NameSelf = "";
        public String NameTop = "";
        /// <summary>
        /// On entering Playing this becomes the same list object as HlddzVar.listPAll, so a change
        /// made through one is seen through the other until End or GameEnd replaces them.
        /// </summary>
        public List<String> frmRemainShow = new List<String>();
        public int[] iReady = new int[3];
        public HlddzSDK()
        {
            memRead = new MemHlddz();
        }
        public HlddzSDK(FormMain formMain)
        {
            memRead = new MemHlddz();
            frmMain = formMain;
        }
        /// <summary>
        /// Meant to be called repeatedly. The order of steps matters: seats must be mapped before
        /// counts are read, because GetPNum indexes by the relative seat fields. Counts and ready
        /// values must be stored before GetGameStatus reads them. The phase branches must run
        /// before the event section, which keys on the stored GameVar.euGameStatus.
        /// </summary>
        public void UpdateStatus()
        {
            if (memRead.CheckProcess(GameVar.GameProcessName))
            {
                int intSeat = memRead.GetMySeat();
                #region 座位
                // The mapping is recomputed only when the read seat differs from the stored one,
                // and GameEnd sets intSeatMine to -1 to force a remap. Left is the next index
                // after mine modulo 3, and right is the one after that; for example, seat 1 gives
                // left 2 and right 0. A value outside 0..2 changes intSeat only.
                if (HlddzVar.intSeatMine != intSeat)
                {
                    HlddzVar.intSeat = intSeat;
                    if (HlddzVar.intSeat == 0)
                    {
                        HlddzVar.intSeatMine = 0;
                        HlddzVar.intSeatLeft = 1;
                        HlddzVar.intSeatRight = 2;
                    }
                    else if (HlddzVar.intSeat == 1)
                    {
                        HlddzVar.intSeatMine = 1;
                        HlddzVar.intSeatLeft = 2;
                        HlddzVar.intSeatRight = 0;
                    }
                    else if (HlddzVar.intSeat == 2)
                    {
                        HlddzVar.intSeatMine = 2;
                        HlddzVar.intSeatLeft = 0;
                        HlddzVar.intSeatRight = 1;
                    }
                }
                #endregion

                #region GET Numbers
                // Now-counts are the current hand sizes, and the non-Now fields are the last
                // counts already accounted for. Here they only ratchet upward (dealing takes 0 to
                // 17), and the Playing handler lowers them after recording plays, so the gap there
                // is the number of cards just played.
                HlddzVar.intPNowMineNum = memRead.GetMyPNum();
                HlddzVar.intPNowLeftNum = memRead.GetLeftPNum();
                HlddzVar.intPNowRightNum = memRead.GetRightPNum();
                if (HlddzVar.intPLeftNum < HlddzVar.intPNowLeftNum)
                    HlddzVar.intPLeftNum = HlddzVar.intPNowLeftNum;
                if (HlddzVar.intPRightNum < HlddzVar.intPNowRightNum)
                    HlddzVar.intPRightNum = HlddzVar.intPNowRightNum;
                if (HlddzVar.intPMineNum < HlddzVar.intPNowMineNum)
                    HlddzVar.intPMineNum = HlddzVar.intPNowMineNum;
                // One value per absolute seat 0..2, counted by GetGameStatus.
                HlddzVar.ready = memRead.GetReady();

                #endregion

                #region 逻辑部分
                // Start runs GameNew on every poll it is returned, not only on the transition, so
                // the counts stay reset until the phase moves on.
                EnumGameStatus euGame = GetGameStatus();
                if (euGame == EnumGameStatus.Start)
                {
                    GameNew();
                    GameVar.euGameStatus = EnumGameStatus.Start;
                    GameStatus = "新牌局";
                }
                else if (euGame == EnumGameStatus.Prepare)
                {
                    // Work here happens only on the transition into Prepare.
                    if (GameVar.euGameStatus != EnumGameStatus.Prepare)
                    {
                        if (bShowPre)
                        {
                            // GetMyPAll reads intPNowMineNum slots, so the count is forced to 17
                            // first; the next poll reads the real count again.
                            HlddzVar.intPNowMineNum = 17;
                            HlddzVar.listMyPAll = memRead.GetMyPAll();
                            // 显示自己手上的牌
                            if (frmMine == null) frmMine = new FormBar();
                            frmMine.Left = (Screen.PrimaryScreen.WorkingArea.Width - frmMine.Width) / 2;
                            frmMine.Top = (Screen.PrimaryScreen.WorkingArea.Height) - 80;
                            frmMine.Show();
                            frmMine.ShowP("我的牌", HlddzVar.listMyPAll);
                        }
                        GameStatus = "准备中";
                        GameVar.euGameStatus = EnumGameStatus.Prepare;
                        FrmInit();
                    }
                }
                else if (euGame == EnumGameStatus.Playing)
                {
                    if (GameVar.euGameStatus != EnumGameStatus.Playing)
                    {
                        // Arriving straight from Prepare, the windows are already set up; from any
                        // other phase FrmInit runs here so that frmRemain exists before InitView
                        // below.
                        if (GameVar.euGameStatus != EnumGameStatus.Prepare)
                            FrmInit();
                        // listPAll is normally filled by GameNew; it is rebuilt here when the
                        // Start branch did not fill it, and the own hand is read if Prepare did
                        // not capture it.
                        if (HlddzVar.listPAll == null || HlddzVar.listPAll.Count == 0)
                            HlddzVar.listPAll = getPAll();
                        if (HlddzVar.listMyPAll == null)
                            HlddzVar.listMyPAll = memRead.GetMyPAll();
                        GameStatus = "进行中";
                        // 刷新剩余的牌
                        for (int i = 0; i < HlddzVar.listMyPAll.Count; i++)
                        {
                            int iIdx = HlddzVar.listPAll.IndexOf(HlddzVar.listMyPAll[i]);
                            if (iIdx >= 0)
                                HlddzVar.listPAll.RemoveAt(iIdx);
                        }
                        frmRemainShow = HlddzVar.listPAll;
                        frmRemain.InitView(frmRemainShow, false);
                        GameVar.euGameStatus = EnumGameStatus.Playing;
                        // The own-hand bar is only for the Prepare phase, so it is emptied and
                        // hidden once play begins.
                        if (frmMine != null)
                        {
                            frmMine.PClear();
                            frmMine.Hide();
                        }
                    }
                }
                else if (euGame == EnumGameStatus.End)
                {
                    // Runs on every poll classified End. Clearing euBoss here makes GetGameStatus
                    // stop returning End on the following polls.
                    GameStatus = "结束";
                    GameVar.euGameStatus = EnumGameStatus.End;
                    HlddzVar.euBoss = HlddzVar.euSeat.none;
                    HlddzVar.listPAll = null;
                    FrmClear();
                    FrmHide();
                    this.bFrmShow = false;
                    PTopAll = null;
                    arrPdi = null;
                }
                #endregion

                #region 处理事件
                // The handlers key on the stored phase, which persists between transitions, so the
                // Playing handler runs on every poll during play.
                if (GameVar.euGameStatus == EnumGameStatus.Start)
                {
                    //扑克移动没有动作
                }
                else if (GameVar.euGameStatus == EnumGameStatus.Prepare)
                {
                    //扑克移动没有动作
                }
                else if (GameVar.euGameStatus == EnumGameStatus.Playing)
                {
                    // The bottom cards are fetched once, when the boss is first known. For a left
                    // or right boss they are shown on that seat's bar; for the local seat they are
                    // removed from the remaining list instead.
                    if (arrPdi == null && HlddzVar.euBoss != HlddzVar.euSeat.none)
                    {
                        arrPdi = memRead.GetPdi();
                        if (HlddzVar.euBoss == HlddzVar.euSeat.left)
                            frmLeft.ShowPdi(arrPdi);
                        else if (HlddzVar.euBoss == HlddzVar.euSeat.right)
                            frmRight.ShowPdi(arrPdi);
                        else if (HlddzVar.euBoss == HlddzVar.euSeat.mine)
                            frmRemain.RemoveP(arrPdi);
                    }
                    int iCard = 0;
                    // Example: left last accounted at 17 and now at 15 gives iLeftAdd 2. Two codes
                    // are read from that seat's play area at 12-byte steps, and the accounted
                    // count drops to 15.
                    int iLeftAdd = HlddzVar.intPLeftNum - HlddzVar.intPNowLeftNum;
                    int iRightAdd = HlddzVar.intPRightNum - HlddzVar.intPNowRightNum;
                    int iMineAdd = HlddzVar.intPMineNum - HlddzVar.intPNowMineNum;
                    if (iLeftAdd > 0)
                    {
                        // 左边出牌
                        frmLeftPAdd = new string[iLeftAdd];
                        for (int i = 0; i < iLeftAdd; i++)
                        {
                            iCard = memRead.GetPValue(HlddzAddr.POut[HlddzAddr.VerIdx, HlddzVar.intSeatLeft] + i * 12);
                            frmLeftPAdd[i] = iCard.ToString("X2");
                        }

                        HlddzVar.intPLeftNum = HlddzVar.intPNowLeftNum;
                        frmLeft.AddPdi(frmLeftPAdd);
                        frmRemain.RemoveP(frmLeftPAdd);
                    }
                    if (iRightAdd > 0)
                    {
                        // 右边出牌
                        frmRightPAdd = new string[iRightAdd];
                        for (int i = 0; i < iRightAdd; i++)
                        {
                            iCard = memRead.GetPValue(HlddzAddr.POut[HlddzAddr.VerIdx, HlddzVar.intSeatRight] + i * 12);
                            frmRightPAdd[i] = iCard.ToString("X2");
                        }

                        HlddzVar.intPRightNum = HlddzVar.intPNowRightNum;
                        frmRight.AddPdi(frmRightPAdd);
                        frmRemain.RemoveP(frmRightPAdd);
                    }
                    // Own plays go only to frmSelf and are not removed from frmRemain, because the
                    // own hand was already taken out of the remaining list when play began.
                    if (iMineAdd > 0)
                    {
                        // 自己出牌
                        frmMinePAdd = new string[iMineAdd];
                        for (int i = 0; i < iMineAdd; i++)
                        {
                            iCard = memRead.GetPValue(HlddzAddr.POut[HlddzAddr.VerIdx, HlddzVar.intSeatMine] + i * 12);
                            frmMinePAdd[i] = iCard.ToString("X2");
                        }

                        HlddzVar.intPMineNum = HlddzVar.intPNowMineNum;
                        frmSelf.AddP(frmMinePAdd);
                    }
                }
                #endregion
            }
            else
            {
                // When the process is not found, the phase becomes Nothing and the boss is
                // cleared; GameEnd also sets intSeatMine to -1 so that seats are remapped on the
                // next successful poll.
                GameVar.euGameStatus = EnumGameStatus.Nothing;
                GameVar.GameProcessName = "";
                HlddzVar.euBoss = HlddzVar.euSeat.none;
                GameStatus = " 游戏已经退出";
                GameEnd();
            }
            frmMain.SetInfoStr(GameVar.GameName + ":" + GameStatus);
        }
        /// <summary>
        /// Classifies the phase by fixed priority from the ready values and the hand counts, and as
        /// a side effect sets the boss seat. Ready values 0 to 5 each feed their own counter, and
        /// any other value counts for nothing. Example: ready {3,3,3} with mine 17, left 17, right
        /// 20 sums to 54, marks right as boss and returns Prepare.
        /// </summary>
        private EnumGameStatus GetGameStatus()
        {
            int iCountBlank = 0;
            int iCountDiZhu = 0;
            int iCountAdd = 0;
            int iCountReady = 0;
            int iCountNew = 0;
            int iCountPlaying = 0;
            for (int i = 0; i < HlddzVar.ready.Length; i++)
            {
                if (HlddzVar.ready[i] == 5)
                    iCountPlaying++;
                else if (HlddzVar.ready[i] == 4)
                    iCountNew++;
                else if (HlddzVar.ready[i] == 3)
                    iCountReady++;
                else if (HlddzVar.ready[i] == 2)
                    iCountAdd++;
                else if (HlddzVar.ready[i] == 1)
                    iCountDiZhu++;
                else if (HlddzVar.ready[i] == 0)
                    iCountBlank++;
            }

            int sumShow = HlddzVar.intPNowMineNum + HlddzVar.intPNowLeftNum + HlddzVar.intPNowRightNum;
            bool bShowThree = HlddzVar.intPNowMineNum > 0 && HlddzVar.intPNowLeftNum > 0 && HlddzVar.intPNowRightNum > 0;
            // Start takes priority whenever no boss is set and any seat reads 1 or 0.
            if (HlddzVar.euBoss == HlddzVar.euSeat.none && (iCountDiZhu > 0 || iCountBlank > 0))
                return EnumGameStatus.Start;
            else if (iCountReady > 0 || iCountNew > 0 || iCountAdd > 0)
            {
                // Once all 54 cards are counted, the seat holding 20 becomes boss, checked in the
                // order left, mine, right. Prepare is returned whether or not a boss was found.
                if (sumShow == 54)
                {
                    if (HlddzVar.intPNowLeftNum == 20) HlddzVar.euBoss = HlddzVar.euSeat.left;
                    else if (HlddzVar.intPNowMineNum == 20) HlddzVar.euBoss = HlddzVar.euSeat.mine;
                    else if (HlddzVar.intPNowRightNum == 20) HlddzVar.euBoss = HlddzVar.euSeat.right;
                }
                return EnumGameStatus.Prepare;
            }
            else if (iCountPlaying > 0 && HlddzVar.euBoss != HlddzVar.euSeat.none)
            {
                // Playing also needs a boss, so a 5 read before the boss is known falls through.
                return EnumGameStatus.Playing;
            }
            else if (!bShowThree && HlddzVar.euBoss != HlddzVar.euSeat.none)
                return EnumGameStatus.End;
            // Before this fallback, End is returned only when a boss is known and some count is
            // zero or below, for example a seat that has played out.
            return EnumGameStatus.Nothing;
        }
        /// <summary>
        /// Hides the side windows but not frmMine, which the Playing transition hides itself.
        /// </summary>
        public void FrmHide()
        {
            if (this.frmLeft != null) { this.frmLeft.Hide(); }
            if (this.frmRight != null) { this.frmRight.Hide(); }
            if (this.frmSelf != null) { this.frmSelf.Hide(); }
            if (this.frmRemain != null) { this.frmRemain.Hide(); }
        }
        /// <summary>
        /// Empties the same four windows that FrmHide hides.
        /// </summary>
        private void FrmClear()
        {
            if (this.frmLeft != null) { this.frmLeft.PClear(); }
            if (this.frmRight != null) { this.frmRight.PClear(); }
            if (this.frmSelf != null) { this.frmSelf.PClear(); }
            if (this.frmRemain != null) { this.frmRemain.PClear(); }
        }
        /// <summary>
        /// Reuses each window while it still exists and otherwise creates it owned by frmMain at x
        /// 20, with tops 38 px apart (88, 126, 164, 202). frmSelf is shown only when
        /// GameVar.bShowSelf is set. frmRemain gets PFu 1 only when it is created.
        /// </summary>
        private void FrmInit()
        {
            this.bFrmShow = true;
            if (this.frmLeft == null || !this.frmLeft.Created)
            {
                this.frmLeft = new FormBar("左");
                this.frmLeft.Owner = this.frmMain;
                this.frmLeft.Left = 20; this.frmLeft.Top = 88;
                this.frmLeft.Show();
            }
            else
            {
                this.frmLeft.PClear();
                this.frmLeft.ShowMsg("左");
                this.frmLeft.Show();
            }
            if (this.frmRight == null || !this.frmRight.Created)
            {
                this.frmRight = new FormBar("右");
                this.frmRight.Owner = this.frmMain;
                this.frmRight.Left = 20; this.frmRight.Top = 126;
                this.frmRight.Show();
            }
            else
            {
                this.frmRight.PClear();
                this.frmRight.ShowMsg("右");
                this.frmRight.Show();
            }
            if (this.frmSelf == null || !this.frmSelf.Created)
            {
                this.frmSelf = new FormBar("己");
                this.frmSelf.Owner = this.frmMain;
                this.frmSelf.Left = 20; this.frmSelf.Top = 164;
                if (GameVar.bShowSelf)
                    this.frmSelf.Show();
            }
            else
            {
                this.frmSelf.PClear();
                this.frmSelf.ShowMsg("己");
                if (GameVar.bShowSelf)
                    this.frmSelf.Show();
            }
            if (this.frmRemain == null || !this.frmRemain.Created)
            {
                this.frmRemain = new FormRemain("尚未出现");
                this.frmRemain.PFu = 1;
                this.frmRemain.Owner = this.frmMain;
                this.frmRemain.Left = 20; this.frmRemain.Top = 202;
                this.frmRemain.Show();
            }
            else
            {
                this.frmRemain.PClear();
                this.frmRemain.Show();
            }
        }
        /// <summary>
        /// Re-shows the windows only while a game set them up; windows that were never created or
        /// are disposed are skipped.
        /// </summary>
        public void FrmShow()
        {
            if (!this.bFrmShow) return;
            if (this.frmLeft != null && this.frmLeft.Created) { this.frmLeft.Show(); }
            if (this.frmRight != null && this.frmRight.Created) { this.frmRight.Show(); }
            if (this.frmSelf != null && this.frmSelf.Created)
            {
                if (GameVar.bShowSelf)
                    this.frmSelf.Show();
            }
            if (this.frmRemain != null && this.frmRemain.Created)
            {
                this.frmRemain.Show();
            }
        }
        /// <summary>
        /// Only "self" is handled; frmSelf is visible only when both GameVar.bShowSelf and bFrmShow
        /// are true.
        /// </summary>
        public void ShowSingleFrm(String tar)
        {
            if (this.frmSelf != null && tar == "self")
            {
                frmSelf.Visible = GameVar.bShowSelf && this.bFrmShow;
            }
        }
        /// <summary>
        /// -1 now-counts match no real count, and the accounted counts are zeroed so the first real
        /// reading ratchets them up instead of being taken as plays (0 minus 17 is negative).
        /// </summary>
        private void GameNew()
        {
            HlddzVar.intPNowMineNum = -1;
            HlddzVar.intPNowLeftNum = -1;
            HlddzVar.intPNowRightNum = -1;
            HlddzVar.intPMineNum = HlddzVar.intPLeftNum = HlddzVar.intPRightNum = 0;
            HlddzVar.listMyPAll = null;
            HlddzVar.listPAll = getPAll();
        }
        /// <summary>
        /// Clears the per-game arrays; the -1 seat differs from any read seat, which forces a remap
        /// on the next poll.
        /// </summary>
        public void GameEnd()
        {
            HlddzVar.intSeatMine = -1;
            frmRemainShow = new List<String>();
            frmLeftPAdd = null;
            frmRightPAdd = null;
            frmTopPAdd = null;
            frmMinePAdd = null;
        }
        /// <summary>
        /// Returns a new list of 54 two-digit hex codes each call: two single codes, then thirteen
        /// rows of four.
        /// </summary>
        private List<String> getPAll()
        {
            List<String> strPAll = new List<String>();
            strPAll.Add(0x0F.ToString("X2"));
            strPAll.Add(0x0E.ToString("X2"));
            for (int i = 0; i < 13; i++)
            {
                for (int j = 1; j <= 4; j++)
                {
                    int iT = 0;
                    // Row i gives low digit 2 for i=0, 1 for i=1 and 15-i otherwise (13 down to 3
                    // at i=12), and j supplies the high digit. For example, i=2 and j=3 give
                    // 3*16+13 = 0x3D.
                    if (i == 0)
                        iT = 2;
                    else if (i > 1)
                        iT = 15 - i;
                    else iT = 1;
                    strPAll.Add((j * 16 + iT).ToString("X2"));
                }
            }
            return strPAll;
        }
        /// <summary>获取自己的牌</summary>
        public string GetMp()
        {
            // Reads the hand fresh on each call, using whatever intPNowMineNum currently holds as
            // the count, and joins the codes with commas.
            return String.Join(",", memRead.GetMyPAll());
        }
    }
}
