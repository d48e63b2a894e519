/*
 * Modal dialog whose state lives in the shared Vars fields. The constructor copies
 * Vars.remoteIpList into the combo box once, so addresses added to the list later appear only in a
 * new instance of the dialog. The text starts at Vars.defaultRemoteIp. AcceptButton makes Enter do
 * the same as the OK button.
 */
using FileOnService.Defines;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FileOnService
{
    /// <summary>
    /// 选择或添加转移服务器的地址：确定后设置 Vars.defaultRemoteIp，新地址加入 Vars.remoteIpList，再回调 ShowIpDele。
    /// </summary>
    public class FrmRemteIp : Form
    {
        /// <summary>
        /// Set by the caller before the dialog is shown; if it is null, the chosen address reaches
        /// only Vars.
        /// </summary>
        public Action<string> ShowIpDele;
        Label label1;
        ComboBox cbIp;
        Button button1;

        IContainer components = null;
        public FrmRemteIp()
        {
            InitializeComponent();
            cbIp.Items.AddRange(Vars.remoteIpList.ToArray());
            cbIp.Text = Vars.defaultRemoteIp;
        }

        /// <summary>
        /// 确定按钮
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            string ip = cbIp.Text.Trim();
            Vars.defaultRemoteIp = ip;
            if (ip != "" && !Vars.remoteIpList.Contains(ip)) Vars.remoteIpList.Add(ip);
            ShowIpDele?.Invoke(ip);
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.cbIp = new ComboBox();
            this.button1 = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(30, 40);
            this.label1.Name = "label1";
            this.label1.Size = new Size(77, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "转移服务器：";
            // 
            // cbIp
            // 
            this.cbIp.Location = new Point(113, 37);
            this.cbIp.Name = "cbIp";
            this.cbIp.Size = new Size(160, 20);
            this.cbIp.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Location = new Point(113, 75);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "确定";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // FrmRemteIp
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(314, 121);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.cbIp);
            this.Controls.Add(this.label1);
            this.Name = "FrmRemteIp";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FrmRemteIp";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
