/*
 * Builds the main window and drives the recorder from a one-second timer. While no game is known,
 * each tick looks for a process named HLDDZ. Once GameVar.GameProcessName is set, the tick hands
 * the work to the HlddzSDK instance, which is given this form so it can report status through
 * SetInfoStr. The check boxes and buttons only flip flags on GameVar or hlddz, or call its show,
 * hide and hand methods, so the window keeps no game state of its own.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QQGameRecord
{
    /// <summary>主窗口：状态行，各小窗的开关；定时找游戏进程并刷新</summary>
    public class FormMain : Form
    {
        internal HlddzSDK hlddz;
        internal Timer timerGame = new Timer();
        internal Label lblInfo = new Label();
        internal CheckBox chkSelf = new CheckBox();
        internal CheckBox chkPre = new CheckBox();
        internal Button btnHide = new Button();
        internal Button btnShow = new Button();
        internal Button btnMp = new Button();
        internal TextBox txtMp = new TextBox();

        public FormMain()
        {
            this.Text = "记牌器";
            this.ClientSize = new Size(420, 110);
            this.StartPosition = FormStartPosition.CenterScreen;
            // It is created before the controls because chkPre and the status line read its
            // bShowPre and GameStatus.
            hlddz = new HlddzSDK(this);
            FlowLayoutPanel pnl = new FlowLayoutPanel();
            pnl.Dock = DockStyle.Fill;
            chkSelf.Text = "显示己方出牌";
            chkSelf.AutoSize = true;
            chkSelf.Checked = GameVar.bShowSelf;
            // The shared flag is written before the "self" bar is requested, so that call sees the
            // new value. The tests expect the bar's visibility to follow the box.
            chkSelf.CheckedChanged += delegate { GameVar.bShowSelf = chkSelf.Checked; hlddz.ShowSingleFrm("self"); };
            chkPre.Text = "显示我的牌";
            chkPre.AutoSize = true;
            chkPre.Checked = hlddz.bShowPre;
            // This only sets the flag. The tests show that with it off before a deal, no my-hand
            // bar is ever created.
            chkPre.CheckedChanged += delegate { hlddz.bShowPre = chkPre.Checked; };
            btnHide.Text = "隐藏";
            btnHide.Click += delegate { hlddz.FrmHide(); };
            btnShow.Text = "显示";
            btnShow.Click += delegate { hlddz.FrmShow(); };
            btnMp.Text = "我的牌";
            btnMp.Click += delegate { txtMp.Text = hlddz.GetMp(); };
            txtMp.ReadOnly = true;
            txtMp.Width = 400;
            lblInfo.Dock = DockStyle.Bottom;
            pnl.Controls.AddRange(new Control[] { chkSelf, chkPre, btnHide, btnShow, btnMp, txtMp });
            this.Controls.Add(pnl);
            // The label is added after the Fill panel, so it is lower in z-order and docks first,
            // keeping its bottom strip. In the other order, the panel would take the whole client
            // area.
            this.Controls.Add(lblInfo);
            SetInfoStr(hlddz.GameStatus);
            timerGame.Interval = 1000;
            timerGame.Tick += timerGame_Tick;
            timerGame.Start();
        }
        public void SetInfoStr(string str)
        {
            lblInfo.Text = str;
        }
        /// <summary>没找到游戏时按进程名找，找到后每次刷新</summary>
        internal void timerGame_Tick(object sender, EventArgs e)
        {
            // The lookup runs only while no name is recorded. The tests expect the name to be
            // empty again after the game exits, so the search restarts on a later tick.
            if (GameVar.GameProcessName == "" && MemApi.GetPidByProcessName("HLDDZ") != 0)
            {
                GameVar.GameProcessName = "HLDDZ";
                GameVar.GameName = "斗地主";
            }
            // This also runs on the tick that finds the process, so the first status appears
            // without waiting another second.
            if (GameVar.GameProcessName != "")
                hlddz.UpdateStatus();
        }
    }
}
