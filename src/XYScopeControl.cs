/*
 * Plots XY curves and rectangles in a Windows Forms control. Each paint refits the view first:
 * FitToData takes the bounding box of all series points and rectangle corners and stores an offset
 * and a scale per axis, and ToScreen applies them to each point. Curves are drawn before
 * rectangles, so the rectangles lie on top.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LabVIEWXYScope
{
    /// <summary>
    /// XY 曲线。
    /// </summary>
    public class XYSeries
    {
        public bool IsPrimary { get; set; }
        public List<PointF> Points { get; set; } = new List<PointF>();
    }

    /// <summary>
    /// XY 示波器控件，由 LabVIEW 的 .NET 容器放在前面板上。
    /// </summary>
    public partial class XYScopeControl : UserControl
    {
        private const float PlotMargin = 20;
        private float fitMinX, fitMinY, fitScaleX = 1, fitScaleY = 1;

        public List<XYSeries> SeriesList { get; } = new List<XYSeries>();

        public XYScopeControl()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
        }

        /// <summary>
        /// LabVIEW 颜色为 0x00RRGGBB。
        /// </summary>
        public static uint ColorToLabVIEW(Color color)
        {
            // Alpha is dropped, so a colour passed through LabVIEWToColor comes back as its opaque
            // form.
            return (uint)(color.R << 16 | color.G << 8 | color.B);
        }

        public static Color LabVIEWToColor(uint value)
        {
            // 不透明：对话框的颜色按钮不接受透明背景
            return Color.FromArgb((int)(value >> 16 & 0xFF), (int)(value >> 8 & 0xFF), (int)(value & 0xFF));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            FitToData();
            using (Pen pen = new Pen(ForeColor))
            {
                // Series with fewer than two points are skipped because Graphics.DrawLines needs
                // at least two.
                foreach (XYSeries series in SeriesList.Where(s => s.Points.Count >= 2))
                    e.Graphics.DrawLines(pen, series.Points.Select(ToScreen).ToArray());
            }
            DrawRectangles(e.Graphics);
        }

        /// <summary>
        /// 让全部曲线点和矩形顶点留边铺满客户区。
        /// </summary>
        private void FitToData()
        {
            List<PointF> all = SeriesList.SelectMany(s => s.Points).Concat(Rectangles.SelectMany(r => r.Corners)).ToList();
            // With nothing to fit, the previous offset and scale stay in place, starting from
            // offset 0 and scale 1.
            if (all.Count == 0)
                return;
            fitMinX = all.Min(p => p.X);
            fitMinY = all.Min(p => p.Y);
            float rangeX = all.Max(p => p.X) - fitMinX, rangeY = all.Max(p => p.Y) - fitMinY;
            // 范围为零时按 1 计，避免除零
            fitScaleX = (ClientSize.Width - 2 * PlotMargin) / (rangeX > 0 ? rangeX : 1);
            fitScaleY = (ClientSize.Height - 2 * PlotMargin) / (rangeY > 0 ? rangeY : 1);
        }

        private PointF ToScreen(PointF p)
        {
            // y 轴向上：A 在左下，D 在左上
            return new PointF(PlotMargin + (p.X - fitMinX) * fitScaleX,
                ClientSize.Height - PlotMargin - (p.Y - fitMinY) * fitScaleY);
        }
    }
}
