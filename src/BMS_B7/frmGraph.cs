/*
 * Shows one battery record from a GraphInfo in a fixed dialog: summary text boxes, a color-coded
 * life bar, and a line graph of voltage against time, with optional current and analog traces on a
 * secondary axis. The constructor fills the text fields and the life bar, but the graph is drawn
 * only when DrawGraph is called. SetOption changes the right margin and which checkboxes are
 * visible, so it should run before DrawGraph. DisplayLineGraph computes the axis layout, stores
 * the pixel window and value ranges in the draw* fields, and renders into GraphBmp. The mouse-move
 * handler later reads those fields and the bitmap's pixel colors to show the value under the
 * cursor. Save and Print take a snapshot of pnlGraph, and Delete and Close set IsDelete before
 * closing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using System.Drawing.Printing;

namespace BMS_B7
{
	public class frmGraph : Form
	{
		/// <summary>
		/// Stays false until the constructor finishes. The checkbox handler checks it, so
		/// unchecking the boxes during construction does not draw the graph early.
		/// </summary>
		bool initialized;
        /// <summary>
        /// Source of every displayed value: the summary fields, the capacity figures and the gRec
        /// sample arrays, of which only the first rec_count entries are read.
        /// </summary>
        GraphInfo GrpInfo;
        /// <summary>
        /// Set by SetOption. When true, DisplayLineGraph widens the right margin from 20 to 30
        /// pixels to leave room for the secondary-axis labels.
        /// </summary>
        bool Option;
        /// <summary>
        /// Public result flag: true after the Delete button closes the form, false after the Close
        /// button.
        /// </summary>
        public bool IsDelete;

		/// <summary>
		/// Bitmap currently shown in pictureBox1. It is replaced on each redraw and sampled pixel
		/// by pixel by the mouse-move handler, which treats null as not yet drawn.
		/// </summary>
		Bitmap GraphBmp;
		/// <summary>
		/// Pixel window of the plot in pictureBox1 coordinates. DisplayLineGraph writes it, and the
		/// mouse handler uses it to turn a cursor position into 0..1 fractions.
		/// </summary>
		int drawXmin;
		int drawXmax;
		int drawYmin;
		int drawYmax;
		/// <summary>
		/// Full width of the time axis in seconds, t_block times e_time, so the right edge maps to
		/// this value rather than to the last sample.
		/// </summary>
		int drawTimMax;
		/// <summary>
		/// Primary axis range in millivolts, 11000 to 18000 as set by DisplayLineGraph.
		/// </summary>
		int drawYpriMin;
		int drawYpriMax;
		/// <summary>
		/// Secondary axis range in thousandths, 0 to 7000, shared by the current and analog traces.
		/// </summary>
		int drawYsecMin;
		int drawYsecMax;
        Font printFont;
        String printStr;

		System.ComponentModel.IContainer components = null;
		Button btnClose;
		PictureBox pictureBox1;
		Button btnSave;
		TextBox tBoxSerial;
		Label label3;
		TextBox tBoxLoad;
		Label label4;
		TextBox tBoxTime;
		Label label5;
		TextBox tBoxCapacity;
		Label label6;
		TextBox tBoxFfcDate;
		Label label7;
		Label label1;
		TextBox tBoxModel;
		Label label2;
		Label lblLife;
		PictureBox pictureBox2;
		PictureBox pictureBox3;
		Label lblTitle;
        VALNORIX.Tools.ProgressBarEx LifeBar;
		CheckBox cBoxCurrent;
		CheckBox cBoxAnalog;
		TextBox tBoxChid;
		TextBox tBoxPointer;
		Panel pnlGraph;
        Button btnPrint;
        Button btnDelete;

        /// <summary>
        /// Fills the summary text boxes from GrpInfo and enables Save and Print only when there is
        /// at least one record. A serial of "B000000" is treated as having no battery identity, so
        /// model, serial and first-full-charge date show dashes instead of being looked up.
        /// </summary>
        void DataSetUp(string chid)
        {
            string dash = "----";
            tBoxChid.Text = chid;
            
            string s = GrpInfo.SerialStr();
            if (s == "B000000")
            {
                tBoxModel.Text = dash;
                tBoxSerial.Text = dash;
                tBoxFfcDate.Text = dash;
            }
            else
            {
                // ValnorixDate.yBase is assigned before ffcdate.Str() is called. Keep it ahead of
                // that call.
                ValnorixDate.yBase = 2000;
                tBoxModel.Text = GrpInfo.BatteryModelStr(BmsConfig.BatteryConfigs, "E-");
                tBoxSerial.Text = s;
                tBoxFfcDate.Text = GrpInfo.ffcdate.Str();
            }

            // Load is shown with one decimal and a W suffix, for example 12.5 becomes "12.5W".
            tBoxLoad.Text = String.Format("{0:0.0}W", GrpInfo.load);

            // Total recording time is interval times record count, converted from seconds to
            // minutes. For example, interval 60 and 90 records give 5400 s, shown as "90.0min".
            double time = Math.Round((GrpInfo.interval * GrpInfo.rec_count) / 60.0, 1);
            tBoxTime.Text = String.Format("{0:0.0}min", time);

            // capacity is divided by 10 for display, so a stored 456 is shown as "45.6Wh".
            double capacity = GrpInfo.capacity / 10.0;
            tBoxCapacity.Text = String.Format("{0:0.0}Wh", capacity);

            // With no records there is nothing to export or print, so both buttons are disabled.
            // DisplayLineGraph still draws the empty grid.
            if (GrpInfo.rec_count > 0)
            {
                btnSave.Enabled = true;
                btnPrint.Enabled = true;
            }
            else
            {
                btnSave.Enabled = false;
                btnPrint.Enabled = false;
            }
        }

        /// <summary>
        /// Shows remaining life as measured capacity over initialCap. It appears as a 0..100 bar
        /// and a whole-percent label, colored red, yellow or green against the configured
        /// thresholds.
        /// </summary>
        void LifeBarSetup()
        {
            LifeBar.Maximum = 100;
            LifeBar.Minimum = 0;
            LifeBar.Step = 1;
            LifeBar.BorderColor = Color.White;

            // No serial, or a zero initialCap that the ratio would divide by, leaves no meaningful
            // life value. The bar is blanked by painting its foreground in its own background
            // color, and the label shows "---%".
            if ((GrpInfo.SerialStr() == "B000000") || (GrpInfo.initialCap == 0))
            {
                LifeBar.Value = 0;
                LifeBar.ForeColor = LifeBar.BackColor;
                LifeBar.DarkForeColor = LifeBar.BackColor;
                lblLife.Text = "---%";
                return;
            }

            // Worked example: capacity 450 becomes 45.0 Wh, and with initialCap 50 the life is
            // 90.0%. Results above 100 are capped so the value stays within the bar's Maximum of
            // 100.
            double cap = GrpInfo.capacity / 10.0;
            double life = 0.0;
            life = (cap / GrpInfo.initialCap) * 100.0;
            life = Math.Round(life, 1);
            if (life > 100.0) { life = 100.0; };

            // The thresholds are divided by 10 before they are compared with the whole-percent
            // life, so a LifePoor of 300 gives 30. Life below the poor threshold is red, below the
            // fair threshold yellow, otherwise green.
            int i_p = BmsConfig.Graph.LifePoor / 10;
            int i_f = BmsConfig.Graph.LifeFair / 10;
            // Ceiling rounds partial percentages up, so 89.1% shows as 90%. The bar and the label
            // both use this integer.
            int i_l = (int)Math.Ceiling(life);
            LifeBar.Value = i_l;
            lblLife.Text = String.Format("{0}%", i_l);
            if (i_l < i_p)
            {
                LifeBar.ForeColor = Color.Red;
                LifeBar.DarkForeColor = Color.Maroon;
            }
            else if (i_l < i_f)
            {
                LifeBar.ForeColor = Color.Yellow;
                LifeBar.DarkForeColor = Color.DarkGoldenrod;
            }
            else
            {
                LifeBar.ForeColor = Color.Lime;
                LifeBar.DarkForeColor = Color.DarkGreen;
            }
        }

        /// <summary>
        /// Draws the light-gray interior grid: a vertical line at each x_point from 1 to tb-1, and
        /// a horizontal line at each y_point from 1 to vb-1. The first and last positions are left
        /// to DrawOuterframe, which runs after the traces.
        /// </summary>
        void DrawGrid(System.Drawing.Graphics g, int tb, int vb, int[] xp, int[] yp)
        {
            using (Pen pen = new Pen(Color.LightGray, 1))
            {
                // t_block
                Point[] tick = new Point[2];
                for (int i = 1; i < tb; i++)
                {
                    int px = xp[i];
                    int py = yp[0];
                    tick[0] = new Point(px, py);
                    px = xp[i];
                    py = yp[yp.Length - 1];
                    tick[1] = new Point(px, py);
                    g.DrawLines(pen, tick);
                }

                // v_block
                for (int i = 1; i < vb; i++)
                {
                    int px = xp[0];
                    int py = yp[i];
                    tick[0] = new Point(px, py);
                    px = xp[xp.Length - 1];
                    py = yp[i];
                    tick[1] = new Point(px, py);
                    g.DrawLines(pen, tick);
                }
            }
        }

        /// <summary>
        /// Plots the first rec_count voltage samples as one red polyline, moving tf pixels right
        /// per sample from the left edge. Samples are divided by 1000 to millivolts and mapped with
        /// y = (vt - v) / vw * gh + tm, so a value equal to vt lands on the top margin.
        /// </summary>
        void DrawVol(System.Drawing.Graphics g, int[] xp, int vt, int vw, int gh, int tm, double tf)
        {
            using (Pen pen = new Pen(Color.Red, 3))
            {
                // voltage
                double px = xp[0];
                Point[] vol = new Point[GrpInfo.rec_count];
                for (int i = 0; i < GrpInfo.rec_count; i++)
                {
                    int v = GrpInfo.gRec.vol[i] / 1000;
                    // Readings below 11 V are clamped to 11000 so they are drawn on the bottom
                    // edge. For example, 14500 mV with vt 18000 and vw 7000 lands halfway down, at
                    // 0.5 * gh plus the margin.
                    if (v < 11000) { v = 11000; }
                    int y = (int)(((double)(vt - v) / vw) * gh);
                    y += tm; // Add margin
                    vol[i] = new Point((int)px, y);
                    px += tf;
                }
                // Graphics.DrawLines needs at least two points, which is why DisplayLineGraph
                // calls the trace methods only when rec_count is above 1.
                g.DrawLines(pen, vol);
            }
        }

        /// <summary>
        /// Same mapping as DrawVol for the current samples on the secondary axis, drawn in blue and
        /// without a clamp. With vt 7000 and vw 7000, a sample that divides to 3500 lands halfway
        /// down.
        /// </summary>
        void DrawCur(System.Drawing.Graphics g, int[] xp, int vt, int vw, int gh, int tm, double tf)
        {
            using (Pen pen = new Pen(Color.Blue, 3))
            {
                // current
                double px = xp[0];
                Point[] cur = new Point[GrpInfo.rec_count];
                for (int i = 0; i < GrpInfo.rec_count; i++)
                {
                    int c = GrpInfo.gRec.cur[i] / 1000;
                    int y = (int)(((double)(vt - c) / vw) * gh);
                    y += tm; // Add margin
                    cur[i] = new Point((int)px, y);
                    px += tf;
                }
                g.DrawLines(pen, cur);
            }
        }

        /// <summary>
        /// Same as DrawCur for the analog samples, drawn in aqua. The mouse handler identifies this
        /// trace by that exact color.
        /// </summary>
        void DrawAna(System.Drawing.Graphics g, int[] xp, int vt, int vw, int gh, int tm, double tf)
        {
            using (Pen pen = new Pen(Color.Aqua, 3))
            {
                // analog
                double px = xp[0];
                Point[] ana = new Point[GrpInfo.rec_count];
                for (int i = 0; i < GrpInfo.rec_count; i++)
                {
                    int a = GrpInfo.gRec.ana[i] / 1000;
                    int y = (int)(((double)(vt - a) / vw) * gh);
                    y += tm; // Add margin
                    ana[i] = new Point((int)px, y);
                    px += tf;
                }
                g.DrawLines(pen, ana);
            }
        }

        /// <summary>
        /// Frames the plot in black from the first to the last x_point and y_point. It is drawn
        /// after the traces, so its 1-pixel border sits on top of them.
        /// </summary>
        void DrawOuterframe(System.Drawing.Graphics g, int[] xp, int[] yp)
        {
            using (Pen pen = new Pen(Color.Black, 1))
            {
                int px = xp[0];
                int py = yp[0];
                int pw = xp[xp.Length - 1] - px;
                int ph = yp[yp.Length - 1] - py;
                g.DrawRectangle(pen, px, py, pw, ph);
            }
        }

        /// <summary>
        /// Draws the bottom and left axes: a 5-pixel tick below the frame at every x_point and left
        /// of the frame at every y_point, then the text labels. Time labels start at the first
        /// interior line, count up by e_time, and are shown in whole minutes right-aligned to their
        /// tick. With e_time 1800 they read "30min", "60min" and so on.
        /// </summary>
        void DrawScaleMark(System.Drawing.Graphics g, int t_block, int v_block, int[] x_point, int[] y_point,
            int e_time, int e_vol, int v_top, int l_margin)
        {
            using (Font font = new Font("Arial", 9))
            {
                using (Pen pen = new Pen(Color.Black, 1))
                {
                    // t_block
                    Point[] scale = new Point[2];
                    for (int i = 0; i <= t_block; i++)
                    {
                        int px = x_point[i];
                        int py = y_point[y_point.Length - 1];
                        scale[0] = new Point(px, py);
                        px = x_point[i];
                        py = y_point[y_point.Length - 1] + 5;
                        scale[1] = new Point(px, py);
                        g.DrawLines(pen, scale);
                    }

                    int time = e_time;
                    for (int i = 1; i <= t_block; i++)
                    {
                        int px = x_point[i];
                        int py = y_point[y_point.Length - 1] + 3;
                        String tstr = String.Format("{0}min", time / 60); 
                        SizeF sf = g.MeasureString(tstr, font);
                        px -= (int)sf.Width;
                        g.DrawString(tstr, font, Brushes.Black, px, py);
                        time += e_time;
                    }

                    // v_block
                    for (int i = 0; i <= v_block; i++)
                    {
                        int px = x_point[0];
                        int py = y_point[i];
                        scale[0] = new Point(px, py);
                        px = x_point[0] - 5;
                        py = y_point[i];
                        scale[1] = new Point(px, py);
                        g.DrawLines(pen, scale);
                    }

                    // Voltage labels start one step below v_top, so the top line has no label.
                    // With v_top 18000 and e_vol 1000 they read 17V down to 11V, each placed left
                    // of the axis and lifted by its own height above its grid line.
                    int vol = v_top - e_vol;
                    for (int i = 1; i <= v_block; i++)
                    {
                        int px = x_point[0];
                        int py = y_point[i];
                        String vstr = String.Format("{0}V", vol / 1000);
                        SizeF sf = g.MeasureString(vstr, font, l_margin);
                        px -= (int)sf.Width;
                        py -= (int)sf.Height;
                        g.DrawString(vstr, font, Brushes.Black, px, py);
                        vol -= e_vol;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the right-hand secondary axis used by the current and analog traces. It puts ticks
        /// 5 pixels right of the frame at every y_point and adds labels without units, since one
        /// scale serves both traces. Labels count down from o_top - e_vol: with o_top 7000 and
        /// e_vol 1000 they read 6 down to 0, just right of the frame and above their grid lines.
        /// </summary>
        void DrawScaleMarkOpt(System.Drawing.Graphics g, int v_block, int[] x_point, int[] y_point, int e_vol, int o_top, int r_margin)
        {
            using (Font font = new Font("Arial", 9))
            {
                using (Pen pen = new Pen(Color.Black, 1))
                {
                    // o_block
                    Point[] scale = new Point[2];
                    for (int i = 0; i <= v_block; i++)
                    {
                        int px = x_point[x_point.Length - 1];
                        int py = y_point[i];
                        scale[0] = new Point(px, py);
                        px = x_point[x_point.Length - 1] + 5;
                        py = y_point[i];
                        scale[1] = new Point(px, py);
                        g.DrawLines(pen, scale);
                    }

                    int opt = o_top - e_vol;
                    for (int i = 1; i <= v_block; i++)
                    {
                        int px = x_point[x_point.Length - 1];
                        int py = y_point[i];
                        String ostr = String.Format("{0}", opt / 1000);
                        SizeF sf = g.MeasureString(ostr, font, r_margin);
                        py -= (int)sf.Height;
                        g.DrawString(ostr, font, Brushes.Black, px, py);
                        opt -= e_vol;
                    }
                }
            }
        }

        /// <summary>
        /// Lays out both axes and stores the layout in the draw* fields for the mouse handler. It
        /// then renders grid, traces, frame and labels into a fresh bitmap. It reruns whenever a
        /// trace checkbox changes, so everything it sets is recomputed on each call.
        /// </summary>
        void DisplayLineGraph()
        {
            // Margin
            int t, b, l, r;
            // Margins in pixels for top, bottom, left and right. The right margin grows when
            // Option is on, to fit the secondary labels.
            t = 10;
            b = 25;
            l = 30;
            r = 20;
            if (Option) r = 30;

            int gw = pictureBox1.Width - l - r;
            int gh = pictureBox1.Height - t - b;

            drawXmin = l;
            drawXmax = l + gw;
            drawYmin = t;
            // The hover window ends 5 pixels above the bottom of the plot area.
            drawYmax = t + gh - 5;

            // time
            int e_time = 30 * 60; // 30[min] ini
            // Time step per grid column: 30 minutes up to 27000 s (7.5 hours). Longer recordings
            // get 1, 2, 3 or 4 hours once they pass 7.5, 15, 30 or 45 hours.
            int maxTime = GrpInfo.interval * GrpInfo.rec_count;
            if (maxTime > 45 * 3600) 
            {
                e_time = 4 * 3600; // 4[hour]
            }
            else if (maxTime > 30 * 3600)
            {
                e_time = 3 * 3600; // 3[hour]
            }
            else if (maxTime > 15 * 3600)
            {
                e_time = 2 * 3600; // 2[hour]
            }
            else if (maxTime > 27000)
            {
                e_time = 1 * 3600; // 1[hour]
            }

            // One extra block is always added, so the last sample falls inside the axis. Example:
            // interval 60 and 90 records give maxTime 5400 and e_time 1800. Then t_block is 4,
            // t_scale is 7200 / 60 = 120 samples, t_factor is gw / 120 pixels per sample, and the
            // axis spans 120 minutes.
            int t_block = (maxTime / e_time) + 1;
            int t_scale = ((t_block * e_time) / GrpInfo.interval);
            double t_factor = (double)gw / t_scale;
            // Grid columns are gw / t_block pixels apart, rounded down by integer division,
            // starting at the left margin.
            int t_margin = gw / t_block;
            int[] x_point = new int[t_block + 1];
            for (int i = 0; i <= t_block; i++)
            {
                x_point[i] = l + (t_margin * i);
            }
            drawTimMax = t_block * e_time;

            // primary axis
            int pri_max = 1000 * 18; // 18[V] ini
            // The primary axis is fixed at 11 V to 18 V in millivolts with a 1 V step. That gives
            // 7 blocks of gh / 7 pixels each, rounded down.
            int pri_min = 1000 * 11; // 11[V] ini
            int v_scale = 1000;
            int v_length = pri_max - pri_min;
            int v_block = v_length / v_scale;
            int v_scale_p = gh / v_block;
            int[] y_point = new int[v_block + 1];
            for (int i = 0; i <= v_block; i++)
            {
                y_point[i] = t + (v_scale_p * i);
            }
            drawYpriMin = pri_min;
            drawYpriMax = pri_max;

            // secondary axis
            int o_top = v_length;
            int o_scale = pri_max - pri_min;
            int o_bottom = o_top - o_scale;
            drawYsecMin = o_bottom;
            drawYsecMax = o_top;

            // The new bitmap is assigned to the picture box before the old one is disposed, so the
            // control never holds a disposed image.
            Bitmap oldBmp = GraphBmp;
            GraphBmp = new Bitmap(pictureBox1.Width, pictureBox1.Height);
            pictureBox1.Image = GraphBmp;
            if (oldBmp != null)
            {
                oldBmp.Dispose();
            }
            using (Graphics g = Graphics.FromImage(pictureBox1.Image))
            {
                // Only the text rendering hint is changed here. The mouse handler relies on trace
                // pixels keeping their exact pen colors.
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                // Drawing order matters: grid first, then voltage, current and analog, then frame
                // and labels on top. Where traces cross, the later one covers the earlier, and
                // that decides which value the hover readout shows.
                DrawGrid(g, t_block, v_block, x_point, y_point);

                // With zero or one record no polyline can be drawn, so only the grid, frame and
                // labels appear.
                if (GrpInfo.rec_count > 1)
                {

                    DrawVol(g, x_point, pri_max, v_length, gh, t, t_factor);

                    if (cBoxCurrent.Checked)
                    {
                        DrawCur(g, x_point, o_top, o_scale, gh, t, t_factor);
                    }

                    if (cBoxAnalog.Checked)
                    {
                        DrawAna(g, x_point, o_top, o_scale, gh, t, t_factor);
                    }
                }

                DrawOuterframe(g, x_point, y_point);

                DrawScaleMark(g, t_block, v_block, x_point, y_point, e_time, v_scale, pri_max, l);

                // The secondary axis is labeled only while at least one of its traces is selected.
                if (cBoxCurrent.Checked || cBoxAnalog.Checked)
                {
                    DrawScaleMarkOpt(g, v_block, x_point, y_point, v_scale, o_top, r);
                }
            }
        }

        /// <summary>
        /// Writes the summary and the samples as comma-separated text in Shift_JIS encoding,
        /// overwriting any existing file. The first six lines copy the text boxes as shown, dashes
        /// included. After a blank line come a header and one row per record, whose extra columns
        /// follow the checkboxes.
        /// </summary>
        void SaveCSV(string file)
        {
            StreamWriter sw = new StreamWriter(file, false,
                Encoding.GetEncoding("shift_jis"));
            using (sw)
            {
                string str = "Model, " + tBoxModel.Text;
                sw.WriteLine(str);
                str = "Ser.No, " + tBoxSerial.Text;
                sw.WriteLine(str);
                str = "Load, " + tBoxLoad.Text;
                sw.WriteLine(str);
                str = "Time, " + tBoxTime.Text;
                sw.WriteLine(str);
                str = "Capacity, " + tBoxCapacity.Text;
                sw.WriteLine(str);
                str = "First Full Charge, " + tBoxFfcDate.Text;
                sw.WriteLine(str);
                sw.WriteLine("");

                sw.Write("time(min), voltage(V)");
                if (cBoxCurrent.Checked)
                {
                    sw.Write(", current(A)");
                }
                if (cBoxAnalog.Checked)
                {
                    sw.Write(", Analog(V)");
                }
                sw.WriteLine("");

                for (int i = 0; i < GrpInfo.rec_count; i++)
                {
                    // Time is the end of each sample's interval in minutes, so the first row is
                    // one interval rather than zero. With interval 60, row 0 reads 1.0.
                    double time = (GrpInfo.interval * (i + 1)) / 60.0;
                    // Samples are divided by 1,000,000 for output, so a stored voltage of
                    // 14,500,000 is written as 14.500.
                    double vol = GrpInfo.gRec.vol[i] / 1000000.0;
                    double cur = GrpInfo.gRec.cur[i] / 1000000.0;
                    double ana = GrpInfo.gRec.ana[i] / 1000000.0;

                    str = String.Format("{0:0.0}, {1:0.000}", time, vol);
                    if (cBoxCurrent.Checked)
                    {
                        str += String.Format(" ,{0:0.000}", cur);
                    }
                    if (cBoxAnalog.Checked)
                    {
                        str += String.Format(" ,{0:0.000}", ana);
                    }

                    sw.WriteLine(str);
                }
            }
        }

        /// <summary>
        /// Saves a snapshot of pnlGraph, which holds the summary fields, life bar and graph but not
        /// the buttons. The pointer text box is hidden during capture so a hover readout does not
        /// appear in the image, then shown again.
        /// </summary>
        void SaveImage(string file)
        {
            tBoxPointer.Visible = false;
            Bitmap bmp = new Bitmap(pnlGraph.Width, pnlGraph.Height);
            pnlGraph.DrawToBitmap(bmp, new Rectangle(0, 0, pnlGraph.Width, pnlGraph.Height));
            bmp.Save(file);
            bmp.Dispose();
            tBoxPointer.Visible = true;
        }


        /// <summary>
        /// Builds the controls and fills the summary and life bar from gi. The graph stays undrawn
        /// until DrawGraph is called.
        /// </summary>
        public frmGraph(GraphInfo gi, string chid)
        {
            InitializeComponent();

            GraphBmp = null;

            GrpInfo = gi;
            Option = false;
            IsDelete = false;
            // The designer creates both checkboxes checked. Unchecking them here raises
            // CheckedChanged, which is ignored because initialized is still false.
            cBoxCurrent.Visible = false;
            cBoxCurrent.Checked = false;
            cBoxAnalog.Visible = false;
            cBoxAnalog.Checked = false;
            btnDelete.Visible = false;

            this.Text = Application.ProductName;

            DataSetUp(chid);

            LifeBarSetup();

            tBoxPointer.Visible = false;

            // From here on, each checkbox change redraws the graph.
            initialized = true;
        }

        /// <summary>
        /// Turns the extended view on or off. With opt true, the current and analog checkboxes
        /// become visible, still unchecked, and enableDelelte decides the Delete button: 1 shows it
        /// disabled, 2 shows it enabled, any other value hides it. Option affects the margins only
        /// at the next DisplayLineGraph.
        /// </summary>
        public void SetOption(bool opt, int enableDelelte)
        {
            if (opt)
            {
                Option = true;
                cBoxCurrent.Visible = true;
                cBoxAnalog.Visible = true;
                if (enableDelelte == 1)
                {
                    btnDelete.Visible = true;
                    btnDelete.Enabled = false;
                }
                else if (enableDelelte == 2)
                {
                    btnDelete.Visible = true;
                    btnDelete.Enabled = true;
                }
                else
                {
                    btnDelete.Visible = false;
                    btnDelete.Enabled = false;
                }
            }
            else
            {
                Option = false;
                cBoxCurrent.Visible = false;
                cBoxAnalog.Visible = false;
                btnDelete.Visible = false;
            }
        }

        /// <summary>
        /// Public entry point for drawing the graph from outside the form.
        /// </summary>
        public void DrawGraph()
        {
            DisplayLineGraph();
        }

		/// <summary>
		/// Filter index 1 writes CSV, and any other choice writes the panel image to the chosen
		/// name. The finally block restores the default cursor whether or not saving throws, and
		/// exceptions still reach the caller.
		/// </summary>
		void btnSave_Click (object sender, EventArgs e)
		{
            try
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "csv files (*.csv)|*.csv|image files (*.bmp)|*.bmp";
                sfd.FilterIndex = 1;
                sfd.RestoreDirectory = true;

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    Cursor = Cursors.WaitCursor;
                    if (sfd.FilterIndex == 1)
                    {
                        SaveCSV(sfd.FileName);
                    }
                    else
                    {
                        SaveImage(sfd.FileName);
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
		}

		void cBoxOption_CheckedChanged (object sender, EventArgs e)
		{
			// Redraws so the checkbox state takes effect on the traces and the right-hand labels.
			// It is skipped while the constructor runs.
			if (!initialized) return;

            DisplayLineGraph();
		}

		/// <summary>
		/// Shows a readout for the trace under the cursor by reading the pixel color at that point
		/// from GraphBmp. Only an exact match with a trace pen color produces text: red for
		/// voltage, blue for current, aqua for analog. Grid, frame, labels and background hide the
		/// box.
		/// </summary>
		void pictureBox1_MouseMove (object sender, MouseEventArgs e)
		{
			if (GraphBmp == null) 
			{
                tBoxPointer.Visible = false;
                return;
            }

            double time;

            // XY axis ratio (Left bottom 0-0, Right top 1-1)
			double gx = 0.0;
			double gy = 0.0;

            // point color
			Color point = Color.White;

            if ((e.X >= drawXmin) && (e.X <= drawXmax) &&
                (e.Y >= drawYmin) && (e.Y <= drawYmax))
            {
                // gx and gy are 0 at the left and top of the hover window and 1 at its right and
                // bottom edges. gy = 0 therefore maps to the axis maximum below.
                gx = (double)(e.X - drawXmin) / (double)(drawXmax - drawXmin);
                gy = (double)(e.Y - drawYmin) / (double)(drawYmax - drawYmin);
                point = GraphBmp.GetPixel(e.X, e.Y);
            }
            else
            {
                tBoxPointer.Visible = false;
                return;
            }

			String str;
			str = "";

            if (point.ToArgb() == Color.Red.ToArgb())
            {
                // Example: with the 11000..18000 range and gy 0.5, the readout is (18000 - 7000 *
                // 0.5) / 1000 = 14.5 V.
                double vol = Math.Round((drawYpriMax - ((drawYpriMax - drawYpriMin) * gy)) / 1000.0, 1);
                str += String.Format(" Voltage={0:0.0}V ", vol);
            }

            // Blue and aqua pixels are recognized only while their checkbox is on.
            if (cBoxCurrent.Checked)
            {
                if (point.ToArgb() == Color.Blue.ToArgb())
                {
                    double cur = Math.Round((drawYsecMax - ((drawYsecMax - drawYsecMin) * gy)) / 1000.0, 1);
                    str += String.Format(" Current={0:0.0}A ", cur);
                }
            }

            if (cBoxAnalog.Checked)
            {
                if (point.ToArgb() == Color.Aqua.ToArgb())
                {
                    double ana = Math.Round((drawYsecMax - ((drawYsecMax - drawYsecMin) * gy)) / 1000.0, 1);
                    str += String.Format(" Analog={0:0.0}V ", ana);
                }
            }

            if (str.Length < 1)
            {
                tBoxPointer.Visible = false;
                return;
            }

            // Time is the gx fraction of drawTimMax, shown in whole minutes. With drawTimMax 7200
            // and gx 0.25 it reads 30min.
            time = Math.Round((drawTimMax * gx) / 60.0, 0);
            tBoxPointer.Text = String.Format("Time={0}min  {1}", time, str);
            tBoxPointer.Visible = true;
		}

        /// <summary>
        /// Prints one landscape page if the user confirms the print dialog. pd_PrintPage supplies
        /// the page content.
        /// </summary>
        void btnPrint_Click(object sender, EventArgs e)
        {
            PrintDocument pd = new PrintDocument();
            printFont = new Font("Arial", 9, FontStyle.Underline);
            printStr = DateTime.Today.ToShortDateString();
            pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
            pd.DefaultPageSettings.Landscape = true;
            PrintDialog pdlg = new PrintDialog();
            pdlg.Document = pd;
            if (pdlg.ShowDialog() == DialogResult.OK)
            {
                pd.Print();
            }
        }

        /// <summary>
        /// Captures pnlGraph as SaveImage does and scales it to 80% of the printable area. It keeps
        /// the aspect ratio by taking the smaller of the two ratios, then centers the image.
        /// Example: bounds 1000x800 and a 600x400 snapshot give ratios 1.6 and 1.33, so the image
        /// is drawn 800x533 at about (100, 133).
        /// </summary>
        void pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            tBoxPointer.Visible = false;
            Bitmap bmp = new Bitmap(pnlGraph.Width, pnlGraph.Height);
            pnlGraph.DrawToBitmap(bmp, new Rectangle(0, 0, pnlGraph.Width, pnlGraph.Height));

            float printHeight = e.Graphics.VisibleClipBounds.Height * 0.8F;
            float printWidth = e.Graphics.VisibleClipBounds.Width * 0.8F;
            float heightRatio = printHeight / bmp.Height;
            float widthRatio = printWidth / bmp.Width;
            float zoomRatio = heightRatio;
            if (heightRatio > widthRatio)
            {
                zoomRatio = widthRatio;
            }

            float imageSizeH = bmp.Height * zoomRatio;
            float imageSizeW = bmp.Width * zoomRatio;
            float originY = (e.Graphics.VisibleClipBounds.Height - imageSizeH) / 2.0F;
            float originX = (e.Graphics.VisibleClipBounds.Width - imageSizeW) / 2.0F;

            e.Graphics.DrawImage(bmp, originX, originY, imageSizeW, imageSizeH);

            // The whole snapshot fits on this single page.
            e.HasMorePages = false;
            bmp.Dispose();
            tBoxPointer.Visible = true;
        }

        /// <summary>
        /// Closes with IsDelete set to true. The form itself deletes nothing; it only records the
        /// choice.
        /// </summary>
        void btnDelete_Click(object sender, EventArgs e)
        {
            IsDelete = true;
            Close();
        }

		void btnClose_Click (object sender, EventArgs e)
		{
            // Clears IsDelete so a close through this button records no deletion.
            IsDelete = false;
			Close();
		}


		protected override void Dispose (bool disposing)
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose (disposing);
		}


		/// <summary>
		/// Creates the controls and applies layout and text from the form's resources. Everything
		/// that SaveImage and printing capture is added to pnlGraph, while Save, Print, Delete and
		/// Close sit on the form outside it. tBoxPointer is added to the panel first, which puts it
		/// in front of the picture box.
		/// </summary>
		void InitializeComponent ()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGraph));
            this.btnClose = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.tBoxSerial = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tBoxLoad = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tBoxTime = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tBoxCapacity = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tBoxFfcDate = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tBoxModel = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lblLife = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.cBoxCurrent = new System.Windows.Forms.CheckBox();
            this.cBoxAnalog = new System.Windows.Forms.CheckBox();
            this.tBoxChid = new System.Windows.Forms.TextBox();
            this.tBoxPointer = new System.Windows.Forms.TextBox();
            this.pnlGraph = new System.Windows.Forms.Panel();
            this.LifeBar = new VALNORIX.Tools.ProgressBarEx();
            this.btnPrint = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.pnlGraph.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackColor = System.Drawing.Color.White;
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            // 
            // btnSave
            // 
            this.btnSave.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnSave, "btnSave");
            this.btnSave.Name = "btnSave";
            this.btnSave.UseVisualStyleBackColor = false;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // tBoxSerial
            // 
            this.tBoxSerial.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxSerial, "tBoxSerial");
            this.tBoxSerial.Name = "tBoxSerial";
            this.tBoxSerial.ReadOnly = true;
            this.tBoxSerial.ShortcutsEnabled = false;
            this.tBoxSerial.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Name = "label3";
            // 
            // tBoxLoad
            // 
            this.tBoxLoad.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxLoad, "tBoxLoad");
            this.tBoxLoad.Name = "tBoxLoad";
            this.tBoxLoad.ReadOnly = true;
            this.tBoxLoad.ShortcutsEnabled = false;
            this.tBoxLoad.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.Color.White;
            this.label4.Name = "label4";
            // 
            // tBoxTime
            // 
            this.tBoxTime.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxTime, "tBoxTime");
            this.tBoxTime.Name = "tBoxTime";
            this.tBoxTime.ReadOnly = true;
            this.tBoxTime.ShortcutsEnabled = false;
            this.tBoxTime.TabStop = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.ForeColor = System.Drawing.Color.White;
            this.label5.Name = "label5";
            // 
            // tBoxCapacity
            // 
            this.tBoxCapacity.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxCapacity, "tBoxCapacity");
            this.tBoxCapacity.Name = "tBoxCapacity";
            this.tBoxCapacity.ReadOnly = true;
            this.tBoxCapacity.ShortcutsEnabled = false;
            this.tBoxCapacity.TabStop = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.ForeColor = System.Drawing.Color.White;
            this.label6.Name = "label6";
            // 
            // tBoxFfcDate
            // 
            this.tBoxFfcDate.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxFfcDate, "tBoxFfcDate");
            this.tBoxFfcDate.Name = "tBoxFfcDate";
            this.tBoxFfcDate.ReadOnly = true;
            this.tBoxFfcDate.ShortcutsEnabled = false;
            this.tBoxFfcDate.TabStop = false;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.ForeColor = System.Drawing.Color.White;
            this.label7.Name = "label7";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            // 
            // tBoxModel
            // 
            this.tBoxModel.BackColor = System.Drawing.Color.LightSteelBlue;
            resources.ApplyResources(this.tBoxModel, "tBoxModel");
            this.tBoxModel.Name = "tBoxModel";
            this.tBoxModel.ReadOnly = true;
            this.tBoxModel.ShortcutsEnabled = false;
            this.tBoxModel.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Name = "label2";
            // 
            // lblLife
            // 
            resources.ApplyResources(this.lblLife, "lblLife");
            this.lblLife.ForeColor = System.Drawing.Color.White;
            this.lblLife.Name = "lblLife";
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // pictureBox3
            // 
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Name = "lblTitle";
            // 
            // cBoxCurrent
            // 
            resources.ApplyResources(this.cBoxCurrent, "cBoxCurrent");
            // Both checkboxes start checked here; the constructor unchecks and hides them.
            this.cBoxCurrent.Checked = true;
            this.cBoxCurrent.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cBoxCurrent.ForeColor = System.Drawing.Color.White;
            this.cBoxCurrent.Name = "cBoxCurrent";
            this.cBoxCurrent.UseVisualStyleBackColor = true;
            this.cBoxCurrent.CheckedChanged += new System.EventHandler(this.cBoxOption_CheckedChanged);
            // 
            // cBoxAnalog
            // 
            resources.ApplyResources(this.cBoxAnalog, "cBoxAnalog");
            this.cBoxAnalog.Checked = true;
            this.cBoxAnalog.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cBoxAnalog.ForeColor = System.Drawing.Color.White;
            this.cBoxAnalog.Name = "cBoxAnalog";
            this.cBoxAnalog.UseVisualStyleBackColor = true;
            this.cBoxAnalog.CheckedChanged += new System.EventHandler(this.cBoxOption_CheckedChanged);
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
            // tBoxPointer
            // 
            resources.ApplyResources(this.tBoxPointer, "tBoxPointer");
            this.tBoxPointer.Name = "tBoxPointer";
            this.tBoxPointer.ReadOnly = true;
            this.tBoxPointer.TabStop = false;
            // 
            // pnlGraph
            // 
            this.pnlGraph.Controls.Add(this.tBoxPointer);
            this.pnlGraph.Controls.Add(this.pictureBox1);
            this.pnlGraph.Controls.Add(this.tBoxModel);
            this.pnlGraph.Controls.Add(this.label1);
            this.pnlGraph.Controls.Add(this.tBoxFfcDate);
            this.pnlGraph.Controls.Add(this.label7);
            this.pnlGraph.Controls.Add(this.tBoxCapacity);
            this.pnlGraph.Controls.Add(this.label6);
            this.pnlGraph.Controls.Add(this.tBoxTime);
            this.pnlGraph.Controls.Add(this.label5);
            this.pnlGraph.Controls.Add(this.tBoxLoad);
            this.pnlGraph.Controls.Add(this.label4);
            this.pnlGraph.Controls.Add(this.tBoxSerial);
            this.pnlGraph.Controls.Add(this.label3);
            this.pnlGraph.Controls.Add(this.LifeBar);
            this.pnlGraph.Controls.Add(this.lblLife);
            this.pnlGraph.Controls.Add(this.label2);
            this.pnlGraph.Controls.Add(this.cBoxAnalog);
            this.pnlGraph.Controls.Add(this.cBoxCurrent);
            this.pnlGraph.Controls.Add(this.tBoxChid);
            this.pnlGraph.Controls.Add(this.lblTitle);
            this.pnlGraph.Controls.Add(this.pictureBox3);
            this.pnlGraph.Controls.Add(this.pictureBox2);
            resources.ApplyResources(this.pnlGraph, "pnlGraph");
            this.pnlGraph.Name = "pnlGraph";
            // 
            // LifeBar
            // 
            this.LifeBar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(141)))));
            this.LifeBar.BorderColor = System.Drawing.Color.Empty;
            this.LifeBar.DarkForeColor = System.Drawing.Color.Empty;
            resources.ApplyResources(this.LifeBar, "LifeBar");
            this.LifeBar.Name = "LifeBar";
            this.LifeBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.LifeBar.VisualStyle = false;
            // 
            // btnPrint
            // 
            this.btnPrint.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnPrint, "btnPrint");
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.UseVisualStyleBackColor = false;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.btnDelete, "btnDelete");
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.UseVisualStyleBackColor = false;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // frmGraph
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(141)))));
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.pnlGraph);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmGraph";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.pnlGraph.ResumeLayout(false);
            this.pnlGraph.PerformLayout();
            this.ResumeLayout(false);

        }
	}
}
