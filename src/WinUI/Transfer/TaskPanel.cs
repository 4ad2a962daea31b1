/*
 * Shows a vertical stack of task rows that scrolls, one TaskPanelItem per operation, and updates
 * each row's icon, progress bar and status text as the operation moves on. AddOperation puts rows
 * below one another and tracks them in List, in the order they were added. StartOperation,
 * ProgressChanged and EndOperation find a row by its control name, "pnl" plus the Guid with its
 * dashes removed, and pass themselves to the UI thread through Invoke when called from another
 * thread. EndOperation may take a finished row away and move the later rows up.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

namespace Normetro.Frame.WinUI.Transfer
{
    public class TaskPanel : Panel
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ImageList imageList1;

        /// <summary>
        /// Rows in the order they were added. EndOperation relies on this order to know which rows
        /// sit below a removed one.
        /// </summary>
        public List<TaskPanelItem> List = new List<TaskPanelItem>();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The three image slots are used by index: 0 while running, 1 on success, 2 on failure.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskPanel));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // imageList1
            // 
            // The designer's image stream (right_arrow.gif, tick.ico, error.ico) is not in the tree: blank placeholders.
            for (int i = 0; i < 3; i++) this.imageList1.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "right_arrow.gif");
            this.imageList1.Images.SetKeyName(1, "tick.ico");
            this.imageList1.Images.SetKeyName(2, "error.ico");
            // 
            // TaskPanel
            // 
            this.AutoScroll = true;
            this.Size = new System.Drawing.Size(400, 18);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Top-left corner for the next row. It grows by one row height per add and shrinks by one
        /// per removal.
        /// </summary>
        private System.Drawing.Point NextPanelPoint = new System.Drawing.Point(0, 0);
        private int TaskPanelItemHeight = 70;
        public bool RemoveItemsWhenFinished = false;
        public bool RemoveItemsOnError = false;
        public bool AutoSizeForm = true;

        public TaskPanel()
        {
            InitializeComponent();
            // A throwaway item is built only to read its real height, so row spacing follows
            // TaskPanelItem rather than the default 70.
            TaskPanelItemHeight = new TaskPanelItem().Height;
        }

        public void AddOperation(TaskPanelOperation op)
        {
            lock (this)
            {

            Debug.WriteLine(string.Format("Adding panel with guid {0} for task {1}", op.Guid, op.Text));
            TaskPanelItem panel = new TaskPanelItem(op);
            // Each new operation starts as Waiting, even if its Status was set before.
            op.Status = TaskStatus.Waiting;
            panel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            panel.Location = NextPanelPoint;
            // Leaves 30 pixels on the right, which appears to keep room for the vertical scrollbar
            // that AutoScroll can show.
            panel.Width = this.Width - 30;
            this.Controls.Add(panel);
            
            List.Add(panel);

            // The parent is resized only from the second row on, capped at 550. With 70-pixel rows
            // and 3 rows the height is 80 + 210 = 290; at 7 rows 80 + 490 = 570 is capped to 550.
            if (AutoSizeForm && List.Count > 1)
            {
                this.Parent.Height = Math.Min(550, 80 + (TaskPanelItemHeight * List.Count));
            }

            NextPanelPoint.Y += TaskPanelItemHeight;
            }
        }

        delegate void StartOperationDelegate(string Guid);

        public void StartOperation(string Guid)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new StartOperationDelegate(StartOperation), Guid);
            }
            else
            {
                lock (this)
                {
                    // A Guid with no matching row is only logged, so calls for unknown or already
                    // removed rows do nothing.
                    TaskPanelItem panel = this.Controls["pnl" + Guid.Replace("-", "")] as TaskPanelItem;

                    if (panel == null)
                    {
                        Debug.WriteLine("Error task panel item not found for guid " + Guid);
                        return;
                    }

                    panel.op.Status = TaskStatus.Running;
                    panel.pictureBox1.Image = imageList1.Images[0];
                    panel.progressBar1.Visible = true;
                }
            }
        }

        delegate void EndOperationDelegate(string Guid, Exception ex);

        public void EndOperation(string Guid, Exception ex)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EndOperationDelegate(EndOperation), Guid, ex);
            }
            else
            {
                lock (this)
                {
                    Debug.WriteLine(string.Format("Removing panel with guid {0}", Guid));

                    TaskPanelItem panel = this.Controls["pnl" + Guid.Replace("-", "")] as TaskPanelItem;

                    if (panel == null)
                    {
                        Debug.WriteLine("Error task panel item not found for guid " + Guid);
                        return;
                    }

                    panel.progressBar1.Visible = false;

                    if (ex == null)
                    {
                        panel.op.Status = TaskStatus.Success;
                        panel.pictureBox1.Image = imageList1.Images[1];
                        panel.lblStatus.Text = "Complete";
                    }
                    else
                    {
                        panel.op.Status = TaskStatus.Failed;
                        panel.pictureBox1.Image = imageList1.Images[2];
                        panel.lblStatus.Text = ex.Message;
                    }

                    // Rows stay in place unless RemoveItemsWhenFinished is set; failed rows also
                    // need RemoveItemsOnError.
                    if (!RemoveItemsWhenFinished)
                        return;

                    if (!RemoveItemsOnError && ex != null)
                        return;

                    TaskPanelItem p = null;
                    int index = 0;

                    foreach (TaskPanelItem panelitem in List)
                    {
                        // index is raised before the check, so a match at position k leaves it at
                        // k+1. The decrement after removal sets it back to k, the first row that
                        // followed. With rows A,B,C and B ending, index goes 2 then 1, and C, now
                        // List[1], moves up one row height. With no match, index equals List.Count
                        // and no row moves.
                        index++;
                        if (panelitem.op.Guid == Guid)
                        {
                            p = panelitem;
                            break;
                        }
                    }

                    if (p != null)
                    {
                        List.Remove(p);
                        index--;
                    }

                    Control control = null;
                    foreach (Control pnl in this.Controls)
                    {
                        if (pnl.Name == "pnl" + Guid.Replace("-", ""))
                        {
                            control = pnl;
                            break;
                        }
                    }

                    if (control != null)
                        this.Controls.Remove(control);

                    // move the panels up
                    NextPanelPoint.Y -= TaskPanelItemHeight;
                    // Only rows after the removed one are shifted; rows with no matching control
                    // are skipped.
                    for (int i = index; i < List.Count; i++)
                    {
                        string name = "pnl" + List[i].op.Guid.Replace("-", "");
                        if (this.Controls[name] == null)
                        {
                            continue;
                        }
                        this.Controls[name].Top -= TaskPanelItemHeight;
                    }
                }
            }
        }

        delegate void ProgressChangedDelegate(string Guid, int ProgressPercentage, string Message);

        public void ProgressChanged(string Guid, int ProgressPercentage, string Message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ProgressChangedDelegate(ProgressChanged), Guid, ProgressPercentage, Message);
            }
            else
            {
                // Not locked, unlike the other handlers. The label is updated even when the
                // percentage is ignored.
                string name = "pnl" + Guid.Replace("-", "");

                if (this.Controls[name] == null)
                    return;

                TaskPanelItem p = this.Controls[name] as TaskPanelItem;

                p.lblStatus.Text = Message;
                // Percentages of 0 or less, or at or above the bar's Maximum, leave the bar
                // unchanged. The bar is hidden when the message contains "waiting" in any letter
                // case.
                if (ProgressPercentage > 0)
                {
                    if (ProgressPercentage < p.progressBar1.Maximum)
                    {
                        p.progressBar1.Value = ProgressPercentage;
                        p.progressBar1.Visible = Message.ToLower().IndexOf("waiting") < 0;
                    }
                }

            }
        }
    }
}
