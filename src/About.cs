/*
 * Shows the About dialog for the uploader. The logo box is painted by hand with GDI+ instead of
 * from an image. The constructor keeps the ConfigValues it receives so that the link handler can
 * choose a page by registration status. The designer creates the timer already enabled with a 5000
 * ms interval, so the dialog closes itself about five seconds after it is built.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Diagnostics;

namespace FTPMakerClient {
    /// <summary>
    /// About Dialog
    /// </summary>
    public partial class About : Form {
        private ConfigValues configVal;

        /// <summary>
        /// Default constructor
        /// </summary>
        public About(ConfigValues conf) {
            InitializeComponent();
            this.configVal = conf;
        }

        /// <summary>
        /// Repaints the logo picture control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowLogo(object sender, PaintEventArgs e) {
            Graphics g = e.Graphics;
            Color hlBlue = Color.FromArgb(49, 106, 197);
            Color bkBlue = Color.FromArgb(57, 110, 177);
            Color blue = SystemColors.HotTrack;
            Pen pen = new Pen(blue, 3);
            Pen penp = new Pen(hlBlue, 3);
            SolidBrush sb = new SolidBrush(blue);
            Font font = new Font("Arial Rounded MT Bold", 30, FontStyle.Regular, GraphicsUnit.Pixel);

            Rectangle rt;

            // Moves the origin to point (25, 20) of the 48x40 box and rotates the axes by -30
            // degrees, so every shape below is placed around that origin.
            g.TranslateTransform(25, 20);
            g.RotateTransform(-30);

            // Runs for i = 1, 3, 5, 7, 9, 11, giving six bars. Each bar's bottom edge sits at y =
            // 24 and its height is 4*i, so i = 11 gives a 44-pixel bar from y = -20 to 24.
            for (int i = 1; i < 12; i += 2) {
                rt = new Rectangle(-25, 24 - 4 * i, 50, 4 * i);

                g.FillRectangle(sb, rt.X, rt.Y, 2, rt.Height);
                g.DrawRectangle(pen, rt);

                LinearGradientBrush lgb = new LinearGradientBrush(rt,
                    hlBlue, bkBlue, LinearGradientMode.ForwardDiagonal);
                // The gradient leaves out the 4-pixel left strip painted above and the bottom 2
                // pixels, so the outline and the dark edge stay visible.
                g.FillRectangle(lgb, rt.X + 4, rt.Y, rt.Width - 4, rt.Height - 2);
                lgb.Dispose();

                g.DrawLine(penp, rt.X + 4, rt.Y, rt.X + 4, rt.Y + rt.Height - 2);
            }
            g.DrawString("FTP", font, sb, -45, -3);
            penp.Dispose();
            pen.Dispose();
            sb.Dispose();
            font.Dispose();
            // Undoes the translate and rotate on the shared Graphics, so anything painted on it
            // afterwards is not tilted.
            g.ResetTransform();
        }

        /// <summary>
        /// Link clicked event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            try {
                // Unregistered copies open the purchase page and registered ones open the home
                // page. If starting the browser throws, the exception is swallowed and Close is
                // skipped, so the dialog stays open.
                if (!configVal.Registered)
                {
                    Process.Start("http://www.vendor.example/buy.html");
                }
                else
                {
                    Process.Start("http://www.vendor.example/");
                }
                Close();
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Tick Event: close by timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_Tick(object sender, EventArgs e) {
            // The Visible check means a tick that arrives after the dialog is gone does nothing.
            if (Visible) {
                Close();
            }
        }
    }
}
