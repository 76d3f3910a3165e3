// Stand-in for LabVIEW: it does only the host's part, which LabVIEW's .NET container does on a
// front panel: place the control, fill its series and rectangles, and run the window.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LabVIEWXYScope.Example
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            XYScopeControl scope = new XYScopeControl { Dock = DockStyle.Fill };
            // 主曲线：100 个点的阻尼正弦
            scope.SeriesList.Add(new XYSeries
            {
                IsPrimary = true,
                Points = Enumerable.Range(0, 100)
                    .Select(i => new PointF(i / 10f, (float)(5 * Math.Exp(-i / 60.0) * Math.Sin(i / 6.0))))
                    .ToList()
            });
            scope.Rectangles.Add(new EditableRectangle
            {
                CenterX = 3, CenterY = 1, Width = 3, Height = 4, AngleDeg = 15,
                FillOpacity = 0.3f, ArrowLeft = true, ArrowLeftRule = RioEdgeRule.Entry, ArrowLeftIsEntry = true,
                ArrowRight = true, ArrowRightRule = RioEdgeRule.Exit
            });

            Form form = new Form { Text = "LabVIEW XY Scope", ClientSize = new Size(800, 500) };
            form.Controls.Add(scope);
            Application.Run(form);
        }
    }
}
