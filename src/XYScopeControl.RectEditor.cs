/*
 * Adds rectangle regions to the scope. Double-clicking a rectangle asks for a role and password,
 * then opens its property dialog, whose OK path calls back here to rebuild envelope base points
 * from the primary curve. Painting fills each rectangle and draws its four coloured edges with
 * optional direction arrows and vertex labels. When the envelope is enabled, it also draws two
 * dashed copies of the base points, shifted by the envelope offsets. Screen-space hit testing and
 * data-space base-point selection share one point-in-polygon test. The chosen role is kept between
 * double-clicks and preselected at the next login.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace LabVIEWXYScope
{
    /// <summary>
    /// The declaration order is relied on: the property dialog's combo boxes store and read rules
    /// by index, so the order here must match the combo items.
    /// </summary>
    public enum RioEdgeRule
    {
        Entry,
        Exit,
        NoEntry,
        NoExit,
        Free
    }

    /// <summary>
    /// 控件的矩形 (RIO) 部分：绘制、双击编辑和包络基准点。
    /// </summary>
    public partial class XYScopeControl
    {
        /// <summary>
        /// Null until the first successful login, so the login dialog first preselects
        /// Administrator.
        /// </summary>
        private string currentRole;

        public List<EditableRectangle> Rectangles { get; } = new List<EditableRectangle>();

        /// <summary>
        /// 取主曲线（IsPrimary，否则第一条）中落在矩形顶点多边形内的点，按曲线顺序替换原基准点。
        /// </summary>
        public void GenerateEnvelopeBasePointsFromCurve(EditableRectangle rect)
        {
            XYSeries primarySeries = SeriesList.FirstOrDefault(series => series.IsPrimary) ?? SeriesList.FirstOrDefault();
            // Containment is tested in data coordinates against rect.Corners, and the result
            // replaces any previous base points.
            rect.EnvelopeBasePoints = primarySeries.Points.Where(p => Contains(rect.Corners, p)).ToList();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            FitToData();
            // 后画的矩形在上层，所以从后往前找
            EditableRectangle hit = Rectangles.LastOrDefault(r => Contains(r.Corners.Select(ToScreen).ToArray(), e.Location));
            if (hit == null)
                return;
            // Cancelling the login leaves the role unchanged and opens nothing.
            using (PermissionLoginDialog login = new PermissionLoginDialog(currentRole))
            {
                if (login.ShowDialog(this) != DialogResult.OK)
                    return;
                currentRole = login.UserName;
            }
            using (RectPropertyDialog dialog = new RectPropertyDialog(hit, this, currentRole == "Developer"))
                dialog.ShowDialog(this);
        }

        /// <summary>
        /// 射线法。不用 GraphicsPath.IsVisible：Mono 上它按整数像素判断，小数的数据坐标会判错。
        /// </summary>
        private static bool Contains(PointF[] polygon, PointF point)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                PointF a = polygon[i], b = polygon[j];
                // The crossing test divides by b.Y - a.Y only when the edge straddles the point's
                // Y, so that difference is never zero. Example: for square (0,0),(4,0),(4,4),(0,4)
                // and point (1,1), only edge (4,4)-(4,0) crosses to the right, at x=4, giving one
                // toggle, so the point is inside. An empty polygon returns false.
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }

        private void DrawRectangles(Graphics g)
        {
            foreach (EditableRectangle r in Rectangles)
            {
                PointF[] c = r.Corners.Select(ToScreen).ToArray();
                PointF center = new PointF(c.Average(p => p.X), c.Average(p => p.Y));
                // Alpha is FillOpacity scaled to 0..255 and truncated, so an opacity of 0.5 gives
                // 127.
                using (SolidBrush fill = new SolidBrush(Color.FromArgb((int)(r.FillOpacity * 255), LabVIEWToColor(r.FillColorU32))))
                    g.FillPolygon(fill, c);

                // 边 i 从顶点 i 到 i+1：AB 下，BC 右，CD 上，DA 左
                uint[] colors = { r.BottomColorU32, r.RightColorU32, r.TopColorU32, r.LeftColorU32 };
                bool[] arrows = { r.ArrowBottom, r.ArrowRight, r.ArrowTop, r.ArrowLeft };
                bool[] entries = { r.ArrowBottomIsEntry, r.ArrowRightIsEntry, r.ArrowTopIsEntry, r.ArrowLeftIsEntry };
                string[] labels = { r.EdgeLabelA, r.EdgeLabelB, r.EdgeLabelC, r.EdgeLabelD };
                for (int i = 0; i < 4; i++)
                {
                    PointF a = c[i], b = c[(i + 1) % 4];
                    PointF middle = new PointF((a.X + b.X) / 2, (a.Y + b.Y) / 2);
                    using (Pen pen = new Pen(LabVIEWToColor(colors[i]), r.LineWidth))
                    {
                        g.DrawLine(pen, a, b);
                        if (arrows[i])
                        {
                            // 进入时箭头指向矩形内，否则指向外
                            pen.CustomEndCap = new AdjustableArrowCap(4, 4);
                            // The arrow is a 24-pixel line across the edge midpoint, along the
                            // line toward the center. The cap sits at the +toward end, so a
                            // positive value puts the arrowhead inside the rectangle.
                            float toward = entries[i] ? 12 : -12;
                            g.DrawLine(pen, Toward(middle, center, -toward), Toward(middle, center, toward));
                        }
                    }
                    using (StringFormat centered = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                        g.DrawString(labels[i], Font, Brushes.Black, Toward(a, center, -12), centered);
                }

                // DrawLines needs at least two points, which is why the count is checked.
                if (r.EnvelopeEnabled && r.EnvelopeBasePoints.Count >= 2)
                {
                    using (Pen envelope = new Pen(LabVIEWToColor(r.FillColorU32), r.LineWidth) { DashStyle = DashStyle.Dash })
                    {
                        // Offsets are added in data units before conversion to screen coordinates.
                        // Example: base point (5,10) with X1 0 and Y1 -2 draws at data (5,8).
                        foreach (PointF offset in new[] { new PointF((float)r.EnvelopeX1, (float)r.EnvelopeY1), new PointF((float)r.EnvelopeX2, (float)r.EnvelopeY2) })
                            g.DrawLines(envelope, r.EnvelopeBasePoints.Select(p => ToScreen(new PointF(p.X + offset.X, p.Y + offset.Y))).ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// 从 from 朝 target 移动 distance 像素；负值表示背离。
        /// </summary>
        private static PointF Toward(PointF from, PointF target, float distance)
        {
            float dx = target.X - from.X, dy = target.Y - from.Y;
            float length = (float)Math.Sqrt(dx * dx + dy * dy);
            // Coincident points have no direction, and returning from avoids dividing by zero.
            if (length == 0)
                return from;
            return new PointF(from.X + dx / length * distance, from.Y + dy / length * distance);
        }
    }
}
