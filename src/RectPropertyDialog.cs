/*
 * Builds a fixed-layout property form for one EditableRectangle and, on OK, writes the edited
 * values back into that same object and repaints the owning scope control. Every field is filled
 * from the rectangle at construction. For a non-Developer most inputs are disabled, and the OK
 * handler writes only the envelope checkbox and offsets. A Developer also writes the name, labels,
 * geometry, edge rules, colours, opacity and line width. Geometry edits take one of two paths:
 * changed corner boxes replace the stored corners and rederive center, size and angle; otherwise
 * the angle, width and height boxes are written back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

namespace LabVIEWXYScope
{
    /// <summary>
    /// 矩形属性编辑对话框。
    /// </summary>
    public class RectPropertyDialog : Form
    {
        // ========== 字段 ==========
        private EditableRectangle rect;
        /// <summary>
        /// May be null; the OK handler then skips base-point generation and the repaint.
        /// </summary>
        private XYScopeControl parentControl;
        /// <summary>
        /// Set in the constructor before any helper runs, because every Create helper reads it to
        /// decide enabled, read-only and colour state.
        /// </summary>
        private readonly bool isDeveloper;

        // 名称
        private TextBox txtName;
        // 顶点标记
        private TextBox txtLabelA, txtLabelB, txtLabelC, txtLabelD;
        // ABCD坐标
        private NumericUpDown numAX, numAY, numBX, numBY, numCX, numCY, numDX, numDY;
        // 角度/宽度/高度
        private NumericUpDown numAngle, numWidth, numHeight;
        // 填充透明度/线宽
        private NumericUpDown numOpacity, numLineWidth;
        // 包络参数
        private NumericUpDown numEnvelopeY1, numEnvelopeY2;
        // 包络X1/X2
        private NumericUpDown numEnvelopeX1, numEnvelopeX2;
        private CheckBox chkEnvelope;
        // 箭头设置
        private CheckBox chkTop, chkBottom, chkLeft, chkRight;
        private ComboBox cmbTopDir, cmbBottomDir, cmbLeftDir, cmbRightDir;
        // 颜色显示
        private Button btnFill, btnTop, btnBottom, btnLeft, btnRight;
        // 按钮
        private Button btnOK, btnCancel;
        /// <summary>
        /// Parent of every input and label the helpers add, so it must exist before AddLabel is
        /// first called.
        /// </summary>
        private Panel mainPanel;

        // ========== 构造函数 ==========
        public RectPropertyDialog(EditableRectangle r, XYScopeControl control, bool developer)
        {
            rect = r;
            parentControl = control;
            isDeveloper = developer;
            Text = "矩形属性设置 - " + r.Name;
            ClientSize = new Size(620, 520);
            MinimumSize = new Size(620, 520);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;

            Panel titlePanel = new Panel {
                Dock = DockStyle.Top,
                Height = 42,
                Padding = new Padding(20, 10, 12, 4)
            };
            titlePanel.Controls.Add(new Label {
                Text = "RIO 属性设置",
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font(Font, FontStyle.Bold),
                ForeColor = Color.FromArgb(0, 90, 160)
            });

            mainPanel = new Panel {
                Dock = DockStyle.Fill,
                AutoScroll = false,
                Padding = new Padding(12)
            };
            // The Fill panel is added before the Top title panel because docking lays out the most
            // recently added control first; in this order the title takes the top 42 pixels and
            // the main panel gets the rest.
            Controls.Add(mainPanel);
            Controls.Add(titlePanel);

            // Running top offset of the current row inside mainPanel; each block adds its own
            // height before the next row starts.
            int y = 5;
            // 名称
            AddLabel("名称:", 20, y);
            txtName = new TextBox {
                Text = r.Name,
                Location = new Point(55, y - 3),
                Width = 100,
                ReadOnly = !isDeveloper,
                BackColor = isDeveloper ? SystemColors.Window : SystemColors.Control
            };
            mainPanel.Controls.Add(txtName);
            // 角度
            AddLabel("角度(°):", 165, y);
            // An angle outside -360..360, or a width or height below 0.001, makes the Value setter
            // throw ArgumentOutOfRangeException here, so such a rectangle cannot open this dialog.
            numAngle = CreateReadOnlyNumeric(-360, 360, (decimal)r.AngleDeg, 230, y);
            // 宽度/高度
            AddLabel("宽度:", 350, y);
            numWidth = CreateReadOnlyNumeric(0.001m, 100000, (decimal)r.Width, 390, y);
            AddLabel("高度:", 475, y);
            numHeight = CreateReadOnlyNumeric(0.001m, 100000, (decimal)r.Height, 515, y);

            y += 38;
            // 参数设置标题
            AddGroupLabel("RIO 设置参数 - XY 包络判断", 20, y);
            // 包络参数行
            chkEnvelope = new CheckBox { Text = "启用包络", Checked = r.EnvelopeEnabled,
                Location = new Point(20, y + 22), AutoSize = true };
            mainPanel.Controls.Add(chkEnvelope);

            AddLabel("X1:", 20, y + 50);
            // The envelope offsets are created through the helper that disables them for
            // non-Developers, then the loop below unlocks them for every role.
            numEnvelopeX1 = CreateReadOnlyNumeric(-1000000000, 1000000000, (decimal)r.EnvelopeX1, 45, y + 47);
            numEnvelopeX1.DecimalPlaces = 3;
            AddLabel("X2:", 110, y + 50);
            numEnvelopeX2 = CreateReadOnlyNumeric(-1000000000, 1000000000, (decimal)r.EnvelopeX2, 135, y + 47);
            numEnvelopeX2.DecimalPlaces = 3;
            AddLabel("Y1:", 200, y + 50);
            numEnvelopeY1 = CreateReadOnlyNumeric(-1000000000, 1000000000, (decimal)r.EnvelopeY1, 225, y + 47);
            numEnvelopeY1.DecimalPlaces = 3;
            AddLabel("Y2:", 290, y + 50);
            numEnvelopeY2 = CreateReadOnlyNumeric(-1000000000, 1000000000, (decimal)r.EnvelopeY2, 315, y + 47);
            numEnvelopeY2.DecimalPlaces = 3;
            // 包络参数对所有角色可编辑，其余字段仍只有 Developer 可编辑
            foreach (NumericUpDown envelopeBox in new[] { numEnvelopeX1, numEnvelopeX2, numEnvelopeY1, numEnvelopeY2 })
            {
                envelopeBox.Enabled = true;
                envelopeBox.ReadOnly = false;
                envelopeBox.BackColor = SystemColors.Window;
            }

            y += 78;
            // 顶点标记
            AddLabel("顶点标记 (A=左下, B=右下, C=右上, D=左上):", 20, y);
            y += 20;
            txtLabelA = CreateEditableTextBox(r.EdgeLabelA, 35, y, 40);
            AddLabel("A:", 20, y + 3);
            txtLabelB = CreateEditableTextBox(r.EdgeLabelB, 115, y, 40);
            AddLabel("B:", 100, y + 3);
            txtLabelC = CreateEditableTextBox(r.EdgeLabelC, 195, y, 40);
            AddLabel("C:", 180, y + 3);
            txtLabelD = CreateEditableTextBox(r.EdgeLabelD, 275, y, 40);
            AddLabel("D:", 260, y + 3);

            y += 34;
            AddGroupLabel("ABCD 顶点坐标", y);
            y += 24;
            // These corners fill the coordinate boxes and are captured by the OK handler, so the
            // comparison there is always against the values the dialog opened with.
            PointF[] corners = GetCorners(r);
            numAX = CreateReadOnlyCoordinateNumeric("A X:", corners[0].X, 20, y);
            numAY = CreateReadOnlyCoordinateNumeric("A Y:", corners[0].Y, 145, y);
            numBX = CreateReadOnlyCoordinateNumeric("B X:", corners[1].X, 325, y);
            numBY = CreateReadOnlyCoordinateNumeric("B Y:", corners[1].Y, 450, y);

            y += 32;
            numCX = CreateReadOnlyCoordinateNumeric("C X:", corners[2].X, 20, y);
            numCY = CreateReadOnlyCoordinateNumeric("C Y:", corners[2].Y, 145, y);
            numDX = CreateReadOnlyCoordinateNumeric("D X:", corners[3].X, 325, y);
            numDY = CreateReadOnlyCoordinateNumeric("D Y:", corners[3].Y, 450, y);

            y += 28;
            AddLabel("箭头显示设置及进出方向:", 20, y);
            y += 24;
            chkBottom = CreateReadOnlyCheck("AB边(下边)显示箭头", r.ArrowBottom, 30, y);
            // Edge indices 0 to 3 follow the A-B, B-C, C-D, D-A order that DrawRectangles uses, so
            // bottom, right, top and left map to 0, 1, 2 and 3.
            cmbBottomDir = CreateReadOnlyDirCombo(r.GetEdgeRule(0), 180, y);
            chkRight = CreateReadOnlyCheck("BC边(右边)显示箭头", r.ArrowRight, 330, y);
            cmbRightDir = CreateReadOnlyDirCombo(r.GetEdgeRule(1), 480, y);

            y += 32;
            chkTop = CreateReadOnlyCheck("CD边(上边)显示箭头", r.ArrowTop, 30, y);
            cmbTopDir = CreateReadOnlyDirCombo(r.GetEdgeRule(2), 180, y);
            chkLeft = CreateReadOnlyCheck("DA边(左边)显示箭头", r.ArrowLeft, 330, y);
            cmbLeftDir = CreateReadOnlyDirCombo(r.GetEdgeRule(3), 480, y);

            y += 28;
            AddGroupLabel("颜色设置", y);
            y += 24;
            btnFill = CreateReadOnlyColorButton("填充色", r.FillColorU32, 30, y);
            btnBottom = CreateReadOnlyColorButton("AB边(下)色", r.BottomColorU32, 145, y);
            btnRight = CreateReadOnlyColorButton("BC边(右)色", r.RightColorU32, 260, y);
            btnTop = CreateReadOnlyColorButton("CD边(上)色", r.TopColorU32, 375, y);
            btnLeft = CreateReadOnlyColorButton("DA边(左)色", r.LeftColorU32, 490, y);

            y += 40;
            AddLabel("填充透明度 (0~1):", 20, y);
            numOpacity = CreateReadOnlyNumeric(0, 1, (decimal)r.FillOpacity, 130, y);
            numOpacity.DecimalPlaces = 3;
            AddLabel("线宽:", 225, y);
            numLineWidth = CreateReadOnlyNumeric(0.5m, 20, (decimal)r.LineWidth, 265, y);
            numLineWidth.DecimalPlaces = 3;

            y += 28;
            AddLabel(isDeveloper ? "提示: Developer 权限可编辑全部参数" : "提示: 仅包络相关参数可编辑", 20, y);

            btnOK = new Button { Text = "确定", DialogResult = DialogResult.OK,
                Size = new Size(95, 34), Location = new Point(340, y) };
            btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel,
                Size = new Size(95, 34), Location = new Point(450, y) };
            mainPanel.Controls.Add(btnOK);
            mainPanel.Controls.Add(btnCancel);
            // Enter presses OK and Escape presses Cancel; both buttons carry a DialogResult, so
            // either one closes the form after its Click handlers run.
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            // ========== 事件处理 ==========
            btnOK.Click += (s, e) => {
                // The handler never resets DialogResult, so the dialog closes with OK even when
                // the missing-data message below is shown.
                bool enabled = chkEnvelope.Checked;

                // For non-Developers, values in the disabled controls are ignored; only the
                // envelope block further down is written.
                if (isDeveloper)
                {
                    rect.Name = txtName.Text.Trim();
                    rect.EdgeLabelA = txtLabelA.Text;
                    rect.EdgeLabelB = txtLabelB.Text;
                    rect.EdgeLabelC = txtLabelC.Text;
                    rect.EdgeLabelD = txtLabelD.Text;

                    PointF[] newCorners = new PointF[4] {
                        new PointF((float)numAX.Value, (float)numAY.Value),
                        new PointF((float)numBX.Value, (float)numBY.Value),
                        new PointF((float)numCX.Value, (float)numCY.Value),
                        new PointF((float)numDX.Value, (float)numDY.Value)
                    };
                    // The boxes are compared with the corners they showed, stored or derived by
                    // GetCorners, after the same decimal round trip, which keeps only seven
                    // significant digits. Any coordinate that moves more than 0.0001 counts as an
                    // edit.
                    bool cornerEdited = corners
                        .Zip(newCorners, (oldPoint, newPoint) =>
                            Math.Abs((float)(decimal)oldPoint.X - newPoint.X) > 0.0001f
                                || Math.Abs((float)(decimal)oldPoint.Y - newPoint.Y) > 0.0001f)
                        .Any(changed => changed);

                    // Computed before the scalars are written back, because afterwards every
                    // difference would be zero. Example: stored width 10 with the box at 10.5
                    // makes this true, so the stored corners are cleared and GetCorners falls back
                    // to center, angle and size.
                    bool geometryScalarChanged = Math.Abs(rect.AngleDeg - (double)numAngle.Value) > 1e-9
                        || Math.Abs(rect.Width - (double)numWidth.Value) > 1e-9
                        || Math.Abs(rect.Height - (double)numHeight.Value) > 1e-9;

                    // Corner edits win over scalar edits. When both changed, the angle, width and
                    // height boxes are discarded and those values are derived from the new corners
                    // instead.
                    if (cornerEdited)
                    {
                        rect.CornerPoints = newCorners.ToList();
                        UpdateGeometryFromCorners(rect, newCorners);
                    }
                    else
                    {
                        rect.AngleDeg = (double)numAngle.Value;
                        rect.Width = (double)numWidth.Value;
                        rect.Height = (double)numHeight.Value;
                        // When nothing geometric changed, the stored corners are kept, so saving a
                        // non-geometry edit does not reshape a corner-defined rectangle.
                        if (geometryScalarChanged)
                            rect.CornerPoints = null;
                    }

                    rect.ArrowBottom = chkBottom.Checked;
                    rect.ArrowRight = chkRight.Checked;
                    rect.ArrowTop = chkTop.Checked;
                    rect.ArrowLeft = chkLeft.Checked;

                    // Only Entry counts as an entry arrow. Exit, NoEntry, NoExit and
                    // Free all store false here.
                    rect.ArrowBottomIsEntry = cmbBottomDir.SelectedIndex == (int)RioEdgeRule.Entry;
                    rect.ArrowRightIsEntry = cmbRightDir.SelectedIndex == (int)RioEdgeRule.Entry;
                    rect.ArrowTopIsEntry = cmbTopDir.SelectedIndex == (int)RioEdgeRule.Entry;
                    rect.ArrowLeftIsEntry = cmbLeftDir.SelectedIndex == (int)RioEdgeRule.Entry;
                    // The cast relies on the combo items being listed in the enum's declaration
                    // order.
                    rect.ArrowBottomRule = (RioEdgeRule)cmbBottomDir.SelectedIndex;
                    rect.ArrowRightRule = (RioEdgeRule)cmbRightDir.SelectedIndex;
                    rect.ArrowTopRule = (RioEdgeRule)cmbTopDir.SelectedIndex;
                    rect.ArrowLeftRule = (RioEdgeRule)cmbLeftDir.SelectedIndex;

                    // Colours come from the buttons' BackColor, which the colour-picker click
                    // handler updates.
                    rect.FillColorU32 = XYScopeControl.ColorToLabVIEW(btnFill.BackColor);
                    rect.BottomColorU32 = XYScopeControl.ColorToLabVIEW(btnBottom.BackColor);
                    rect.RightColorU32 = XYScopeControl.ColorToLabVIEW(btnRight.BackColor);
                    rect.TopColorU32 = XYScopeControl.ColorToLabVIEW(btnTop.BackColor);
                    rect.LeftColorU32 = XYScopeControl.ColorToLabVIEW(btnLeft.BackColor);
                    rect.FillOpacity = (float)numOpacity.Value;
                    rect.LineWidth = (float)numLineWidth.Value;
                }

                // Written for every role; for a non-Developer this block is the only change made
                // to the rectangle.
                rect.EnvelopeEnabled = enabled;
                rect.EnvelopeY1 = (double)numEnvelopeY1.Value;
                rect.EnvelopeY2 = (double)numEnvelopeY2.Value;
                rect.EnvelopeX1 = (double)numEnvelopeX1.Value;
                rect.EnvelopeX2 = (double)numEnvelopeX2.Value;

                // Runs after every geometry edit and before the envelope points are taken, so
                // containment and the repaint use the new corners, not the cached ones.
                rect.InvalidateCache();

                // 启用包络且主曲线至少有2个点时，根据包含的点生成基准点
                if (enabled && parentControl != null)
                {
                    // 获取主XY曲线
                    var seriesList = parentControl.SeriesList;
                    // The primary series is the first one flagged IsPrimary, otherwise the first
                    // series. An empty list gives null and falls through to the message branch.
                    var primarySeries = seriesList.FirstOrDefault(series => series.IsPrimary) ?? seriesList.FirstOrDefault();

                    if (primarySeries != null && primarySeries.Points.Count >= 2)
                    {
                        // 根据包含的数据点生成基准点
                        parentControl.GenerateEnvelopeBasePointsFromCurve(rect);
                    }
                    else
                    {
                        // 没有数据时给用户提示
                        MessageBox.Show("当前没有有效的XY曲线数据，无法生成包络基准点。\n请先加载XY曲线数据。",
                            "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }

                // The repaint is requested whether or not the envelope is enabled, so every edit
                // shows at once.
                if (parentControl != null)
                    parentControl.Invalidate();
            };
        }

        /// <summary>
        /// Rebuilds center, size and angle from four corners. The center is their mean, width and
        /// angle come from edge A-B, and height comes from edge B-C. Example: A(0,0), B(4,0),
        /// C(4,2), D(0,2) give center (2,1), width 4, height 2 and angle 0. With A(0,0) and B(0,3),
        /// the angle is atan2(3,0), which is 90 degrees.
        /// </summary>
        private static void UpdateGeometryFromCorners(EditableRectangle target, PointF[] corners)
        {
            double centerX = corners.Average(p => (double)p.X);
            double centerY = corners.Average(p => (double)p.Y);
            double dx = corners[1].X - corners[0].X;
            double dy = corners[1].Y - corners[0].Y;
            double angle = Math.Atan2(dy, dx);
            double width = Math.Sqrt(dx * dx + dy * dy);

            double rx = corners[2].X - corners[1].X;
            double ry = corners[2].Y - corners[1].Y;
            double height = Math.Sqrt(rx * rx + ry * ry);

            target.CenterX = centerX;
            target.CenterY = centerY;
            // The 0.001 floor matches the width and height boxes' Minimum, so a collapsed edge
            // cannot make the dialog throw when it is reopened.
            target.Width = Math.Max(0.001, width);
            target.Height = Math.Max(0.001, height);
            target.AngleDeg = angle * 180.0 / Math.PI;
            // Shear is zeroed because the stored corners now carry the full shape.
            target.ShearX = 0;
            target.ShearY = 0;
        }

        // ========== 辅助方法 ==========
        private NumericUpDown CreateReadOnlyNumeric(decimal min, decimal max, decimal value, int x, int y)
        {
            // Despite the helper's name, the box is enabled and editable for a Developer and
            // disabled and grey for other roles. Minimum and Maximum are assigned in the
            // initializer before Value, so Value is range-checked against the intended bounds.
            NumericUpDown numeric = new NumericUpDown {
                Minimum = min,
                Maximum = max,
                Value = value,
                Location = new Point(x, y - 3),
                Width = 60,
                DecimalPlaces = 3,
                ReadOnly = !isDeveloper,
                BackColor = isDeveloper ? SystemColors.Window : SystemColors.Control,
                Enabled = isDeveloper
            };
            mainPanel.Controls.Add(numeric);
            return numeric;
        }

        private TextBox CreateEditableTextBox(string value, int x, int y, int width)
        {
            // Unlike the numeric boxes, these stay enabled for every role, so non-Developers can
            // still select and copy the text; ReadOnly blocks their edits.
            TextBox textBox = new TextBox {
                Text = value,
                Location = new Point(x, y),
                Width = width,
                ReadOnly = !isDeveloper,
                BackColor = isDeveloper ? SystemColors.Window : SystemColors.Control
            };
            mainPanel.Controls.Add(textBox);
            return textBox;
        }

        private NumericUpDown CreateReadOnlyCoordinateNumeric(string label, float value, int x, int y)
        {
            AddLabel(label, x, y + 3);
            // Coordinates use ±1e9 bounds, and a corner outside that range throws when the dialog
            // opens, as with the other numeric boxes.
            NumericUpDown numeric = CreateReadOnlyNumeric(-1000000000, 1000000000, (decimal)value, x + 38, y);
            numeric.DecimalPlaces = 3;
            return numeric;
        }

        private CheckBox CreateReadOnlyCheck(string text, bool isChecked, int x, int y)
        {
            CheckBox checkBox = new CheckBox {
                Text = text, Checked = isChecked,
                Location = new Point(x, y), AutoSize = true,
                Enabled = isDeveloper
            };
            mainPanel.Controls.Add(checkBox);
            return checkBox;
        }

        private ComboBox CreateReadOnlyDirCombo(RioEdgeRule rule, int x, int y)
        {
            // The item order must match RioEdgeRule's declaration order, because rules are stored
            // and restored by index.
            ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(x, y - 3), Width = 100,
                Enabled = isDeveloper,
                BackColor = isDeveloper ? SystemColors.Window : SystemColors.Control };
            combo.Items.AddRange(new object[] { "进入 (Entry)", "穿出 (Exit)",
                "不进入 (No Entry)", "不穿出 (No Exit)", "无条件 (Free)" });
            // Casting the rule to int selects the item at that position; a value outside 0..4
            // throws ArgumentOutOfRangeException.
            combo.SelectedIndex = (int)rule;
            mainPanel.Controls.Add(combo);
            return combo;
        }

        private Button CreateReadOnlyColorButton(string text, uint colorU32, int x, int y)
        {
            Button btn = new Button { Text = text, Location = new Point(x, y),
                Size = new Size(100, 30), BackColor = XYScopeControl.LabVIEWToColor(colorU32),
                FlatStyle = FlatStyle.Flat,
                Enabled = isDeveloper };
            // Only a Developer's buttons get a picker. The button's BackColor is the working value
            // that the OK handler converts back, and it changes only when the colour dialog
            // returns OK.
            if (isDeveloper)
            {
                btn.Click += (s, e) => {
                    using (ColorDialog cd = new ColorDialog()) {
                        cd.Color = btn.BackColor; cd.FullOpen = true;
                        if (cd.ShowDialog(this) == DialogResult.OK) btn.BackColor = cd.Color;
                    }
                };
            }
            mainPanel.Controls.Add(btn);
            return btn;
        }

        private void AddLabel(string text, int x, int y)
        {
            mainPanel.Controls.Add(new Label { Text = text,
                Location = new Point(x, y), AutoSize = true });
        }

        private void AddGroupLabel(string text, int y)
        {
            AddGroupLabel(text, 20, y);
        }

        /// <summary>
        /// Draws a bold blue heading at an explicit left offset; the two-argument overload fixes
        /// that offset at 20.
        /// </summary>
        private void AddGroupLabel(string text, int x, int y)
        {
            mainPanel.Controls.Add(new Label { Text = text, Location = new Point(x, y), AutoSize = true,
                Font = new Font(Font, FontStyle.Bold),
                ForeColor = Color.FromArgb(0, 90, 160) });
        }

        /// <summary>
        /// Returns the stored corners when exactly four exist; otherwise builds them from center,
        /// size, angle and shear. The local corners are offsets from the center, rotated by the
        /// angle and then shifted by the center. Example: center (10,5), width 4, height 2, angle 0
        /// and no shear give A(8,4), B(12,4), C(12,6), D(8,6).
        /// </summary>
        internal static PointF[] GetCorners(EditableRectangle r)
        {
            // Any other count, such as an empty or three-point list, is ignored and the computed
            // corners are used instead.
            if (r.CornerPoints != null && r.CornerPoints.Count == 4)
                return r.CornerPoints.ToArray();

            double angleRad = r.AngleDeg * Math.PI / 180;
            double cos = Math.Cos(angleRad), sin = Math.Sin(angleRad);
            double hw = r.Width / 2, hh = r.Height / 2;
            // Shear offsets only the first two local corners, A and B; C and D keep their
            // unsheared positions.
            PointF[] local = new PointF[4] {
                new PointF((float)(-hw + r.ShearX), (float)(-hh + r.ShearY)),
                new PointF((float)(hw + r.ShearX), (float)(-hh + r.ShearY)),
                new PointF( (float)hw, (float)hh),
                new PointF(-(float)hw, (float)hh) };
            return local.Select(p =>
                new PointF((float)(p.X * cos - p.Y * sin + r.CenterX),
                    (float)(p.X * sin + p.Y * cos + r.CenterY))).ToArray();
        }
    }
}
