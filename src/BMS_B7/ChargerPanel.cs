/*
 * Builds and refreshes one charger's block of controls: a wide header button above four channel
 * group boxes placed side by side on one Panel. The constructor stores the id, allocates the
 * four-slot Channel array and then builds every control, so Enable, Disable and Update can rely on
 * all four ChannelPanel entries existing. Update takes an AdapterInfo, relabels the header and
 * passes each slot index to its ChannelPanel. It then hides slots at or beyond MaxChannel and
 * switches between the full 880-pixel layout and a 440-pixel layout for two or fewer channels.
 */
namespace BMS_B7
{
    // 1充電器分(+α)のパネル
    public class ChargerPanel
    {
        // 0:A   充電器として編成確定したかどうか
        public bool ChgrEnabled;
        // 1:LA 何番目の充電器化で:LOCAL
        public int Id;
        // 7:Chgr
        public System.Windows.Forms.Panel pnlBase;
        // 9:[NEW4]:btnChgr
        public System.Windows.Forms.Button btnChgr;
        // 8:CH1
        public ChannelPanel[] Channel;

        public int LocationTop;

        // 初期化
        // ja 1充電器分のパネル作成
        // en 1 for the chargerpanel production
        private void InitChgrPanel()
        {
            //--------------------
            //ja 基本定義
            //en Basic definition
            //--------------------
            this.pnlBase = new System.Windows.Forms.Panel( );
            this.pnlBase.BackColor = System.Drawing.Color.FromArgb( 3, 52, 145 );
            this.pnlBase.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlBase.Name = "pnlChgr";
            // The 880 by 260 size and 10-pixel side margins are the wide layout, which Update
            // restores when more than two channels are reported.
            this.pnlBase.Width = 880;
            this.pnlBase.Height = 260;
            this.pnlBase.Visible = true;
            this.pnlBase.TabStop = false;
            this.pnlBase.Margin = new System.Windows.Forms.Padding( 10 , 5 , 10 , 5 );
            //--------------------
            //ja 充電器ボタン
            //en Charger Button
            //--------------------
            this.btnChgr = new cButton( );
            // This font, width 841 and left 15 match the wide layout; Update changes them to 12.75
            // points and 413 pixels for the narrow one.
            this.btnChgr.Font = new System.Drawing.Font( "Arial" , 15.75F , System.Drawing.FontStyle.Bold , System.Drawing.GraphicsUnit.Point , ( ( byte )( 0 ) ) );
            this.btnChgr.BackColor = System.Drawing.SystemColors.Control;
            this.btnChgr.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnChgr.Left = 15;
            this.btnChgr.Top = 10;
            this.btnChgr.Name = "btnChgr";
            this.btnChgr.Width = 841;
            this.btnChgr.Height = 40;
            // The constructor sets Id before calling this method, so for Id 42 the label reads
            // NEW-4   A000042. Update later replaces the text with ai.ViewID.
            this.btnChgr.Text = string.Format( "NEW-4   A{0:d6}" , Id );
            this.btnChgr.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnChgr.TabStop = false;
            this.btnChgr.UseVisualStyleBackColor = false;
            this.btnChgr.AutoSize = false;
            this.btnChgr.AutoEllipsis = true;
            this.pnlBase.Controls.Add( this.btnChgr );
            //--------------------
            //ja チャンネルボタン
            //en Channel Button
            //--------------------
            int x = 14;
            // Boxes are placed left to right, 14 pixels apart. With a box width of w, the lefts
            // are 14, 28 + w, 42 + 2w and 56 + 3w, all at top 52, just below the header button,
            // which ends at 10 + 40 = 50.
            for ( int ch = 0 ; ch < 4 ; ch++ )
            {
                ChannelPanel p = new ChannelPanel( ch );
                p.gboxBase.Top = 52;
                p.gboxBase.Left = x;
                x += p.gboxBase.Width;
                x += 14;
                // This store relies on the constructor allocating the four-slot array before it
                // calls InitChgrPanel.
                Channel[ch] = p;
                pnlBase.Controls.Add( p.gboxBase );
            }
        }//!InitChgrPanel

        // 生成
        // ja 値(id)を引数に取る
        // en Take a value (id) as an argument
        public ChargerPanel( int id )
        {
            //--------------------
            //ja 引き渡しの受け取り
            //en Pickup of handover
            //--------------------
            this.Id = id;
            //--------------------
            //ja ローカル変数の設定(Channelの初期化)
            //en Setting of local variable(Initialize Channel)
            //--------------------
            this.Channel = new ChannelPanel[4];
            //--------------------
            //ja 初期化(パネル 充電器チャンネル)
            //en Initialization(Information/Charger panel)
            //--------------------
            InitChgrPanel( );

        }//!ChargerPanel

        // 定義(外部呼出し用)
        // ja PnlChgrのVisibledは使われるかも？
        // en There is a possibility that Visibled of pnlChgr is used?
        public bool Visible
        {
            // Visible forwards to pnlBase, so hiding it hides the header and all four channel
            // boxes together.
            get { return ( pnlBase.Visible ); }
            set { pnlBase.Visible = value; }
        }//!Visible


        #region 定義(Enable/Disable)

        // 有効化
        public void Enable( AdapterInfo ai )
        {
            btnChgr.Enabled = true;
            for ( int ch = 0 ; ch < this.Channel.Length ; ch++ )
            {
                // Each ChannelPanel is given the same AdapterInfo together with its own slot
                // index, 0 to 3.
                Channel[ch].Enable( ai , ch );
            }
        }

        /// 無効化
        public void Disable( )
        {
            btnChgr.Enabled = false;
            foreach ( ChannelPanel p in this.Channel )
            {
                p.Disable( );
            }
        }

        #endregion


        // 情勢の取得/ 設定
        public void Update( AdapterInfo ai )
        {
            //--------------------
            //ja パネル[A]-[Channel]の取得/設定
            //--------------------
            btnChgr.Text = ai.ViewID;
            // The header is re-enabled on every Update, which undoes an earlier Disable.
            btnChgr.Enabled = true;
            btnChgr.Tag = ai.keyString( );

            for ( int ch = 0 ; ch < this.Channel.Length ; ch++ )
            {
                // The per-channel Update runs first, so the Disbox and MaxChannel checks below
                // override whatever button states it set. ai.Channel is read for all four slots,
                // including those beyond MaxChannel.
                Channel[ch].Update( ai , ch );
                // ja 放電器の場合はBMSとグラフのボタンを押せないようにする
                // en If so, disable the BMS and Graph buttons.
                if ( ai.Channel[ch].Disbox != 1 ) {
                    Channel[ch].btnBms.Enabled = false;
                    Channel[ch].btnGraph.Enabled = false;
                }

                // Slots below MaxChannel are shown and numbered from 1. With MaxChannel 3, slots 0
                // to 2 read CH 1 to CH 3, while slot 3 gets a blank title, has its four buttons
                // turned off and is hidden.
                if ( ai.MaxChannel > ch )
                {
                    Channel[ch].gboxBase.Text = "CH " + ( ch + 1 ).ToString( );
                    Channel[ch].gboxBase.Visible = true;
                }
                else
                {
                    Channel[ch].gboxBase.Text = " ";
                    Channel[ch].btnChid.Enabled = false;
                    Channel[ch].btnInfo.Enabled = false;
                    Channel[ch].btnBms.Enabled = false;
                    Channel[ch].btnGraph.Enabled = false;
                    Channel[ch].gboxBase.Visible = false;
                }
            }

            //--------------------
            //ja パネル「A」のサイズ調整
            //--------------------
            if ( ai.MaxChannel <= 2 )
            {
                // Two or fewer channels switch to the narrow layout. Two narrow panels with their
                // margins take 2 × (440 + 5 + 5) = 900 pixels, the same as one wide panel's 880 +
                // 10 + 10. The width check means the sizes and margin are reassigned only when the
                // layout actually changes.
                if ( pnlBase.Width > 440 )
                {
                    pnlBase.Width = 440;
                    pnlBase.Margin = new System.Windows.Forms.Padding( 5 , 5 , 5 , 5 );
                    btnChgr.Width = 413;
                }
                // Checking the current size first means a new Font is created only on a layout
                // change, not on every Update.
                if ( btnChgr.Font.Size > 12.75F )
                    btnChgr.Font = new System.Drawing.Font( "Arial" , 12.75F , System.Drawing.FontStyle.Bold , System.Drawing.GraphicsUnit.Point , ( ( byte )( 0 ) ) );
            }
            else
            {
                // More than two channels restore the sizes from InitChgrPanel, again only when the
                // panel is currently narrow.
                if ( pnlBase.Width < 880 )
                {
                    pnlBase.Width = 880;
                    pnlBase.Margin = new System.Windows.Forms.Padding( 10 , 5 , 10 , 5 );
                    btnChgr.Width = 841;
                }
                if ( btnChgr.Font.Size < 15.75F )
                    btnChgr.Font = new System.Drawing.Font( "Arial" , 15.75F , System.Drawing.FontStyle.Bold , System.Drawing.GraphicsUnit.Point , ( ( byte )( 0 ) ) );
            }
        }//!Update
    }
}
