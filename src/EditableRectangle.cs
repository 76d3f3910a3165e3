/*
 * Holds the data of one editable rectangle: edge labels, geometry, one arrow per edge with an
 * entry flag and a RioEdgeRule, colours in LabVIEW's integer form, and an envelope window with the
 * curve points taken for it. RectPropertyDialog writes these values and XYScopeControl reads them.
 * Corner positions come from RectPropertyDialog.GetCorners and are kept in a cache that only
 * InvalidateCache clears, so the geometry setters alone leave the drawn corners unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LabVIEWXYScope
{
    /// <summary>
    /// 可编辑矩形 (RIO)：RectPropertyDialog 编辑它，XYScopeControl 绘制它。
    /// </summary>
    public class EditableRectangle
    {
        public string Name { get; set; } = "RIO";
        public string EdgeLabelA { get; set; } = "A";
        public string EdgeLabelB { get; set; } = "B";
        public string EdgeLabelC { get; set; } = "C";
        public string EdgeLabelD { get; set; } = "D";

        // 几何：中心、尺寸、角度与剪切；CornerPoints 为 null 时由这些值推出顶点
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Width { get; set; } = 10;
        public double Height { get; set; } = 10;
        public double AngleDeg { get; set; }
        public double ShearX { get; set; }
        public double ShearY { get; set; }
        public List<PointF> CornerPoints { get; set; }

        // 箭头：AB=下，BC=右，CD=上，DA=左
        public bool ArrowBottom { get; set; }
        public bool ArrowRight { get; set; }
        public bool ArrowTop { get; set; }
        public bool ArrowLeft { get; set; }
        /// <summary>
        /// Each entry flag is stored apart from its edge's rule. Setting a rule here does not touch
        /// the flag, which is why the example sets both for the left edge.
        /// </summary>
        public bool ArrowBottomIsEntry { get; set; }
        public bool ArrowRightIsEntry { get; set; }
        public bool ArrowTopIsEntry { get; set; }
        public bool ArrowLeftIsEntry { get; set; }
        public RioEdgeRule ArrowBottomRule { get; set; } = RioEdgeRule.Free;
        public RioEdgeRule ArrowRightRule { get; set; } = RioEdgeRule.Free;
        public RioEdgeRule ArrowTopRule { get; set; } = RioEdgeRule.Free;
        public RioEdgeRule ArrowLeftRule { get; set; } = RioEdgeRule.Free;

        // LabVIEW 颜色 0x00RRGGBB
        public uint FillColorU32 { get; set; } = 0x3399FF;
        public uint BottomColorU32 { get; set; } = 0xFF0000;
        public uint RightColorU32 { get; set; } = 0x00A000;
        public uint TopColorU32 { get; set; } = 0x0000FF;
        public uint LeftColorU32 { get; set; } = 0xFF8000;
        public float FillOpacity { get; set; } = 0.3f;
        public float LineWidth { get; set; } = 2;

        // 包络
        public bool EnvelopeEnabled { get; set; }
        public double EnvelopeX1 { get; set; }
        public double EnvelopeX2 { get; set; }
        public double EnvelopeY1 { get; set; }
        public double EnvelopeY2 { get; set; }
        public List<PointF> EnvelopeBasePoints { get; set; } = new List<PointF>();

        // 数据坐标中的顶点，算一次后供绘制、点击和包络判断使用，直到 InvalidateCache
        private PointF[] cachedCorners;

        /// <summary>
        /// The first read after construction or InvalidateCache computes the corners. Later reads
        /// return the same array instance, so writing into it changes what drawing and hit tests
        /// see.
        /// </summary>
        internal PointF[] Corners
        {
            get { return cachedCorners ?? (cachedCorners = RectPropertyDialog.GetCorners(this)); }
        }

        /// <summary>
        /// Edge 0 is AB (bottom), 1 BC (right), 2 CD (top), 3 DA (left).
        /// </summary>
        public RioEdgeRule GetEdgeRule(int edge)
        {
            // An edge index outside 0 to 3 throws rather than falling back to a default rule. For
            // example, GetEdgeRule(1) returns ArrowRightRule.
            switch (edge)
            {
                case 0: return ArrowBottomRule;
                case 1: return ArrowRightRule;
                case 2: return ArrowTopRule;
                case 3: return ArrowLeftRule;
                default: throw new ArgumentOutOfRangeException(nameof(edge));
            }
        }

        public void InvalidateCache()
        {
            cachedCorners = null;
        }
    }
}
