/*
 * Hosts a CefSharp Chromium browser in a docked user control, creating and driving it through
 * reflection. The CefSharp assemblies are then needed only at runtime, when CefSharp.dll is found.
 * OnLoad passes the host form and a completion callback to DataWeb.ExistsCefSharp, and the
 * callback hands off to DataWeb.DoCompleted on the UI thread. LoadUrl builds the browser on first
 * use and reuses it after that.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using System.Reflection;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class UserWeb : UserBase, ISubItem
    {
        /// <summary>
        /// Browser instance, typed as Control because its class is resolved only by name.
        /// </summary>
        Control web = null;
        public UserWeb()
        {
            InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // UserWeb
            //
            this.AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Name = "UserWeb";
            this.Size = new System.Drawing.Size(1511, 894);
            this.ResumeLayout(false);

        }
        #endregion
        public override void OnLoad()
        {
            try
            {
                DataWeb.ExistsCefSharp(Form, new EventCompleted(box_Completed));
            }
            catch (Exception ex) { Form.ShowWarning(ex); }
        }

        public void LoadUrl(string WebUrl, string id)
        {
            // Does nothing if CefSharp.dll is absent or the browser type cannot be resolved.
            if (Func.ExistsFile(Func.GetFullPath("CefSharp.dll")))
            {
                // The id is joined with "&", so WebUrl must already carry a query string.
                WebUrl = WebUrl + "&id=" + id;
                Type type = Type.GetType("CefSharp.WinForms.ChromiumWebBrowser,CefSharp.WinForms");
                if (type != null)
                {
                    // Later calls reuse the existing browser through its Load method; the first
                    // call creates it with the URL and docks it and this control to fill.
                    if (web != null) { MethodInfo m = type.GetMethod("Load"); m.Invoke(web, new object[] { WebUrl }); }
                    else
                    {
                        web = (Control)Activator.CreateInstance(type, new object[] { WebUrl });
                        web.Dock = DockStyle.Fill; Dock = DockStyle.Fill; this.Controls.Add(web);
                    }
                }
            }
        }

        private void box_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Invoke marshals the completion onto the UI thread before DataWeb.DoCompleted runs
            // with the host form.
            this.Invoke(new DoEventCompleted(DataWeb.DoCompleted), sender, e, Form);
        }

        #region ISubItem 成员
        /// <summary>
        /// Has nothing to persist, so saving always succeeds.
        /// </summary>
        public bool OnSave() { return true; }
        #endregion
    }
}
