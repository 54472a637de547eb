/*
 * Keeps the card codes not yet seen in a round and shows how many of each face remain, from big
 * joker down to 3, out of the count a PFu-deck game holds. InitView loads or extends the list,
 * RemoveP strikes played codes and PClear empties it. Each change recounts from scratch in Draw.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QQGameRecord
{
    /// <summary>尚未出现的牌：每种牌面还剩几张 / PFu 副牌里的张数</summary>
    public class FormRemain : Form
    {
        /// <summary>几副牌</summary>
        public int PFu = 1;
        private Label lblP = new Label();
        private List<String> listP = new List<String>();
        /// <summary>
        /// This is the display order: jokers, then 2, A, K and down to 3.
        /// </summary>
        private static readonly int[] arrFace = { 15, 14, 2, 1, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3 };

        public FormRemain(string msg)
        {
            this.Text = msg;
            FormBar.InitBar(this, lblP, 680);
        }
        /// <summary>bAdd 为 false 时先清空，再记入 listShow</summary>
        public void InitView(List<String> listShow, bool bAdd)
        {
            if (!bAdd) listP.Clear();
            listP.AddRange(listShow);
            Draw();
        }
        public void RemoveP(string[] p)
        {
            // Each code removes only one equal string, and codes not in the list are ignored.
            foreach (string s in p) listP.Remove(s);
            Draw();
        }
        public void PClear()
        {
            listP.Clear();
            Draw();
        }
        private void Draw()
        {
            List<String> arr = new List<String>();
            // An empty list shows nothing at all rather than a row of zeros.
            if (listP.Count > 0)
                foreach (int f in arrFace)
                {
                    int n = listP.FindAll(p => (Convert.ToInt32(p, 16) & 0x0F) == f).Count;
                    // Faces go through "X2", so Face sees the same low nibble, e.g. 10 → "0A" →
                    // "10". Jokers total PFu and other faces PFu * 4, giving "A:2/4" for one deck.
                    arr.Add(FormBar.Face(f.ToString("X2")) + ":" + n + "/" + (f > 13 ? PFu : PFu * 4));
                }
            lblP.Text = String.Join(" ", arr);
        }
    }
}
