/*
 * A panel that paints with double buffering and redraws the main map through the main form's
 * DrawMap on every paint.
 */
using System.Windows.Forms;

namespace MapMaker
{
    internal class MapMainPanel : Panel
    {
        public MapMainPanel()
        {
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            // These styles send all painting through OnPaint into an off-screen buffer, which cuts
            // flicker during redraws.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Program.sysSystem.frmMapMainInstance.DrawMap();
        }

        public void MyOnPaint()
        {
            // Runs the same redraw path without a paint message, with null as the event data.
            this.OnPaint(null);
        }
    }
}
