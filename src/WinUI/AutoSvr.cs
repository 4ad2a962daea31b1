/*
 * An MDI container that hosts one AutoSvrTree child and keeps one AutoSvrItem child window open
 * for each name in the tree's SVRS list. When the form loads, the tree is attached as a child and
 * shown. ShowItem compares the open item windows against SVRS: it closes the windows whose name is
 * gone, creates the missing ones, and places the listed windows on a three-column grid. A lazily
 * created static instance means callers share a single console form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using LitJson;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class AutoSvr : Form
    {
        public AutoSvr()
        {
            this.InitializeComponent();
        }

        private static AutoSvr _Instance;
        private AutoSvrTree tree = new AutoSvrTree();
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// This handler is wired to Load in InitializeComponent, so the tree becomes a child only
        /// once this form exists as an MDI container.
        /// </summary>
        private void AutoSvrTree_Load(object sender, EventArgs e)
        {
            tree.MdiParent = this;
            tree.Show();
        }

        public void ShowItem()
        {
            // Maps each SVR name to its window. Closed windows also stay in this map, but they are
            // never positioned, because the placement loop walks SVRS only.
            Dictionary<string, Form> fs = new Dictionary<string, Form>();
            foreach (Form f in MdiChildren)
            {
                if (f is AutoSvrItem)
                {
                    AutoSvrItem I = (AutoSvrItem)f;
                    fs.Add(I.SVR, I);
                    if (!tree.SVRS.Contains(I.SVR))
                    {
                        I.Close();
                    }
                }
            }
            // The slot counter starts at 1, so no item window is placed in slot (0,0).
            int i = 1;
            foreach (String svr in tree.SVRS)
            {
                if (!fs.ContainsKey(svr))
                {
                    AutoSvrItem item = new AutoSvrItem();
                    item.SVR = svr;
                    item.MdiParent = this;
                    item.StartPosition = FormStartPosition.Manual;
                    item.Show();
                    fs.Add(svr, item);
                }
                // Column is i % 3 and row is i / 3, each 400 pixels wide. For i = 1, 2, 3 this
                // gives (400,0), (800,0) and (0,400).
                fs[svr].Location = new Point(i % 3 * 400, i / 3 * 400);
                i++;
            }
        }

        /// <summary>
        /// The instance is created on first access and returned on every later access.
        /// </summary>
        public static AutoSvr Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = new AutoSvr();
                return AutoSvr._Instance;
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoSvr));
            this.SuspendLayout();
            // 
            // AutoSvr
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1224, 801);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.Name = "AutoSvr";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "服务控制台";
            this.Load += new System.EventHandler(this.AutoSvrTree_Load);
            this.ResumeLayout(false);
        }
    }
}
