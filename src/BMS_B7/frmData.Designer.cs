namespace BMS_B7
{
    partial class frmData
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を、破棄しない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmData));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.tBoxModel = new System.Windows.Forms.TextBox();
            this.tBoxSerial = new System.Windows.Forms.TextBox();
            this.tBoxLotNo = new System.Windows.Forms.TextBox();
            this.tBoxUserID = new System.Windows.Forms.TextBox();
            this.tBoxCycle = new System.Windows.Forms.TextBox();
            this.tBoxCapacity = new System.Windows.Forms.TextBox();
            this.tBoxFfcDate = new System.Windows.Forms.TextBox();
            this.tBoxDisDate1 = new System.Windows.Forms.TextBox();
            this.tBoxDisLoad1 = new System.Windows.Forms.TextBox();
            this.tBoxDisTime1 = new System.Windows.Forms.TextBox();
            this.tBoxDisTemp1 = new System.Windows.Forms.TextBox();
            this.tBoxDisTemp2 = new System.Windows.Forms.TextBox();
            this.tBoxDisTime2 = new System.Windows.Forms.TextBox();
            this.tBoxDisLoad2 = new System.Windows.Forms.TextBox();
            this.tBoxDisDate2 = new System.Windows.Forms.TextBox();
            this.tBoxDisTemp3 = new System.Windows.Forms.TextBox();
            this.tBoxDisTime3 = new System.Windows.Forms.TextBox();
            this.tBoxDisLoad3 = new System.Windows.Forms.TextBox();
            this.tBoxDisDate3 = new System.Windows.Forms.TextBox();
            this.tBoxChgTemp3 = new System.Windows.Forms.TextBox();
            this.tBoxChgTime3 = new System.Windows.Forms.TextBox();
            this.tBoxChgCur3 = new System.Windows.Forms.TextBox();
            this.tBoxChgDate3 = new System.Windows.Forms.TextBox();
            this.tBoxChgTemp2 = new System.Windows.Forms.TextBox();
            this.tBoxChgTime2 = new System.Windows.Forms.TextBox();
            this.tBoxChgCur2 = new System.Windows.Forms.TextBox();
            this.tBoxChgDate2 = new System.Windows.Forms.TextBox();
            this.tBoxChgTemp1 = new System.Windows.Forms.TextBox();
            this.tBoxChgTime1 = new System.Windows.Forms.TextBox();
            this.tBoxChgCur1 = new System.Windows.Forms.TextBox();
            this.tBoxChgDate1 = new System.Windows.Forms.TextBox();
            this.tBoxMinVolCnt = new System.Windows.Forms.TextBox();
            this.tBoxMinVol = new System.Windows.Forms.TextBox();
            this.tBoxMinVolDate = new System.Windows.Forms.TextBox();
            this.tBoxhiLoadCnt = new System.Windows.Forms.TextBox();
            this.tBoxhiLoadPow = new System.Windows.Forms.TextBox();
            this.tBoxhiLoadDate = new System.Windows.Forms.TextBox();
            this.tBoxhiLoadCur = new System.Windows.Forms.TextBox();
            this.tBoxhiLoadVol = new System.Windows.Forms.TextBox();
            this.tBoxhiLoadTemp = new System.Windows.Forms.TextBox();
            this.tBoxLoTempT = new System.Windows.Forms.TextBox();
            this.tBoxLoTempDate = new System.Windows.Forms.TextBox();
            this.tBoxHiTempDate = new System.Windows.Forms.TextBox();
            this.tBoxHiTempT = new System.Windows.Forms.TextBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblTitle = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label14 = new System.Windows.Forms.Label();
            this.btnSetup = new System.Windows.Forms.Button();
            this.lblCell1 = new System.Windows.Forms.Label();
            this.tBoxCell1 = new System.Windows.Forms.TextBox();
            this.tBoxVer = new System.Windows.Forms.TextBox();
            this.lblVer = new System.Windows.Forms.Label();
            this.tBoxCell2 = new System.Windows.Forms.TextBox();
            this.lblCell2 = new System.Windows.Forms.Label();
            this.tBoxCell3 = new System.Windows.Forms.TextBox();
            this.lblCell3 = new System.Windows.Forms.Label();
            this.tBoxCell4 = new System.Windows.Forms.TextBox();
            this.lblCell4 = new System.Windows.Forms.Label();
            this.tBoxChid = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // tBoxModel
            // 
            this.tBoxModel.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxModel, "tBoxModel");
            this.tBoxModel.ForeColor = System.Drawing.Color.Black;
            this.tBoxModel.Name = "tBoxModel";
            this.tBoxModel.ReadOnly = true;
            this.tBoxModel.ShortcutsEnabled = false;
            this.tBoxModel.TabStop = false;
            // 
            // tBoxSerial
            // 
            this.tBoxSerial.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxSerial, "tBoxSerial");
            this.tBoxSerial.ForeColor = System.Drawing.Color.Black;
            this.tBoxSerial.Name = "tBoxSerial";
            this.tBoxSerial.ReadOnly = true;
            this.tBoxSerial.ShortcutsEnabled = false;
            this.tBoxSerial.TabStop = false;
            // 
            // tBoxLotNo
            // 
            this.tBoxLotNo.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxLotNo, "tBoxLotNo");
            this.tBoxLotNo.ForeColor = System.Drawing.Color.Black;
            this.tBoxLotNo.Name = "tBoxLotNo";
            this.tBoxLotNo.ReadOnly = true;
            this.tBoxLotNo.ShortcutsEnabled = false;
            this.tBoxLotNo.TabStop = false;
            // 
            // tBoxUserID
            // 
            this.tBoxUserID.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxUserID, "tBoxUserID");
            this.tBoxUserID.ForeColor = System.Drawing.Color.Black;
            this.tBoxUserID.Name = "tBoxUserID";
            this.tBoxUserID.ReadOnly = true;
            this.tBoxUserID.ShortcutsEnabled = false;
            this.tBoxUserID.TabStop = false;
            // 
            // tBoxCycle
            // 
            this.tBoxCycle.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxCycle, "tBoxCycle");
            this.tBoxCycle.ForeColor = System.Drawing.Color.Black;
            this.tBoxCycle.Name = "tBoxCycle";
            this.tBoxCycle.ReadOnly = true;
            this.tBoxCycle.ShortcutsEnabled = false;
            this.tBoxCycle.TabStop = false;
            // 
            // tBoxCapacity
            // 
            this.tBoxCapacity.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxCapacity, "tBoxCapacity");
            this.tBoxCapacity.ForeColor = System.Drawing.Color.Black;
            this.tBoxCapacity.Name = "tBoxCapacity";
            this.tBoxCapacity.ReadOnly = true;
            this.tBoxCapacity.ShortcutsEnabled = false;
            this.tBoxCapacity.TabStop = false;
            // 
            // tBoxFfcDate
            // 
            this.tBoxFfcDate.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxFfcDate, "tBoxFfcDate");
            this.tBoxFfcDate.ForeColor = System.Drawing.Color.Black;
            this.tBoxFfcDate.Name = "tBoxFfcDate";
            this.tBoxFfcDate.ReadOnly = true;
            this.tBoxFfcDate.ShortcutsEnabled = false;
            this.tBoxFfcDate.TabStop = false;
            // 
            // tBoxDisDate1
            // 
            this.tBoxDisDate1.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisDate1, "tBoxDisDate1");
            this.tBoxDisDate1.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisDate1.Name = "tBoxDisDate1";
            this.tBoxDisDate1.ReadOnly = true;
            this.tBoxDisDate1.ShortcutsEnabled = false;
            this.tBoxDisDate1.TabStop = false;
            // 
            // tBoxDisLoad1
            // 
            this.tBoxDisLoad1.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisLoad1, "tBoxDisLoad1");
            this.tBoxDisLoad1.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisLoad1.Name = "tBoxDisLoad1";
            this.tBoxDisLoad1.ReadOnly = true;
            this.tBoxDisLoad1.ShortcutsEnabled = false;
            this.tBoxDisLoad1.TabStop = false;
            // 
            // tBoxDisTime1
            // 
            this.tBoxDisTime1.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisTime1, "tBoxDisTime1");
            this.tBoxDisTime1.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisTime1.Name = "tBoxDisTime1";
            this.tBoxDisTime1.ReadOnly = true;
            this.tBoxDisTime1.ShortcutsEnabled = false;
            this.tBoxDisTime1.TabStop = false;
            // 
            // tBoxDisTemp1
            // 
            this.tBoxDisTemp1.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisTemp1, "tBoxDisTemp1");
            this.tBoxDisTemp1.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisTemp1.Name = "tBoxDisTemp1";
            this.tBoxDisTemp1.ReadOnly = true;
            this.tBoxDisTemp1.ShortcutsEnabled = false;
            this.tBoxDisTemp1.TabStop = false;
            // 
            // tBoxDisTemp2
            // 
            this.tBoxDisTemp2.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisTemp2, "tBoxDisTemp2");
            this.tBoxDisTemp2.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisTemp2.Name = "tBoxDisTemp2";
            this.tBoxDisTemp2.ReadOnly = true;
            this.tBoxDisTemp2.ShortcutsEnabled = false;
            this.tBoxDisTemp2.TabStop = false;
            // 
            // tBoxDisTime2
            // 
            this.tBoxDisTime2.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisTime2, "tBoxDisTime2");
            this.tBoxDisTime2.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisTime2.Name = "tBoxDisTime2";
            this.tBoxDisTime2.ReadOnly = true;
            this.tBoxDisTime2.ShortcutsEnabled = false;
            this.tBoxDisTime2.TabStop = false;
            // 
            // tBoxDisLoad2
            // 
            this.tBoxDisLoad2.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisLoad2, "tBoxDisLoad2");
            this.tBoxDisLoad2.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisLoad2.Name = "tBoxDisLoad2";
            this.tBoxDisLoad2.ReadOnly = true;
            this.tBoxDisLoad2.ShortcutsEnabled = false;
            this.tBoxDisLoad2.TabStop = false;
            // 
            // tBoxDisDate2
            // 
            this.tBoxDisDate2.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisDate2, "tBoxDisDate2");
            this.tBoxDisDate2.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisDate2.Name = "tBoxDisDate2";
            this.tBoxDisDate2.ReadOnly = true;
            this.tBoxDisDate2.ShortcutsEnabled = false;
            this.tBoxDisDate2.TabStop = false;
            // 
            // tBoxDisTemp3
            // 
            this.tBoxDisTemp3.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisTemp3, "tBoxDisTemp3");
            this.tBoxDisTemp3.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisTemp3.Name = "tBoxDisTemp3";
            this.tBoxDisTemp3.ReadOnly = true;
            this.tBoxDisTemp3.ShortcutsEnabled = false;
            this.tBoxDisTemp3.TabStop = false;
            // 
            // tBoxDisTime3
            // 
            this.tBoxDisTime3.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisTime3, "tBoxDisTime3");
            this.tBoxDisTime3.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisTime3.Name = "tBoxDisTime3";
            this.tBoxDisTime3.ReadOnly = true;
            this.tBoxDisTime3.ShortcutsEnabled = false;
            this.tBoxDisTime3.TabStop = false;
            // 
            // tBoxDisLoad3
            // 
            this.tBoxDisLoad3.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisLoad3, "tBoxDisLoad3");
            this.tBoxDisLoad3.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisLoad3.Name = "tBoxDisLoad3";
            this.tBoxDisLoad3.ReadOnly = true;
            this.tBoxDisLoad3.ShortcutsEnabled = false;
            this.tBoxDisLoad3.TabStop = false;
            // 
            // tBoxDisDate3
            // 
            this.tBoxDisDate3.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxDisDate3, "tBoxDisDate3");
            this.tBoxDisDate3.ForeColor = System.Drawing.Color.Black;
            this.tBoxDisDate3.Name = "tBoxDisDate3";
            this.tBoxDisDate3.ReadOnly = true;
            this.tBoxDisDate3.ShortcutsEnabled = false;
            this.tBoxDisDate3.TabStop = false;
            // 
            // tBoxChgTemp3
            // 
            this.tBoxChgTemp3.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgTemp3, "tBoxChgTemp3");
            this.tBoxChgTemp3.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgTemp3.Name = "tBoxChgTemp3";
            this.tBoxChgTemp3.ReadOnly = true;
            this.tBoxChgTemp3.ShortcutsEnabled = false;
            this.tBoxChgTemp3.TabStop = false;
            // 
            // tBoxChgTime3
            // 
            this.tBoxChgTime3.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgTime3, "tBoxChgTime3");
            this.tBoxChgTime3.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgTime3.Name = "tBoxChgTime3";
            this.tBoxChgTime3.ReadOnly = true;
            this.tBoxChgTime3.ShortcutsEnabled = false;
            this.tBoxChgTime3.TabStop = false;
            // 
            // tBoxChgCur3
            // 
            this.tBoxChgCur3.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgCur3, "tBoxChgCur3");
            this.tBoxChgCur3.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgCur3.Name = "tBoxChgCur3";
            this.tBoxChgCur3.ReadOnly = true;
            this.tBoxChgCur3.ShortcutsEnabled = false;
            this.tBoxChgCur3.TabStop = false;
            // 
            // tBoxChgDate3
            // 
            this.tBoxChgDate3.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgDate3, "tBoxChgDate3");
            this.tBoxChgDate3.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgDate3.Name = "tBoxChgDate3";
            this.tBoxChgDate3.ReadOnly = true;
            this.tBoxChgDate3.ShortcutsEnabled = false;
            this.tBoxChgDate3.TabStop = false;
            // 
            // tBoxChgTemp2
            // 
            this.tBoxChgTemp2.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgTemp2, "tBoxChgTemp2");
            this.tBoxChgTemp2.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgTemp2.Name = "tBoxChgTemp2";
            this.tBoxChgTemp2.ReadOnly = true;
            this.tBoxChgTemp2.ShortcutsEnabled = false;
            this.tBoxChgTemp2.TabStop = false;
            // 
            // tBoxChgTime2
            // 
            this.tBoxChgTime2.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgTime2, "tBoxChgTime2");
            this.tBoxChgTime2.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgTime2.Name = "tBoxChgTime2";
            this.tBoxChgTime2.ReadOnly = true;
            this.tBoxChgTime2.ShortcutsEnabled = false;
            this.tBoxChgTime2.TabStop = false;
            // 
            // tBoxChgCur2
            // 
            this.tBoxChgCur2.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgCur2, "tBoxChgCur2");
            this.tBoxChgCur2.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgCur2.Name = "tBoxChgCur2";
            this.tBoxChgCur2.ReadOnly = true;
            this.tBoxChgCur2.ShortcutsEnabled = false;
            this.tBoxChgCur2.TabStop = false;
            // 
            // tBoxChgDate2
            // 
            this.tBoxChgDate2.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgDate2, "tBoxChgDate2");
            this.tBoxChgDate2.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgDate2.Name = "tBoxChgDate2";
            this.tBoxChgDate2.ReadOnly = true;
            this.tBoxChgDate2.ShortcutsEnabled = false;
            this.tBoxChgDate2.TabStop = false;
            // 
            // tBoxChgTemp1
            // 
            this.tBoxChgTemp1.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgTemp1, "tBoxChgTemp1");
            this.tBoxChgTemp1.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgTemp1.Name = "tBoxChgTemp1";
            this.tBoxChgTemp1.ReadOnly = true;
            this.tBoxChgTemp1.ShortcutsEnabled = false;
            this.tBoxChgTemp1.TabStop = false;
            // 
            // tBoxChgTime1
            // 
            this.tBoxChgTime1.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgTime1, "tBoxChgTime1");
            this.tBoxChgTime1.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgTime1.Name = "tBoxChgTime1";
            this.tBoxChgTime1.ReadOnly = true;
            this.tBoxChgTime1.ShortcutsEnabled = false;
            this.tBoxChgTime1.TabStop = false;
            // 
            // tBoxChgCur1
            // 
            this.tBoxChgCur1.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgCur1, "tBoxChgCur1");
            this.tBoxChgCur1.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgCur1.Name = "tBoxChgCur1";
            this.tBoxChgCur1.ReadOnly = true;
            this.tBoxChgCur1.ShortcutsEnabled = false;
            this.tBoxChgCur1.TabStop = false;
            // 
            // tBoxChgDate1
            // 
            this.tBoxChgDate1.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxChgDate1, "tBoxChgDate1");
            this.tBoxChgDate1.ForeColor = System.Drawing.Color.Black;
            this.tBoxChgDate1.Name = "tBoxChgDate1";
            this.tBoxChgDate1.ReadOnly = true;
            this.tBoxChgDate1.ShortcutsEnabled = false;
            this.tBoxChgDate1.TabStop = false;
            // 
            // tBoxMinVolCnt
            // 
            this.tBoxMinVolCnt.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxMinVolCnt, "tBoxMinVolCnt");
            this.tBoxMinVolCnt.ForeColor = System.Drawing.Color.Black;
            this.tBoxMinVolCnt.Name = "tBoxMinVolCnt";
            this.tBoxMinVolCnt.ReadOnly = true;
            this.tBoxMinVolCnt.ShortcutsEnabled = false;
            this.tBoxMinVolCnt.TabStop = false;
            // 
            // tBoxMinVol
            // 
            this.tBoxMinVol.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxMinVol, "tBoxMinVol");
            this.tBoxMinVol.ForeColor = System.Drawing.Color.Black;
            this.tBoxMinVol.Name = "tBoxMinVol";
            this.tBoxMinVol.ReadOnly = true;
            this.tBoxMinVol.ShortcutsEnabled = false;
            this.tBoxMinVol.TabStop = false;
            // 
            // tBoxMinVolDate
            // 
            this.tBoxMinVolDate.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxMinVolDate, "tBoxMinVolDate");
            this.tBoxMinVolDate.ForeColor = System.Drawing.Color.Black;
            this.tBoxMinVolDate.Name = "tBoxMinVolDate";
            this.tBoxMinVolDate.ReadOnly = true;
            this.tBoxMinVolDate.ShortcutsEnabled = false;
            this.tBoxMinVolDate.TabStop = false;
            // 
            // tBoxhiLoadCnt
            // 
            this.tBoxhiLoadCnt.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxhiLoadCnt, "tBoxhiLoadCnt");
            this.tBoxhiLoadCnt.ForeColor = System.Drawing.Color.Black;
            this.tBoxhiLoadCnt.Name = "tBoxhiLoadCnt";
            this.tBoxhiLoadCnt.ReadOnly = true;
            this.tBoxhiLoadCnt.ShortcutsEnabled = false;
            this.tBoxhiLoadCnt.TabStop = false;
            // 
            // tBoxhiLoadPow
            // 
            this.tBoxhiLoadPow.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxhiLoadPow, "tBoxhiLoadPow");
            this.tBoxhiLoadPow.ForeColor = System.Drawing.Color.Black;
            this.tBoxhiLoadPow.Name = "tBoxhiLoadPow";
            this.tBoxhiLoadPow.ReadOnly = true;
            this.tBoxhiLoadPow.ShortcutsEnabled = false;
            this.tBoxhiLoadPow.TabStop = false;
            // 
            // tBoxhiLoadDate
            // 
            this.tBoxhiLoadDate.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxhiLoadDate, "tBoxhiLoadDate");
            this.tBoxhiLoadDate.ForeColor = System.Drawing.Color.Black;
            this.tBoxhiLoadDate.Name = "tBoxhiLoadDate";
            this.tBoxhiLoadDate.ReadOnly = true;
            this.tBoxhiLoadDate.ShortcutsEnabled = false;
            this.tBoxhiLoadDate.TabStop = false;
            // 
            // tBoxhiLoadCur
            // 
            this.tBoxhiLoadCur.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxhiLoadCur, "tBoxhiLoadCur");
            this.tBoxhiLoadCur.ForeColor = System.Drawing.Color.Black;
            this.tBoxhiLoadCur.Name = "tBoxhiLoadCur";
            this.tBoxhiLoadCur.ReadOnly = true;
            this.tBoxhiLoadCur.ShortcutsEnabled = false;
            this.tBoxhiLoadCur.TabStop = false;
            // 
            // tBoxhiLoadVol
            // 
            this.tBoxhiLoadVol.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxhiLoadVol, "tBoxhiLoadVol");
            this.tBoxhiLoadVol.ForeColor = System.Drawing.Color.Black;
            this.tBoxhiLoadVol.Name = "tBoxhiLoadVol";
            this.tBoxhiLoadVol.ReadOnly = true;
            this.tBoxhiLoadVol.ShortcutsEnabled = false;
            this.tBoxhiLoadVol.TabStop = false;
            // 
            // tBoxhiLoadTemp
            // 
            this.tBoxhiLoadTemp.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxhiLoadTemp, "tBoxhiLoadTemp");
            this.tBoxhiLoadTemp.ForeColor = System.Drawing.Color.Black;
            this.tBoxhiLoadTemp.Name = "tBoxhiLoadTemp";
            this.tBoxhiLoadTemp.ReadOnly = true;
            this.tBoxhiLoadTemp.ShortcutsEnabled = false;
            this.tBoxhiLoadTemp.TabStop = false;
            // 
            // tBoxLoTempT
            // 
            this.tBoxLoTempT.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxLoTempT, "tBoxLoTempT");
            this.tBoxLoTempT.ForeColor = System.Drawing.Color.Black;
            this.tBoxLoTempT.Name = "tBoxLoTempT";
            this.tBoxLoTempT.ReadOnly = true;
            this.tBoxLoTempT.ShortcutsEnabled = false;
            this.tBoxLoTempT.TabStop = false;
            // 
            // tBoxLoTempDate
            // 
            this.tBoxLoTempDate.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxLoTempDate, "tBoxLoTempDate");
            this.tBoxLoTempDate.ForeColor = System.Drawing.Color.Black;
            this.tBoxLoTempDate.Name = "tBoxLoTempDate";
            this.tBoxLoTempDate.ReadOnly = true;
            this.tBoxLoTempDate.ShortcutsEnabled = false;
            this.tBoxLoTempDate.TabStop = false;
            // 
            // tBoxHiTempDate
            // 
            this.tBoxHiTempDate.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxHiTempDate, "tBoxHiTempDate");
            this.tBoxHiTempDate.ForeColor = System.Drawing.Color.Black;
            this.tBoxHiTempDate.Name = "tBoxHiTempDate";
            this.tBoxHiTempDate.ReadOnly = true;
            this.tBoxHiTempDate.ShortcutsEnabled = false;
            this.tBoxHiTempDate.TabStop = false;
            // 
            // tBoxHiTempT
            // 
            this.tBoxHiTempT.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxHiTempT, "tBoxHiTempT");
            this.tBoxHiTempT.ForeColor = System.Drawing.Color.Black;
            this.tBoxHiTempT.Name = "tBoxHiTempT";
            this.tBoxHiTempT.ReadOnly = true;
            this.tBoxHiTempT.ShortcutsEnabled = false;
            this.tBoxHiTempT.TabStop = false;
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Name = "lblTitle";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // btnSetup
            // 
            this.btnSetup.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnSetup, "btnSetup");
            this.btnSetup.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnSetup.Name = "btnSetup";
            this.btnSetup.UseVisualStyleBackColor = false;
            this.btnSetup.Click += new System.EventHandler(this.btnUserIDSetup_Click);
            // 
            // lblCell1
            // 
            resources.ApplyResources(this.lblCell1, "lblCell1");
            this.lblCell1.Name = "lblCell1";
            // 
            // tBoxCell1
            // 
            this.tBoxCell1.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxCell1, "tBoxCell1");
            this.tBoxCell1.ForeColor = System.Drawing.Color.Black;
            this.tBoxCell1.Name = "tBoxCell1";
            this.tBoxCell1.ReadOnly = true;
            this.tBoxCell1.ShortcutsEnabled = false;
            this.tBoxCell1.TabStop = false;
            // 
            // tBoxVer
            // 
            this.tBoxVer.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxVer, "tBoxVer");
            this.tBoxVer.ForeColor = System.Drawing.Color.Black;
            this.tBoxVer.Name = "tBoxVer";
            this.tBoxVer.ReadOnly = true;
            this.tBoxVer.ShortcutsEnabled = false;
            this.tBoxVer.TabStop = false;
            // 
            // lblVer
            // 
            resources.ApplyResources(this.lblVer, "lblVer");
            this.lblVer.Name = "lblVer";
            // 
            // tBoxCell2
            // 
            this.tBoxCell2.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxCell2, "tBoxCell2");
            this.tBoxCell2.ForeColor = System.Drawing.Color.Black;
            this.tBoxCell2.Name = "tBoxCell2";
            this.tBoxCell2.ReadOnly = true;
            this.tBoxCell2.ShortcutsEnabled = false;
            this.tBoxCell2.TabStop = false;
            // 
            // lblCell2
            // 
            resources.ApplyResources(this.lblCell2, "lblCell2");
            this.lblCell2.Name = "lblCell2";
            // 
            // tBoxCell3
            // 
            this.tBoxCell3.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxCell3, "tBoxCell3");
            this.tBoxCell3.ForeColor = System.Drawing.Color.Black;
            this.tBoxCell3.Name = "tBoxCell3";
            this.tBoxCell3.ReadOnly = true;
            this.tBoxCell3.ShortcutsEnabled = false;
            this.tBoxCell3.TabStop = false;
            // 
            // lblCell3
            // 
            resources.ApplyResources(this.lblCell3, "lblCell3");
            this.lblCell3.Name = "lblCell3";
            // 
            // tBoxCell4
            // 
            this.tBoxCell4.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxCell4, "tBoxCell4");
            this.tBoxCell4.ForeColor = System.Drawing.Color.Black;
            this.tBoxCell4.Name = "tBoxCell4";
            this.tBoxCell4.ReadOnly = true;
            this.tBoxCell4.ShortcutsEnabled = false;
            this.tBoxCell4.TabStop = false;
            // 
            // lblCell4
            // 
            resources.ApplyResources(this.lblCell4, "lblCell4");
            this.lblCell4.Name = "lblCell4";
            // 
            // tBoxChid
            // 
            this.tBoxChid.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(141)))));
            resources.ApplyResources(this.tBoxChid, "tBoxChid");
            this.tBoxChid.ForeColor = System.Drawing.Color.White;
            this.tBoxChid.Name = "tBoxChid";
            this.tBoxChid.ReadOnly = true;
            this.tBoxChid.ShortcutsEnabled = false;
            this.tBoxChid.TabStop = false;
            // 
            // frmData
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(141)))));
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tBoxChid);
            this.Controls.Add(this.tBoxCell4);
            this.Controls.Add(this.lblCell4);
            this.Controls.Add(this.tBoxCell3);
            this.Controls.Add(this.lblCell3);
            this.Controls.Add(this.tBoxCell2);
            this.Controls.Add(this.lblCell2);
            this.Controls.Add(this.tBoxVer);
            this.Controls.Add(this.lblVer);
            this.Controls.Add(this.tBoxCell1);
            this.Controls.Add(this.lblCell1);
            this.Controls.Add(this.btnSetup);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.tBoxHiTempDate);
            this.Controls.Add(this.tBoxHiTempT);
            this.Controls.Add(this.tBoxLoTempDate);
            this.Controls.Add(this.tBoxLoTempT);
            this.Controls.Add(this.tBoxhiLoadTemp);
            this.Controls.Add(this.tBoxhiLoadCur);
            this.Controls.Add(this.tBoxhiLoadVol);
            this.Controls.Add(this.tBoxhiLoadCnt);
            this.Controls.Add(this.tBoxhiLoadPow);
            this.Controls.Add(this.tBoxhiLoadDate);
            this.Controls.Add(this.tBoxMinVolCnt);
            this.Controls.Add(this.tBoxMinVol);
            this.Controls.Add(this.tBoxMinVolDate);
            this.Controls.Add(this.tBoxChgTemp3);
            this.Controls.Add(this.tBoxChgTime3);
            this.Controls.Add(this.tBoxChgCur3);
            this.Controls.Add(this.tBoxChgDate3);
            this.Controls.Add(this.tBoxChgTemp2);
            this.Controls.Add(this.tBoxChgTime2);
            this.Controls.Add(this.tBoxChgCur2);
            this.Controls.Add(this.tBoxChgDate2);
            this.Controls.Add(this.tBoxChgTemp1);
            this.Controls.Add(this.tBoxChgTime1);
            this.Controls.Add(this.tBoxChgCur1);
            this.Controls.Add(this.tBoxChgDate1);
            this.Controls.Add(this.tBoxDisTemp3);
            this.Controls.Add(this.tBoxDisTime3);
            this.Controls.Add(this.tBoxDisLoad3);
            this.Controls.Add(this.tBoxDisDate3);
            this.Controls.Add(this.tBoxDisTemp2);
            this.Controls.Add(this.tBoxDisTime2);
            this.Controls.Add(this.tBoxDisLoad2);
            this.Controls.Add(this.tBoxDisDate2);
            this.Controls.Add(this.tBoxDisTemp1);
            this.Controls.Add(this.tBoxDisTime1);
            this.Controls.Add(this.tBoxDisLoad1);
            this.Controls.Add(this.tBoxDisDate1);
            this.Controls.Add(this.tBoxFfcDate);
            this.Controls.Add(this.tBoxCapacity);
            this.Controls.Add(this.tBoxCycle);
            this.Controls.Add(this.tBoxUserID);
            this.Controls.Add(this.tBoxLotNo);
            this.Controls.Add(this.tBoxSerial);
            this.Controls.Add(this.tBoxModel);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmData";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox tBoxModel;
        private System.Windows.Forms.TextBox tBoxSerial;
        private System.Windows.Forms.TextBox tBoxLotNo;
        private System.Windows.Forms.TextBox tBoxUserID;
        private System.Windows.Forms.TextBox tBoxCycle;
        private System.Windows.Forms.TextBox tBoxCapacity;
        private System.Windows.Forms.TextBox tBoxFfcDate;
        private System.Windows.Forms.TextBox tBoxDisDate1;
        private System.Windows.Forms.TextBox tBoxDisLoad1;
        private System.Windows.Forms.TextBox tBoxDisTime1;
        private System.Windows.Forms.TextBox tBoxDisTemp1;
        private System.Windows.Forms.TextBox tBoxDisTemp2;
        private System.Windows.Forms.TextBox tBoxDisTime2;
        private System.Windows.Forms.TextBox tBoxDisLoad2;
        private System.Windows.Forms.TextBox tBoxDisDate2;
        private System.Windows.Forms.TextBox tBoxDisTemp3;
        private System.Windows.Forms.TextBox tBoxDisTime3;
        private System.Windows.Forms.TextBox tBoxDisLoad3;
        private System.Windows.Forms.TextBox tBoxDisDate3;
        private System.Windows.Forms.TextBox tBoxChgTemp3;
        private System.Windows.Forms.TextBox tBoxChgTime3;
        private System.Windows.Forms.TextBox tBoxChgCur3;
        private System.Windows.Forms.TextBox tBoxChgDate3;
        private System.Windows.Forms.TextBox tBoxChgTemp2;
        private System.Windows.Forms.TextBox tBoxChgTime2;
        private System.Windows.Forms.TextBox tBoxChgCur2;
        private System.Windows.Forms.TextBox tBoxChgDate2;
        private System.Windows.Forms.TextBox tBoxChgTemp1;
        private System.Windows.Forms.TextBox tBoxChgTime1;
        private System.Windows.Forms.TextBox tBoxChgCur1;
        private System.Windows.Forms.TextBox tBoxChgDate1;
        private System.Windows.Forms.TextBox tBoxMinVolCnt;
        private System.Windows.Forms.TextBox tBoxMinVol;
        private System.Windows.Forms.TextBox tBoxMinVolDate;
        private System.Windows.Forms.TextBox tBoxhiLoadCnt;
        private System.Windows.Forms.TextBox tBoxhiLoadPow;
        private System.Windows.Forms.TextBox tBoxhiLoadDate;
        private System.Windows.Forms.TextBox tBoxhiLoadCur;
        private System.Windows.Forms.TextBox tBoxhiLoadVol;
        private System.Windows.Forms.TextBox tBoxhiLoadTemp;
        private System.Windows.Forms.TextBox tBoxLoTempT;
        private System.Windows.Forms.TextBox tBoxLoTempDate;
        private System.Windows.Forms.TextBox tBoxHiTempDate;
        private System.Windows.Forms.TextBox tBoxHiTempT;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Button btnSetup;
        private System.Windows.Forms.Label lblCell1;
        private System.Windows.Forms.TextBox tBoxCell1;
        private System.Windows.Forms.TextBox tBoxVer;
        private System.Windows.Forms.Label lblVer;
        private System.Windows.Forms.TextBox tBoxCell2;
        private System.Windows.Forms.Label lblCell2;
        private System.Windows.Forms.TextBox tBoxCell3;
        private System.Windows.Forms.Label lblCell3;
        private System.Windows.Forms.TextBox tBoxCell4;
        private System.Windows.Forms.Label lblCell4;
        private System.Windows.Forms.TextBox tBoxChid;
    }
}
