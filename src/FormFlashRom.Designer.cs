namespace FireGenius
{
	partial class FormFlashRom
	{
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Button btCarica;
		private System.Windows.Forms.Button btOk;
		private System.Windows.Forms.Button btAnnulla;
		private System.Windows.Forms.Label lblNomeFile;
		private System.Windows.Forms.TextBox txtEsitoFlash;
		private System.Windows.Forms.ProgressBar progressBar1;

		public FormFlashRom()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.openFileDialog1=new System.Windows.Forms.OpenFileDialog();
			this.btCarica=new System.Windows.Forms.Button();
			this.btOk=new System.Windows.Forms.Button();
			this.btAnnulla=new System.Windows.Forms.Button();
			this.lblNomeFile=new System.Windows.Forms.Label();
			this.txtEsitoFlash=new System.Windows.Forms.TextBox();
			this.progressBar1=new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// btCarica
			this.btCarica.Location=new System.Drawing.Point(12,12);
			this.btCarica.Size=new System.Drawing.Size(90,25);
			this.btCarica.Text="Carica";
			this.btCarica.Click+=new System.EventHandler(this.btCarica_Click);
			// lblNomeFile
			this.lblNomeFile.Location=new System.Drawing.Point(110,17);
			this.lblNomeFile.Size=new System.Drawing.Size(370,20);
			// txtEsitoFlash
			this.txtEsitoFlash.Location=new System.Drawing.Point(12,45);
			this.txtEsitoFlash.Multiline=true;
			this.txtEsitoFlash.ReadOnly=true;
			this.txtEsitoFlash.ScrollBars=System.Windows.Forms.ScrollBars.Vertical;
			this.txtEsitoFlash.Size=new System.Drawing.Size(468,200);
			// progressBar1
			this.progressBar1.Location=new System.Drawing.Point(12,253);
			this.progressBar1.Size=new System.Drawing.Size(468,20);
			// btOk
			this.btOk.Location=new System.Drawing.Point(294,283);
			this.btOk.Size=new System.Drawing.Size(90,25);
			this.btOk.Text="OK";
			this.btOk.Click+=new System.EventHandler(this.btOk_Click);
			// btAnnulla
			this.btAnnulla.Location=new System.Drawing.Point(390,283);
			this.btAnnulla.Size=new System.Drawing.Size(90,25);
			this.btAnnulla.Click+=new System.EventHandler(this.btAnnulla_Click);
			// FormFlashRom
			this.ClientSize=new System.Drawing.Size(492,320);
			this.Controls.Add(this.btCarica);
			this.Controls.Add(this.lblNomeFile);
			this.Controls.Add(this.txtEsitoFlash);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.btOk);
			this.Controls.Add(this.btAnnulla);
			this.FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox=false;
			this.StartPosition=System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text="Flash";
			this.Load+=new System.EventHandler(this.FormFlashRom_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
