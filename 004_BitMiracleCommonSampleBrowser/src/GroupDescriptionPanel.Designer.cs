namespace BitMiracle.Common.SampleBrowser
{
    partial class GroupDescriptionPanel
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GroupDescriptionPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Name = "GroupDescriptionPanel";
            this.SizeChanged += new System.EventHandler(this.GroupDescriptionPanel_SizeChanged);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
