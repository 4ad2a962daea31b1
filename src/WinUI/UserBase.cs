/*
 * Base for user controls placed on a FormBase. It defers OnLoad until runtime and reaches the host
 * form's FM, the shared User and the form's wait box.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 子项面板的基类（用户控件），放在某个 FormBase 上，借用其连接、缓存和等待框。
    /// </summary>
    public class UserBase : UserControl
    {
        protected IContainer components;

        public UserBase()
        {
            // The designer skips OnLoad, so code that needs a live connection runs only at
            // runtime.
            Load += delegate { if (!DesignMode) OnLoad(); };
        }

        public virtual void OnLoad() { }

        /// <summary>所在窗体</summary>
        public FormBase Form { get { return FindForm() as FormBase; } }

        /// <summary>
        /// Form is null until the control sits on a FormBase, so FM works only after the control
        /// has been placed.
        /// </summary>
        public FrameManager FM { get { return Form.FM; } }

        public User User { get { return FormBase.User; } }

        /// <summary>所在窗体的等待框，没有时新建一个</summary>
        public UserWait UserWait
        {
            get
            {
                // Searches nested controls as well. A new wait box is added once and then found
                // again on later calls.
                foreach (Control c in Form.Controls.Find("userWait1", true))
                    if (c is UserWait) return (UserWait)c;
                UserWait wait = new UserWait();
                wait.Name = "userWait1";
                Form.Controls.Add(wait);
                return wait;
            }
        }
    }
}
