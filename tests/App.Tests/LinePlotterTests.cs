/*
 * Checks the point lists that LinePlotter builds for straight lines, rotated rectangle outlines,
 * ellipses and arcs, reading the X, Y and Z of the returned points. The outline and ellipse tests
 * first set the static MainForm canvas size to 64 by 64, which is shared state those plotters may
 * read. The straight-line and arc tests do not set it. One SineTable is passed to CircleLine and
 * afterwards probed directly.
 */
using System.Linq;
using Xunit;

namespace App.Tests
{
    public class LinePlotterTests
    {
        /// <summary>
        /// Passes when each point is within one pixel of the one before on both axes, so a diagonal
        /// step counts as connected and a jump of two does not; Z is ignored, and an empty or
        /// one-point line passes.
        /// </summary>
        private static void AssertConnected(System.Collections.Generic.IEnumerable<Point3D> points)
        {
            Point3D[] line = points.ToArray();
            for (int i = 1; i < line.Length; i++)
            {
                Assert.True(System.Math.Abs(line[i].X - line[i - 1].X) <= 1 && System.Math.Abs(line[i].Y - line[i - 1].Y) <= 1);
            }
        }

        /// <summary>
        /// Each line is tried in both directions and with both X-major and Y-major slopes, so the
        /// first point must be the first argument however the line runs.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 10, 3)]
        [InlineData(10, 3, 0, 0)]
        [InlineData(2, 0, 5, 9)]
        [InlineData(5, 9, 2, 0)]
        public void StraightLineRunsFromTargetToOriginWithoutGaps(int x1, int y1, int x2, int y2)
        {
            var line = LinePlotter.StraightLine(new System.Drawing.Point(x1, y1), new System.Drawing.Point(x2, y2), 7);
            Assert.Equal(new System.Drawing.Point(x1, y1), new System.Drawing.Point(line.First.Value.X, line.First.Value.Y));
            Assert.Equal(new System.Drawing.Point(x2, y2), new System.Drawing.Point(line.Last.Value.X, line.Last.Value.Y));
            // One point per step along the longer axis plus the start: for (0,0) to (10,3) that is
            // max(10,3)+1 = 11 points.
            Assert.Equal(System.Math.Max(System.Math.Abs(x2 - x1), System.Math.Abs(y2 - y1)) + 1, line.Count);
            // The third argument becomes the Z of every point.
            Assert.All(line, p => Assert.Equal(7, p.Z));
            AssertConnected(line);
        }

        [Fact]
        public void OutlineIsTheRectanglesEdgeAndTurnsAboutItsOrigin()
        {
            MainForm.canvasWidth = MainForm.canvasHeight = 64;
            var outline = LinePlotter.RotatedOutline(new System.Drawing.Point(10, 10), new System.Drawing.Point(14, 12), 1, 0);
            // The four side lengths 5, 5, 3 and 3 sum to 16, which is the count pinned here,
            // though the edge of a 5 by 3 block has 12 distinct pixels.
            Assert.Equal(2 * 5 + 2 * 3, outline.Count);
            // (12,11) is the rectangle's centre, so the outline is not filled.
            Assert.DoesNotContain(outline, p => p.X == 12 && p.Y == 11);
            // A quarter turn about the first corner (10,10): offset (4,0) becomes (0,4), giving
            // (10,14), and offset (4,2) becomes (-2,4), giving (8,14).
            var turned = LinePlotter.RotatedOutline(new System.Drawing.Point(10, 10), new System.Drawing.Point(14, 12), 1, System.Math.PI / 2);
            Assert.Contains(turned, p => p.X == 10 && p.Y == 14);
            Assert.Contains(turned, p => p.X == 8 && p.Y == 14);
            // Half a turn about (1,1) would send (3,3) to (-1,-1), yet no returned point is
            // negative.
            var clipped = LinePlotter.RotatedOutline(new System.Drawing.Point(1, 1), new System.Drawing.Point(3, 3), 1, System.Math.PI);
            Assert.All(clipped, p => Assert.True(p.X >= 0 && p.Y >= 0));
        }

        [Fact]
        public void EllipsePassesThroughItsAxisEndsAndAZeroRadiusGivesNothing()
        {
            MainForm.canvasWidth = MainForm.canvasHeight = 64;
            // The table's step is pi/256; its Lookup at 2*pi is checked at the end to be 0 to six
            // places.
            SineTable table = new SineTable(System.Math.PI / 256);
            // The second point is taken as the corner of the bounding box around the centre
            // (20,20), giving radii 8 across and 4 down, so the curve must touch (28,20), (20,24)
            // and (12,20).
            var ellipse = LinePlotter.CircleLine(new System.Drawing.Point(20, 20), new System.Drawing.Point(28, 24), 1, table, 0);
            Assert.Contains(ellipse, p => p.X == 28 && p.Y == 20);
            Assert.Contains(ellipse, p => p.X == 20 && p.Y == 24);
            Assert.Contains(ellipse, p => p.X == 12 && p.Y == 20);
            Assert.DoesNotContain(ellipse, p => p.X == 20 && p.Y == 20);
            // Equal points give zero radii and an empty list, not a lone centre pixel.
            Assert.Empty(LinePlotter.CircleLine(new System.Drawing.Point(5, 5), new System.Drawing.Point(5, 5), 1, table, 0));
            Assert.Equal(0, table.Lookup(2 * System.Math.PI), 6);
        }

        [Fact]
        public void ArcBendsWithItsCurvatureAndKeepsItsEnds()
        {
            // Curvature 0 gives the straight segment: 21 points on y = 10 from x = 0 to 20.
            var straight = LinePlotter.ArcLine(new System.Drawing.Point(0, 10), new System.Drawing.Point(20, 10), 0, 1);
            Assert.All(straight, p => Assert.Equal(10, p.Y));
            Assert.Equal(21, straight.Count);
            // With curvature 36 some point leaves y = 10, while the first and last X stay at the
            // given ends.
            var bent = LinePlotter.ArcLine(new System.Drawing.Point(0, 10), new System.Drawing.Point(20, 10), 36, 1);
            Assert.Contains(bent, p => p.Y != 10);
            Assert.Equal(0, bent.First.Value.X);
            Assert.Equal(20, bent.Last.Value.X);
        }
    }
}
