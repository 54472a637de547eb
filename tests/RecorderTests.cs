/*
 * Drives the recorder end to end against the external stubs/HLDDZ process. Each test creates a
 * fresh main window with its timer stopped and calls the tick handler directly, so every status
 * change happens at a known step. Game sends text commands that set seat, hand, bottom cards,
 * counts, ready values and plays, and waits for each command to be acknowledged. Deal steps
 * through the new-round, preparing and playing states. Assertions read the private bar forms by
 * reflection and compare their label text.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using QQGameRecord;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QQGameRecord.Tests
{
    /// <summary>游戏替身 stubs/HLDDZ：每行一条命令，回 ok 后才算生效</summary>
    sealed class Game : IDisposable
    {
        readonly Process p;
        public Game()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs/HLDDZ"))) dir = Path.GetDirectoryName(dir);
            p = Process.Start(new ProcessStartInfo(Path.Combine(dir, "stubs/HLDDZ"))
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        }
        public void Send(params string[] lines)
        {
            // Each line must be answered with "ok" before the next is sent, so later reads see the
            // new state.
            foreach (string l in lines) { p.StandardInput.WriteLine(l); Assert.Equal("ok", p.StandardOutput.ReadLine()); }
        }
        /// <summary>
        /// Closing standard input lets the process end, and WaitForExit keeps it from outliving the
        /// test.
        /// </summary>
        public void Dispose() { p.StandardInput.Close(); p.WaitForExit(); }
    }

    public class RecorderTests : IDisposable
    {
        const string Hand = "0F 22 12 32 42 21 11 3D 2D 1C 2C 3B 1A 29 18 27 13", Bottom = "0E 15 36";
        readonly FormMain main;
        Game game;

        public RecorderTests()
        {
            // 每个测试像新启动的程序一样
            typeof(GameVar).TypeInitializer.Invoke(null, null);
            // Re-running the static initializers resets every field of GameVar and HlddzVar, as if
            // the program had just started.
            typeof(HlddzVar).TypeInitializer.Invoke(null, null);
            main = new FormMain();
            // The timer is stopped so that only Tick advances the state.
            main.timerGame.Stop();
            main.Show();
        }
        public void Dispose()
        {
            if (game != null) game.Dispose();
            // The forms are copied to a list first because disposing them changes OpenForms.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
        }

        string Tick() { main.timerGame_Tick(null, EventArgs.Empty); return main.lblInfo.Text; }
        /// <summary>
        /// This reads a private field of the HlddzSDK instance by name. It returns null if that bar
        /// was never created.
        /// </summary>
        Form Frm(string name) { return (Form)typeof(HlddzSDK).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main.hlddz); }
        /// <summary>
        /// Controls[0] is the label InitBar added.
        /// </summary>
        string Shown(string name) { return Frm(name).Controls[0].Text; }

        /// <summary>新牌局 → 准备中（boss 座位 20 张）→ 进行中</summary>
        void Deal(int seat, int boss)
        {
            game = game ?? new Game();
            game.Send("seat " + seat, "ready 0 0 0");
            Assert.Equal("斗地主:新牌局", Tick());
            int[] n = { 17, 17, 17 };
            // For example, seat 0 with landlord 1 sends counts 17 20 17. The bottom cards join the
            // hand only when the player is the landlord.
            n[boss] = 20;
            game.Send("hand " + Hand + (boss == seat ? " " + Bottom : ""), "bottom " + Bottom, "count " + string.Join(" ", n), "ready 3 3 3");
            Assert.Equal("斗地主:准备中", Tick());
            game.Send("ready 5 5 5");
            Assert.Equal("斗地主:进行中", Tick());
        }

        [Fact]
        public void Start_ShowsStatusLine()
        {
            Assert.True(main.Visible);
            Assert.Equal("等待开始", main.lblInfo.Text);
        }

        [Fact]
        public void FindGame_FollowsIt_AndLooksAgainAfterItQuits()
        {
            Assert.Equal("等待开始", Tick());
            Assert.Equal("", GameVar.GameProcessName);
            game = new Game();
            Assert.Equal("斗地主:新牌局", Tick());
            Assert.Equal("HLDDZ", GameVar.GameProcessName);
            game.Dispose();
            game = null;
            Assert.Equal("斗地主: 游戏已经退出", Tick());
            Assert.Equal("", GameVar.GameProcessName);
            game = new Game();
            Assert.Equal("斗地主:新牌局", Tick());
        }

        [Fact]
        public void NewRound_WhileBiddingWithoutLandlord_FullDeckLessMyHandRemains()
        {
            game = new Game();
            game.Send("hand " + Hand, "count 17 17 17", "ready 1 0 1");
            Assert.Equal("斗地主:新牌局", Tick());
            Deal(0, 1);
            // The player at seat 0 holds 0F and four 2s, so 大王:0/1 and 2:0/4. 0E is only among the
            // bottom cards of landlord 1, so 小王 stays 1/1.
            Assert.Equal("大王:0/1 小王:1/1 2:0/4 A:2/4 K:2/4 Q:2/4 J:3/4 10:3/4 9:3/4 8:3/4 7:3/4 6:4/4 5:4/4 4:4/4 3:3/4", Shown("frmRemain"));
        }

        [Fact]
        public void Prepare_ShowsMyDealtHand_AndOpensBars()
        {
            game = new Game();
            game.Send("seat 1", "ready 0 0 0");
            Tick();
            game.Send("hand " + Hand + " " + Bottom, "count 17 20 17", "ready 2 4 3");
            Assert.Equal("斗地主:准备中", Tick());
            Assert.Equal("我的牌 大王 2 2 2 2 A A K K Q Q J 10 9 8 7 3", Shown("frmMine"));
            Assert.True(Frm("frmMine").Visible && Frm("frmLeft").Visible && Frm("frmRight").Visible && Frm("frmRemain").Visible);
            Assert.Equal(HlddzVar.euSeat.mine, HlddzVar.euBoss);
        }

        [Fact]
        public void Playing_NotReachedWithoutLandlord()
        {
            game = new Game();
            // No seat or hand is sent and every count is 17, so there is no landlord and playing
            // is never reached.
            game.Send("count 17 17 17", "ready 3 3 3");
            Assert.Equal("斗地主:准备中", Tick());
            game.Send("ready 5 5 5");
            Assert.Equal("斗地主:准备中", Tick());
        }

        [Theory]
        [InlineData(0, 1, "frmLeft")]
        [InlineData(0, 2, "frmRight")]
        [InlineData(2, 2, null)]
        public void BottomCards_OnLandlordsBar_OrStruckWhenMine(int seat, int boss, string bar)
        {
            Deal(seat, boss);
            // When the player is the landlord (seat 2, landlord 2), the bottom cards are in the
            // hand, so the small joker is already counted out and no bar shows the bottom section.
            Assert.StartsWith(bar == null ? "大王:0/1 小王:0/1" : "大王:0/1 小王:1/1", Shown("frmRemain"));
            foreach (string b in new[] { "frmLeft", "frmRight" })
                Assert.Equal(b == bar, Shown(b).Contains("[底 小王 5 6]"));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void OpponentPlays_OnTheirBars_AndStruckFromRemain(int seat)
        {
            Deal(seat, (seat + 1) % 3);
            // Seat + 1 is the left bar and landlord, and seat + 2 is the right bar. The hand holds
            // one 3, and 23 33 is played, so the 3s drop to 1/4.
            game.Send("play " + (seat + 1) % 3 + " 0E 15", "play " + (seat + 2) % 3 + " 23 33");
            Tick();
            Assert.Equal("左 [底 6] 小王 5", Shown("frmLeft"));
            Assert.Equal("右 3 3", Shown("frmRight"));
            Assert.StartsWith("大王:0/1 小王:0/1", Shown("frmRemain"));
            Assert.EndsWith("5:3/4 4:4/4 3:1/4", Shown("frmRemain"));
        }

        [Fact]
        public void MyPlays_OnSelfBar_ShownOnlyWhileToggledOn()
        {
            Deal(0, 1);
            game.Send("play 0 22 12");
            Tick();
            Assert.False(Frm("frmSelf").Visible);
            // Plays go onto the self bar even while it is hidden.
            Assert.Equal("己 2 2", Shown("frmSelf"));
            main.chkSelf.Checked = true;
            Assert.True(Frm("frmSelf").Visible);
            main.chkSelf.Checked = false;
            Assert.False(Frm("frmSelf").Visible);
        }

        [Fact]
        public void End_WhenASeatHasNoCards_ClearsAndHidesBars_NextRoundStartsClean()
        {
            Deal(0, 2);
            game.Send("play 1 23 33");
            Tick();
            // Seat 0 has no cards left, which ends the round.
            game.Send("ready 6 6 6", "count 0 15 20");
            Assert.Equal("斗地主:结束", Tick());
            Assert.Equal("右 ", Shown("frmRight"));
            Assert.False(Frm("frmLeft").Visible || Frm("frmRight").Visible || Frm("frmRemain").Visible);
            Deal(0, 1);
            // After a new deal the bar stays empty, so nothing carries over from the last round.
            Assert.Equal("右 ", Shown("frmRight"));
        }

        [Fact]
        public void MainWindow_HidesAndShowsBars_AndTurnsOffMyHandBar()
        {
            main.chkPre.Checked = false;
            Deal(0, 1);
            // With the box cleared before dealing, the my-hand bar is never created.
            Assert.Null(Frm("frmMine"));
            main.btnHide.PerformClick();
            Assert.False(Frm("frmLeft").Visible || Frm("frmRemain").Visible);
            main.btnShow.PerformClick();
            Assert.True(Frm("frmLeft").Visible && Frm("frmRemain").Visible);
        }

        [Fact]
        public void MyHandAsText()
        {
            Deal(0, 1);
            main.btnMp.PerformClick();
            // The hand comes back as its codes joined by commas.
            Assert.Equal(Hand.Replace(' ', ','), main.txtMp.Text);
        }

        [Fact]
        public void StrHelper_Helpers()
        {
            Assert.Equal("3,4,0", StrHelper.StrAddNum("1,2,x", 2));
            Hashtable t = StrHelper.ModifyTable(new Hashtable(), "A", "2");
            // The expected value shows that values for the same key add up: 2 + 3 + 0 = 5.
            Assert.Equal(5, StrHelper.ModifyTable(StrHelper.ModifyTable(t, "A", "3"), "A", "0")["A"]);
            Assert.Equal("a=1&b=9", StrHelper.ReplacePost("a=1&b=2%3", "b", "9"));
            Assert.InRange(StrHelper.RandomNum(5, 3), 3, 4);
            Assert.Equal("7", StrHelper.RandomNumStr(8, 7));
            Assert.Matches(@"^0\.\d+$", StrHelper.RandomQQNum());
        }

        [Fact]
        public void StrHelper_isP_AtEachSuitsEdges()
        {
            // Each pair of accepted values is bounded on both sides by rejected ones: 14–15,
            // 17–29, 33–45, 49–61 and 65–77.
            int[] yes = { 14, 15, 17, 29, 33, 45, 49, 61, 65, 77 }, no = { 13, 16, 30, 32, 46, 48, 62, 64, 78 };
            Assert.All(yes, p => Assert.True(StrHelper.isP(p)));
            Assert.All(no, p => Assert.False(StrHelper.isP(p)));
        }

        [Fact]
        public void MemApi_ReadsAndWritesTheGamesMemory()
        {
            game = new Game();
            game.Send("seat 2");
            int pid = MemApi.GetPidByProcessName("HLDDZ");
            Assert.Equal(2, MemApi.ReadMemoryValue(0x00500000, "HLDDZ"));
            MemApi.WriteMemoryValue(0x00500000, "HLDDZ", 0x00410042);
            // A value written through the name overload is read back through the pid overload, so
            // both overloads reach the same memory.
            Assert.Equal(0x00410042, MemApi.ReadMemoryValue(0x00500000, pid));
            Assert.Equal(0x41, MemApi.ReadMemoryByte(0x00500000, 2, pid));
            Assert.Equal("BA", MemApi.ReadMemoryString(0x004FFFF0, 0x10, pid));
        }
    }
}
