/*
 * Shows one small always-on-top bar whose caption and label carry a title, the landlord's unplayed
 * bottom cards and a list of card codes turned into faces. Callers set the title with ShowMsg,
 * replace or extend the card list with ShowP, AddP and AddPdi, and empty both lists with PClear.
 * Every change ends in Draw, which rebuilds the whole label from strMsg, listPdi and listP. Face
 * turns a hex card code into a face, and FormRemain reuses both Face and InitBar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace QQGameRecord
{
    /// <summary>一条小窗：标题 + 牌面（左、右、己、我的牌）</summary>
    public class FormBar : Form
    {
        private Label lblP = new Label();
        private string strMsg = "";
        private List<String> listP = new List<String>();
        private List<String> listPdi = new List<String>();

        public FormBar() : this("") { }
        public FormBar(string msg)
        {
            // The label is docked into the form before ShowMsg, so the first Draw already writes
            // into a visible control.
            InitBar(this, lblP, 460);
            ShowMsg(msg);
        }
        /// <summary>小窗的样子：置顶的工具窗，一行文字</summary>
        internal static void InitBar(Form frm, Label lbl, int width)
        {
            frm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            frm.ShowInTaskbar = false;
            frm.TopMost = true;
            frm.StartPosition = FormStartPosition.Manual;
            // Only the width varies between bars; the client area is always one 24-pixel row.
            frm.ClientSize = new Size(width, 24);
            lbl.Dock = DockStyle.Fill;
            lbl.TextAlign = ContentAlignment.MiddleLeft;
            frm.Controls.Add(lbl);
        }
        /// <summary>牌的编码（十六进制）按低 4 位换成牌面</summary>
        public static string Face(string p)
        {
            // Only the low nibble picks the face, so "1D" and "3D" both give K (0x3D & 0x0F = 13).
            // Text that isn't hex makes Convert throw.
            int v = Convert.ToInt32(p, 16) & 0x0F;
            if (v == 15) return "大王";
            if (v == 14) return "小王";
            if (v == 13) return "K";
            if (v == 12) return "Q";
            if (v == 11) return "J";
            if (v == 1) return "A";
            // Faces 2 to 10 print as their number, and a low nibble of 0 prints "0".
            return v.ToString();
        }
        public void ShowMsg(string msg)
        {
            strMsg = msg;
            // The message is both the window caption and the start of the label text.
            this.Text = msg;
            Draw();
        }
        public void ShowP(string msg, List<String> p)
        {
            // The list is copied, so later changes to the caller's list don't reach the bar.
            listP = new List<String>(p);
            ShowMsg(msg);
        }
        public void PClear()
        {
            listP.Clear();
            listPdi.Clear();
            Draw();
        }
        public void AddP(string[] p)
        {
            listP.AddRange(p);
            Draw();
        }
        /// <summary>地主出的牌：同 AddP，出掉的底牌不再显示为手上的</summary>
        public void AddPdi(string[] p)
        {
            // Remove drops one matching code each time, compares whole strings and ignores codes
            // that aren't bottom cards. For example, bottom cards 0E 15 36 and a play of 0E 15
            // leave [底 6], while 小王 5 joins the played list.
            foreach (string s in p) listPdi.Remove(s);
            AddP(p);
        }
        /// <summary>地主的三张底牌</summary>
        public void ShowPdi(string[] p)
        {
            listPdi = new List<String>(p);
            Draw();
        }
        private void Draw()
        {
            string s = strMsg;
            // The bottom section appears only while some bottom card is still unplayed.
            if (listPdi.Count > 0) s += " [底 " + String.Join(" ", listPdi.ConvertAll(Face)) + "]";
            // With an empty card list the text ends in one space, e.g. "右 ".
            lblP.Text = s + " " + String.Join(" ", listP.ConvertAll(Face));
        }
    }
}
