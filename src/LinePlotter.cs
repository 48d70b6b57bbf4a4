/*
 * Produces pixel paths for drawing tools as linked lists of Point3D, whose X and Y are canvas
 * coordinates and whose Z carries the colour argument. ArcLine and StraightLine step one pixel at
 * a time along the axis with the larger span and derive the other coordinate from a slope; ArcLine
 * also adds a parabolic bend. RotatedOutline and CircleLine build a rectangle outline and an
 * ellipse and rotate each point about an anchor through RotatePoint, computing the cosine and sine
 * once per shape. They keep only the points that MainForm.IsInsideCanvas accepts. Every method
 * returns a new list and keeps no state between calls.
 */
namespace App {
    internal class LinePlotter {
        /// <summary>
        /// Walks from start to end along the longer axis and moves the other coordinate by
        /// curvature * offset² / 360, where offset runs from about minus half the span to plus
        /// half. Every point is then shifted back by the extreme bend, so the ends sit near the
        /// straight line and the middle bows out. Example: start (0,0), end (10,0), curvature 36
        /// gives a bend of 36*25/360 = 2 at the ends (integer division) and 0 in the middle;
        /// subtracting maxBend 2 leaves the ends at y 0 and the middle at y -2. A negative
        /// curvature bows toward +Y instead.
        /// </summary>
        public static System.Collections.Generic.LinkedList<Point3D> ArcLine(System.Drawing.Point start, System.Drawing.Point end, int curvature, int color) {
            System.Collections.Generic.LinkedList<Point3D> points = new System.Collections.Generic.LinkedList<Point3D>();
            double slope = 0d;
            int deltaX = end.X - start.X;
            int deltaY = end.Y - start.Y;
            // last holds the previously appended point; X = -1 marks that nothing has been
            // appended yet, so the first point is always added.
            Point3D last;
            last.X = -1;
            last.Y = -1;
            last.Z = 0;
            // Ties, including start equal to end, take the X-major branch; with start equal to
            // end, deltaX is 0, slope stays 0 and a single point at start is produced.
            if (System.Math.Abs(deltaX) >= System.Math.Abs(deltaY)) {
                if (deltaX != 0) {
                    // slope is the change in the minor coordinate per pixel along the major axis,
                    // so its magnitude is at most 1 here.
                    slope = (double)deltaY / (double)deltaX;
                }

                int step = 0;
                if (start.X <= end.X) {
                    // offset is the signed distance from the middle of the span: with deltaX 10 it
                    // runs -5..5, and with deltaX 11 it runs -5..6 because deltaX / 2 truncates.
                    int offset = -1 * System.Math.Abs(deltaX / 2);
                    // Both start at 0 and offset² is never negative, so after the loop one of them
                    // is 0 and the other holds the extreme bend, with the sign of curvature; with
                    // curvature 0 both stay 0.
                    int minBend = 0;
                    int maxBend = 0;
                    for (int x = start.X; x <= end.X; x++) {
                        // step counts pixels walked, so step * slope is the ideal minor offset
                        // from start; the (int) cast truncates toward zero.
                        int y = start.Y + (int)(step * slope);
                        // The product is formed before dividing by 360, so small curvatures on
                        // short spans give a bend of 0.
                        int bend = curvature * offset * offset / 360;
                        y += bend;
                        if (bend < minBend) {
                            minBend = bend;
                        }

                        if (bend > maxBend) {
                            maxBend = bend;
                        }

                        if (last.X == -1 || x != last.X || y != last.Y) {
                            last.X = x;
                            last.Y = y;
                            last.Z = color;
                            points.AddLast(last);
                        }

                        step++;
                        offset++;
                    }

                    // This pass runs only after the loop because the shift needs the final
                    // extreme; subtracting both minBend and maxBend removes whichever one is
                    // nonzero.
                    for (System.Collections.Generic.LinkedListNode<Point3D> node = points.First; node != null; node = node.Next) {
                        Point3D shifted = node.Value;
                        shifted.Y = shifted.Y - minBend;
                        shifted.Y = shifted.Y - maxBend;
                        node.Value = shifted;
                    }
                } else {
                    // Walking toward smaller X, offset starts at plus half the span and counts
                    // down. step goes negative along with deltaX, so step * slope keeps the sign
                    // of deltaY and y still heads toward end.Y.
                    int offset = System.Math.Abs(deltaX / 2);
                    int minBend = 0;
                    int maxBend = 0;
                    for (int x = start.X; x >= end.X; x--) {
                        int y = start.Y + (int)(step * slope);
                        int bend = curvature * offset * offset / 360;
                        y += bend;
                        if (bend < minBend) {
                            minBend = bend;
                        }

                        if (bend > maxBend) {
                            maxBend = bend;
                        }

                        if (last.X == -1 || x != last.X || y != last.Y) {
                            last.X = x;
                            last.Y = y;
                            last.Z = color;
                            points.AddLast(last);
                        }

                        // Both counters decrease in this branch, mirroring the increments in the
                        // ascending walk.
                        step--;
                        offset--;
                    }

                    for (System.Collections.Generic.LinkedListNode<Point3D> node = points.First; node != null; node = node.Next) {
                        Point3D shifted = node.Value;
                        shifted.Y = shifted.Y - minBend;
                        shifted.Y = shifted.Y - maxBend;
                        node.Value = shifted;
                    }
                }
            } else {
                if (deltaY != 0) {
                    // This Y-major case mirrors the X-major one with the axes swapped: y advances
                    // one pixel per iteration, and the bend and the final shift apply to X.
                    slope = (double)deltaX / (double)deltaY;
                }

                int step = 0;
                if (start.Y <= end.Y) {
                    int offset = -1 * System.Math.Abs(deltaY / 2);
                    int minBend = 0;
                    int maxBend = 0;
                    for (int y = start.Y; y <= end.Y; y++) {
                        int x = start.X + (int)(step * slope);
                        int bend = curvature * offset * offset / 360;
                        x += bend;
                        if (bend < minBend) {
                            minBend = bend;
                        }

                        if (bend > maxBend) {
                            maxBend = bend;
                        }

                        if (last.X == -1 || x != last.X || y != last.Y) {
                            last.X = x;
                            last.Y = y;
                            last.Z = color;
                            points.AddLast(last);
                        }

                        step++;
                        offset++;
                    }

                    // The shift goes on X here, the minor axis of this branch.
                    for (System.Collections.Generic.LinkedListNode<Point3D> node = points.First; node != null; node = node.Next) {
                        Point3D shifted = node.Value;
                        shifted.X = shifted.X - minBend;
                        shifted.X = shifted.X - maxBend;
                        node.Value = shifted;
                    }
                } else {
                    // Same descending walk as the X-major case, along Y.
                    int offset = System.Math.Abs(deltaY / 2);
                    int minBend = 0;
                    int maxBend = 0;
                    for (int y = start.Y; y >= end.Y; y--) {
                        int x = start.X + (int)(step * slope);
                        int bend = curvature * offset * offset / 360;
                        x += bend;
                        if (bend < minBend) {
                            minBend = bend;
                        }

                        if (bend > maxBend) {
                            maxBend = bend;
                        }

                        if (last.X == -1 || x != last.X || y != last.Y) {
                            last.X = x;
                            last.Y = y;
                            last.Z = color;
                            points.AddLast(last);
                        }

                        step--;
                        offset--;
                    }

                    for (System.Collections.Generic.LinkedListNode<Point3D> node = points.First; node != null; node = node.Next) {
                        Point3D shifted = node.Value;
                        shifted.X = shifted.X - minBend;
                        shifted.X = shifted.X - maxBend;
                        node.Value = shifted;
                    }
                }
            }

            // Points are in walking order from start to end, unlike StraightLine, which returns
            // its points reversed.
            return points;
        }

        /// <summary>
        /// Takes target first and origin second. It samples one point per pixel of the longer axis
        /// from origin to target, then copies the points into result in reverse, so the returned
        /// list runs from target back to origin. Example: origin (0,0), target (4,2) gives slope
        /// 0.5 and samples (0,0),(1,0),(2,1),(3,1),(4,2), returned as
        /// (4,2),(3,1),(2,1),(1,0),(0,0).
        /// </summary>
        public static System.Collections.Generic.LinkedList<Point3D> StraightLine(System.Drawing.Point target, System.Drawing.Point origin, int color) {
            System.Collections.Generic.LinkedList<Point3D> raw = new System.Collections.Generic.LinkedList<Point3D>();
            double slope = 0d;
            int deltaX = target.X - origin.X;
            int deltaY = target.Y - origin.Y;
            int step;
            int rightX;
            int rightY;
            Point3D rightPoint;
            int leftX;
            int leftY;
            Point3D leftPoint;
            int verticalStep;
            int downY;
            Point3D downPoint;
            // Ties go to the X-major branch, so an origin equal to target yields one point.
            if (System.Math.Abs(deltaX) >= System.Math.Abs(deltaY)) {
                if (deltaX != 0) {
                    slope = (double)deltaY / (double)deltaX;
                }

                step = 0;
                if (origin.X <= target.X) {
                    for (rightX = origin.X; rightX <= target.X; rightX++) {
                        rightY = origin.Y + (int)(step * slope);
                        rightPoint.X = rightX;
                        rightPoint.Y = rightY;
                        rightPoint.Z = color;
                        raw.AddLast(rightPoint);
                        step++;
                    }
                } else {
                    // step decreases with leftX, so step * slope keeps the sign of deltaY; with
                    // origin (4,0) and target (0,2), slope is -0.5 and Y runs 0,0,1,1,2.
                    for (leftX = origin.X; leftX >= target.X; leftX--) {
                        leftY = origin.Y + (int)(step * slope);
                        leftPoint.X = leftX;
                        leftPoint.Y = leftY;
                        leftPoint.Z = color;
                        raw.AddLast(leftPoint);
                        step--;
                    }
                }
            } else {
                if (deltaY != 0) {
                    slope = (double)deltaX / (double)deltaY;
                }

                verticalStep = 0;
                if (origin.Y <= target.Y) {
                    for (downY = origin.Y; downY <= target.Y; downY++) {
                        downPoint.X = origin.X + (int)(verticalStep * slope);
                        downPoint.Y = downY;
                        downPoint.Z = color;
                        raw.AddLast(downPoint);
                        verticalStep++;
                    }
                } else {
                    for (int upY = origin.Y; upY >= target.Y; upY--) {
                        Point3D upPoint;
                        upPoint.X = origin.X + (int)(verticalStep * slope);
                        upPoint.Y = upY;
                        upPoint.Z = color;
                        raw.AddLast(upPoint);
                        verticalStep--;
                    }
                }
            }

            // previous.X == -1 marks the first point, which is always kept; each later point is
            // kept when it differs from the one before in X or Y.
            Point3D previous;
            previous.X = -1;
            previous.Y = -1;
            previous.Z = 0;
            System.Collections.Generic.LinkedList<Point3D> result = new System.Collections.Generic.LinkedList<Point3D>();
            foreach (var point in raw) {
                if (previous.X != -1) {
                    if (point.X != previous.X || point.Y != previous.Y) {
                        // AddFirst reverses the sampling order, which is what makes the result
                        // start at target.
                        result.AddFirst(point);
                    }
                } else {
                    result.AddFirst(point);
                }

                previous = point;
            }

            return result;
        }

        /// <summary>
        /// Samples the four edges of the axis-aligned rectangle spanned by origin and corner, one
        /// point per pixel, and rotates each about origin by angle, in radians as passed to
        /// Math.Cos and Math.Sin. Points are appended edge pair by edge pair (top and bottom for
        /// each x, then left and right for each y), not in path order. Each corner is produced by
        /// both loops.
        /// </summary>
        public static System.Collections.Generic.LinkedList<Point3D> RotatedOutline(System.Drawing.Point origin, System.Drawing.Point corner, int color, double angle) {
            System.Collections.Generic.LinkedList<Point3D> points = new System.Collections.Generic.LinkedList<Point3D>();
            // low and high order the X bounds so the loop works whichever of the two points lies
            // further left.
            int low = corner.X > origin.X ? origin.X : corner.X;
            int high = corner.X > origin.X ? corner.X : origin.X;
            // Computed once and reused for every RotatePoint call of this shape.
            double cosine = System.Math.Cos(angle);
            double sine = System.Math.Sin(angle);
            for (int x = low; x <= high; x++) {
                int rotatedX, rotatedY;
                RotatePoint(out rotatedX, out rotatedY, x, origin.Y, origin.X, origin.Y, cosine, sine);
                // Rotated points that MainForm.IsInsideCanvas rejects are dropped, so an edge can
                // be partly or wholly absent from the list.
                if (MainForm.IsInsideCanvas(rotatedX, rotatedY)) {
                    Point3D top;
                    top.X = rotatedX;
                    top.Y = rotatedY;
                    top.Z = color;
                    points.AddLast(top);
                }

                RotatePoint(out rotatedX, out rotatedY, x, corner.Y, origin.X, origin.Y, cosine, sine);
                if (MainForm.IsInsideCanvas(rotatedX, rotatedY)) {
                    Point3D bottom;
                    bottom.X = rotatedX;
                    bottom.Y = rotatedY;
                    bottom.Z = color;
                    points.AddLast(bottom);
                }
            }

            low = corner.Y > origin.Y ? origin.Y : corner.Y;
            high = corner.Y > origin.Y ? corner.Y : origin.Y;
            // These are the vertical edges at origin.X and corner.X, with y over the ordered Y
            // bounds.
            for (int y = low; y <= high; y++) {
                int rotatedX, rotatedY;
                RotatePoint(out rotatedX, out rotatedY, origin.X, y, origin.X, origin.Y, cosine, sine);
                if (MainForm.IsInsideCanvas(rotatedX, rotatedY)) {
                    Point3D left;
                    left.X = rotatedX;
                    left.Y = rotatedY;
                    left.Z = color;
                    points.AddLast(left);
                }

                RotatePoint(out rotatedX, out rotatedY, corner.X, y, origin.X, origin.Y, cosine, sine);
                if (MainForm.IsInsideCanvas(rotatedX, rotatedY)) {
                    Point3D right;
                    right.X = rotatedX;
                    right.Y = rotatedY;
                    right.Z = color;
                    points.AddLast(right);
                }
            }

            return points;
        }

        /// <summary>
        /// Forwards unchanged to ImageOps.RotatePoint; the callers in this class pass their shape's
        /// anchor as the origin, along with the cosine and sine computed once per shape.
        /// </summary>
        public static void RotatePoint(out int resultX, out int resultY, int x, int y, double originX, double originY, double cosine, double sine) {
            ImageOps.RotatePoint(out resultX, out resultY, x, y, originX, originY, cosine, sine);
        }

        /// <summary>
        /// Traces an ellipse around center whose semi-axes are the signed X and Y distances to
        /// edge: theta 0 gives center + (0, radiusY) and theta π/2 gives center + (radiusX, 0).
        /// Each point is then rotated about center by angle. radius, the larger of the two
        /// distances, sets a step of π / (4 * radius), about 8 * radius samples per turn, so radius
        /// 10 gives about 80 samples. Neighbouring samples can truncate to the same pixel, and the
        /// list keeps them all.
        /// </summary>
        public static System.Collections.Generic.LinkedList<Point3D> CircleLine(System.Drawing.Point center, System.Drawing.Point edge, int color, SineTable sineTable, double angle) {
            System.Collections.Generic.LinkedList<Point3D> points = new System.Collections.Generic.LinkedList<Point3D>();
            int radiusX = edge.X - center.X;
            int radiusY = edge.Y - center.Y;
            int radius = System.Math.Abs(radiusX) > System.Math.Abs(radiusY) ? System.Math.Abs(radiusX) : System.Math.Abs(radiusY);
            // A zero radius returns the empty list and keeps zero out of the step's divisor; a
            // zero on just one axis still runs and collapses the ellipse to a segment along the
            // other axis.
            if (radius == 0) {
                return points;
            }

            double increment = System.Math.PI / 2 / (2 * radius);
            double cosine = System.Math.Cos(angle);
            double sine = System.Math.Sin(angle);
            for (double theta = 0d; theta < 2 * System.Math.PI; theta += increment) {
                // Sine pairs with X and cosine with Y, so the trace starts at the Y-axis offset
                // and moves toward +X when radiusX is positive.
                int offsetX = (int)(System.Math.Sin(theta) * radiusX);
                int offsetY = (int)(System.Math.Cos(theta) * radiusY);
                int pointX = center.X + offsetX;
                int pointY = center.Y + offsetY;
                int rotatedX, rotatedY;
                RotatePoint(out rotatedX, out rotatedY, pointX, pointY, center.X, center.Y, cosine, sine);
                if (MainForm.IsInsideCanvas(rotatedX, rotatedY)) {
                    Point3D point;
                    point.X = rotatedX;
                    point.Y = rotatedY;
                    point.Z = color;
                    points.AddLast(point);
                }
            }

            return points;
        }
    }
}
