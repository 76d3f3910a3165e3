/*
 * Drives the scope control the way a front-panel user would: a shown form hosts it, a subclass
 * raises double-clicks, and a timer answers the modal login, message and property dialogs that
 * follow. Private controls of those dialogs are reached by reflection through their field names,
 * so renaming a dialog field breaks these tests. The cases cover the password gate, how developer
 * edits rebuild rectangle geometry and edge rules, which curve points the envelope takes, the
 * administrator's limited edits, fill painting and colour conversion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LabVIEWXYScope;
using Xunit;

// 模态对话框都在同一个 UI 线程上驱动
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LabVIEWXYScope.Tests
{
    /// <summary>
    /// Hosts the control on a shown form and double-clicks it, as a user on LabVIEW's front panel would.
    /// </summary>
    public sealed class XYScopeControlTests : IDisposable
    {
        /// <summary>
        /// The login must accept this text, and the tests expect any other text to be refused.
        /// </summary>
        private const string Password = "PASSWORD_PLACEHOLDER";

        /// <summary>
        /// OnMouseDoubleClick is protected, so a subclass exposes it to raise the event without
        /// real mouse input.
        /// </summary>
        private sealed class TestScope : XYScopeControl
        {
            public void DoubleClickAt(Point p)
            {
                OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, p.X, p.Y, 0));
            }
        }

        private readonly Form host = new Form { ClientSize = new Size(400, 300) };
        private readonly TestScope scope = new TestScope { Dock = DockStyle.Fill };
        /// <summary>
        /// As the only fitted shape, this rectangle is stretched over the client area inside the
        /// margin, and the tests rely on the client centre falling inside it.
        /// </summary>
        private readonly EditableRectangle rect = new EditableRectangle { CenterX = 5, CenterY = 5, Width = 6, Height = 2 };

        public XYScopeControlTests()
        {
            scope.Rectangles.Add(rect);
            host.Controls.Add(scope);
            // Showing the form gives the control its handle and real client size, which the
            // centred click and the hit test need.
            host.Show();
        }

        public void Dispose()
        {
            host.Dispose();
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Double-clicks the client centre (or <paramref name="at"/>) and, from a timer, answers each
        /// modal form that opens: the login with role and password, message boxes by closing them,
        /// the property dialog by <paramref name="edit"/> and OK. Returns the titles seen.
        /// </summary>
        private List<string> DoubleClick(string role, string password, Action<RectPropertyDialog> edit = null, Point? at = null)
        {
            List<string> seen = new List<string>();
            // The timer keeps ticking while a form stays open. handled.Add returns false for a
            // form already answered, so each form is handled only once.
            HashSet<Form> handled = new HashSet<Form>();
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // The list is copied first because closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && handled.Add(f)).ToList())
                    {
                        seen.Add(form.Text);
                        if (form.Text == "权限登录")
                        {
                            Field<ComboBox>(form, "userComboBox").SelectedItem = role;
                            Field<TextBox>(form, "passwordTextBox").Text = password;
                        }
                        else if (form is RectPropertyDialog dialog)
                            edit?.Invoke(dialog);
                        else
                        {
                            form.Close();
                            continue;
                        }
                        // OK 可能再弹出消息框，所以放到定时器之外执行
                        form.BeginInvoke((Action)form.AcceptButton.PerformClick);
                    }
                };
                timer.Start();
                // The click blocks inside the dialogs' modal loops until every dialog closes.
                // Those loops fire the timer's Tick, so the timer must be started before the
                // click.
                scope.DoubleClickAt(at ?? new Point(scope.ClientSize.Width / 2, scope.ClientSize.Height / 2));
            }
            return seen;
        }

        [Fact]
        public void DoubleClickOpensEditorOnlyBehindTheRightPassword()
        {
            // The point (2,2) lies in the 20 px margin, outside the rectangle, so no form opens at
            // all.
            Assert.Empty(DoubleClick("Developer", Password, at: new Point(2, 2)));

            List<string> seen = DoubleClick("Developer", "wrong");
            // A wrong password shows the failure message and never reaches the property dialog.
            Assert.Equal(new[] { "权限登录", "登录失败" }, seen);

            bool editable = false;
            seen = DoubleClick("Developer", Password, dialog =>
                editable = Field<NumericUpDown>(dialog, "numAngle").Enabled && !Field<TextBox>(dialog, "txtName").ReadOnly);
            Assert.Equal(new[] { "权限登录", "矩形属性设置 - RIO" }, seen);
            Assert.True(editable);
        }

        [Fact]
        public void DeveloperOkRebuildsGeometryFromCornersAndStoresRules()
        {
            // 没有存下顶点、坐标过千时，只改角度也要生效
            rect.CenterX = 1234.5678;
            DoubleClick("Developer", Password, dialog => Field<NumericUpDown>(dialog, "numAngle").Value = 30);
            Assert.Equal(30.0, rect.AngleDeg);
            Assert.Null(rect.CornerPoints);

            DoubleClick("Developer", Password, dialog =>
            {
                // The typed corners are A(0,0), B(4,0), C(4,2) and D(0,2), an axis-aligned box.
                // This gives centre (2,1), width |AB| = 4, height |BC| = 2 and angle 0, the values
                // asserted below.
                decimal[] typed = { 0, 0, 4, 0, 4, 2, 0, 2 };
                string[] boxes = { "numAX", "numAY", "numBX", "numBY", "numCX", "numCY", "numDX", "numDY" };
                for (int i = 0; i < boxes.Length; i++)
                    Field<NumericUpDown>(dialog, boxes[i]).Value = typed[i];
                // Casting the enum to an index assumes the combo items are listed in RioEdgeRule
                // order.
                Field<ComboBox>(dialog, "cmbTopDir").SelectedIndex = (int)RioEdgeRule.Entry;
                Field<ComboBox>(dialog, "cmbBottomDir").SelectedIndex = (int)RioEdgeRule.Exit;
            });
            Assert.Equal(new[] { 2.0, 1.0, 4.0, 2.0, 0.0 }, new[] { rect.CenterX, rect.CenterY, rect.Width, rect.Height, rect.AngleDeg });
            Assert.Equal(4, rect.CornerPoints.Count);
            Assert.True(rect.ArrowTopRule == RioEdgeRule.Entry && rect.ArrowTopIsEntry);
            Assert.True(rect.ArrowBottomRule == RioEdgeRule.Exit && !rect.ArrowBottomIsEntry);

            // 顶点不变、只改宽度时，丢弃存下的顶点
            DoubleClick("Developer", Password, dialog => Field<NumericUpDown>(dialog, "numWidth").Value = 3);
            Assert.Null(rect.CornerPoints);
            Assert.Equal(3.0, rect.Width);

            // 宽度不足 0.1 的顶点存下后，对话框仍能再打开
            DoubleClick("Developer", Password, dialog => Field<NumericUpDown>(dialog, "numBX").Value = Field<NumericUpDown>(dialog, "numAX").Value + 0.05m);
            Assert.Equal(new[] { "权限登录", "矩形属性设置 - RIO" }, DoubleClick("Developer", Password));
        }

        [Fact]
        public void EnvelopeTakesOnlyCurvePointsInsideTheRotatedRectangle()
        {
            // 偶数点在对角线上，奇数点偏离对角线；坐标取小数，以免按整数像素判断也能通过
            scope.SeriesList.Add(new XYSeries { Points = Enumerable.Range(0, 11).Select(i => i % 2 == 0 ? new PointF(i / 10f, i / 10f) : new PointF((i - 1) / 10f, (i + 1) / 10f)).ToList() });
            // Once the 45° angle is applied, the 0.6 by 0.2 box lies along y = x around (0.5,0.5).
            // (0.4,0.4) and (0.6,0.6) are 0.14 from the centre along it, inside half-length 0.3,
            // while (0.2,0.2) is 0.42 away. An odd point such as (0.4,0.6) is 0.14 off the
            // diagonal, beyond half-height 0.1.
            rect.CenterX = rect.CenterY = 0.5;
            rect.Width = 0.6;
            rect.Height = 0.2;
            rect.CornerPoints = new List<PointF> { new PointF(0.2f, 0.4f), new PointF(0.8f, 0.4f), new PointF(0.8f, 0.6f), new PointF(0.2f, 0.6f) };

            DoubleClick("Developer", Password, dialog =>
            {
                Field<NumericUpDown>(dialog, "numAngle").Value = 45;
                Field<CheckBox>(dialog, "chkEnvelope").Checked = true;
            });

            Assert.Equal(new[] { new PointF(0.4f, 0.4f), new PointF(0.6f, 0.6f) }, rect.EnvelopeBasePoints);
        }

        [Fact]
        public void AdministratorEditsOnlyTheEnvelopeAndIsToldWhenThereIsNoCurve()
        {
            bool envelopeEditable = false;
            // xUnit builds a new instance for each test, so the scope here has no series. The
            // name, corner and fill edits must all be discarded for this role.
            List<string> seen = DoubleClick("Administrator", Password, dialog =>
            {
                string[] boxes = { "numEnvelopeX1", "numEnvelopeX2", "numEnvelopeY1", "numEnvelopeY2" };
                envelopeEditable = boxes.All(name => Field<NumericUpDown>(dialog, name).Enabled && !Field<NumericUpDown>(dialog, name).ReadOnly);
                for (int i = 0; i < boxes.Length; i++)
                    Field<NumericUpDown>(dialog, boxes[i]).Value = i + 1;
                Field<CheckBox>(dialog, "chkEnvelope").Checked = true;
                Field<TextBox>(dialog, "txtName").Text = "changed";
                Field<NumericUpDown>(dialog, "numAX").Value = 100;
                Field<Button>(dialog, "btnFill").BackColor = Color.Black;
            });

            Assert.True(envelopeEditable);
            Assert.True(rect.EnvelopeEnabled);
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, new[] { rect.EnvelopeX1, rect.EnvelopeX2, rect.EnvelopeY1, rect.EnvelopeY2 });
            Assert.Equal("RIO", rect.Name);
            Assert.Null(rect.CornerPoints);
            Assert.Equal(0x3399FFu, rect.FillColorU32);
            // 没有曲线：提示用户，不生成基准点
            Assert.Contains("提示", seen);
            Assert.Empty(rect.EnvelopeBasePoints);
        }

        [Fact]
        public void FillColourShowsInsideTheRectangleOnly()
        {
            // Full opacity keeps the fill from blending with the white background, so the pixel
            // equals the fill colour exactly.
            rect.FillOpacity = 1;
            using (Bitmap bitmap = new Bitmap(scope.Width, scope.Height))
            {
                scope.DrawToBitmap(bitmap, new Rectangle(Point.Empty, scope.Size));
                // Masking with 0xFFFFFF drops alpha. The pixel at (5,5) lies in the margin,
                // outside the rectangle.
                Assert.Equal(0x3399FF, bitmap.GetPixel(scope.Width / 2, scope.Height / 2).ToArgb() & 0xFFFFFF);
                Assert.NotEqual(0x3399FF, bitmap.GetPixel(5, 5).ToArgb() & 0xFFFFFF);
            }
        }

        [Fact]
        public void LabVIEWColoursKeepTheirChannels()
        {
            Color color = XYScopeControl.LabVIEWToColor(0x123456);
            // Each byte of the value lands in its own channel, and alpha is always 255.
            Assert.Equal(new[] { 255, 0x12, 0x34, 0x56 }, new int[] { color.A, color.R, color.G, color.B });
            Assert.Equal(0x123456u, XYScopeControl.ColorToLabVIEW(color));
        }
    }
}
