/*
 * A modal prompt dialog that asks for a single value, either as free text or as a date from a
 * picker, and returns it as a string through Value. The constructors choose which input control is
 * used. Set Label, Rows, IsPassword and DtFormat before the form loads, because OnLoad reads them
 * once to pick the visible control, resize the window and center it. OK and Cancel close the
 * dialog with their own DialogResult.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
	/// <summary>
	/// 输入：当controlType为DateTimePicker时，属性DtFormat可设定输入格式，默认为"yyyy-MM-dd"。
	/// </summary>
	public class InputBox : FormBase
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		public System.Windows.Forms.TextBox txtInput;
		public System.Windows.Forms.TextBox txtPrompt;
		private int rows=1;	//允许输入的行数
		private ControlType controlType=ControlType.TextBox;
        public bool AllDate = false;
		private System.Windows.Forms.DateTimePicker dtInput;

		public InputBox()
		{
			InitializeComponent();
		}
        public InputBox(ControlType type) : this()
        {
            // This only stores the kind of input. Which control is visible is decided later, in
            // OnLoad.
            controlType = type;
        }
        /// <summary>
        /// InputType.Date maps to the date picker, and every other input type maps to the text box.
        /// </summary>
        public InputBox(string title, string label, InputType type) : this(type == InputType.Date ? ControlType.DateTimePicker : ControlType.TextBox)
        {
            Text = title;
            Label = label;
        }
		public InputBox(ControlType type,DateTimePickerFormat fmt):this()
		{
			controlType=type;
			dtInput.Format=fmt;
            // The Custom format needs a pattern to display anything, so this one adds the time of
            // day to the date.
            if (fmt == DateTimePickerFormat.Custom) dtInput.CustomFormat = "yyyy-MM-dd HH:mm:ss";
		}

		public string Label
		{
			get{ return txtPrompt.Text; }
			set{ txtPrompt.Text=value; }
		}
		public string Value
		{
			get
			{
				// Date values are formatted with DtFormat, so with the default format only the
				// date part is returned. Any control type not handled here falls back to the
				// trimmed text.
				switch(controlType)
				{
					case ControlType.TextBox:
						return txtInput.Text.Trim();
					case ControlType.DateTimePicker:
						return dtInput.Value.ToString(DtFormat);
				}
				return txtInput.Text.Trim();
			}
			set{
				// In text mode the whole text is selected, so the first keystroke replaces it. For
				// any other control type the assigned value is ignored.
				switch(controlType)
				{
					case ControlType.TextBox:
						txtInput.Text=value;
						txtInput.SelectAll();
						break;
					case ControlType.DateTimePicker:
						dtInput.Value=Func.ConvertDate(value);
						break;
				}
			}
		}
		public string DtFormat
		{
            get
            {
                // This returns "yyyy-MM-dd" for every non-Custom format, even when the picker
                // shows a longer one.
                return (dtInput.Format == DateTimePickerFormat.Custom) ? 
                    dtInput.CustomFormat : "yyyy-MM-dd";
            }
			set
			{
                // The pattern is stored before the picker switches to Custom, so the getter then
                // returns exactly this pattern.
                dtInput.CustomFormat=value;
				dtInput.Format=DateTimePickerFormat.Custom;
			}
		}
		public bool IsPassword{
			get{ return txtInput.PasswordChar!='\0'; }
			// A null character means no masking; true masks every character with an asterisk.
			set{ txtInput.PasswordChar=value?'*':'\0'; }
		}
		public int Rows
		{
			get
			{
				return rows;
			}
			set
			{
				rows=value;
			}
		}
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(gs != null)
				{
					gs.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.txtInput = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.txtPrompt = new System.Windows.Forms.TextBox();
			this.dtInput = new System.Windows.Forms.DateTimePicker();
			this.SuspendLayout();
			// 
			// txtInput
			// 
			this.txtInput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtInput.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.txtInput.Location = new System.Drawing.Point(25, 87);
			this.txtInput.Name = "txtInput";
			this.txtInput.Size = new System.Drawing.Size(396, 30);
			this.txtInput.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.btnOK.Location = new System.Drawing.Point(131, 173);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(98, 47);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "确定(&O)";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.btnCancel.Location = new System.Drawing.Point(235, 173);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(95, 47);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "取消(&C)";
			// 
			// txtPrompt
			// 
			this.txtPrompt.BackColor = System.Drawing.SystemColors.Control;
            this.txtPrompt.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtPrompt.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.txtPrompt.Location = new System.Drawing.Point(25, 32);
			this.txtPrompt.Name = "txtPrompt";
            this.txtPrompt.ReadOnly = true;
            this.txtPrompt.Multiline = true;
			this.txtPrompt.Size = new System.Drawing.Size(396, 48);
			this.txtPrompt.TabIndex = 9;
			this.txtPrompt.Text = "请输入：";
			// 
			// dtInput
			// 
			this.dtInput.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(134)));
			this.dtInput.Location = new System.Drawing.Point(131, 87);
			this.dtInput.Name = "dtInput";
			this.dtInput.Size = new System.Drawing.Size(160, 30);
			this.dtInput.TabIndex = 10;
			// 
			// InputBox
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(449, 232);
			this.Controls.Add(this.dtInput);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.txtPrompt);
			this.Controls.Add(this.txtInput);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputBox";
			this.Text = "输入";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

        public override void OnLoad()
        {
            txtInput.Visible = (controlType == ControlType.TextBox);
            dtInput.Visible = (controlType == ControlType.DateTimePicker);
            // An empty label is replaced by the window title followed by a full-width colon.
            if (Func.IsNull(Label)) Label = this.Text + "：";
            // Each row beyond the first adds 20 pixels; for example, Rows = 4 grows the form by
            // 60.
            if (rows > 1)
            {
                txtInput.Multiline = true;
                txtInput.ScrollBars = ScrollBars.Vertical;
                this.Height += 20 * (rows - 1);
            }
            else
            {
                // A single-row box still becomes multiline and grows by 200 pixels when its preset
                // text is longer than 50 characters.
                if (txtInput.Text.Length>50)
                {
                    txtInput.Multiline = true;
                    txtInput.ScrollBars = ScrollBars.Vertical;
                    this.Height += 200;
                }
            }
            // Centering runs after any resize, so the final height is used.
            this.Left = (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2;
            this.Top = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
            // These captions replace the designer captions and drop the Alt+O and Alt+C access
            // keys.
            btnOK.Text = "确定";
            btnCancel.Text = "取消";
            base.OnLoad();
        }
	}
}
