/*
 * Models a netDxf line as the implicit equation a*x + b*y + c = 0 so lines can be intersected
 * directly, and also exposes the segment's direction angle and length. Both constructors produce
 * the same normalized coefficients. getIntersection solves two such equations by Cramer's rule,
 * and getNormalIntersection does the same for the perpendicular bisectors of two segments.
 */
using netDxf.Entities;
using netDxf;
using System;

namespace Converter
{
    class LineFormula
    {
        /// <summary>
        /// Coefficients of a*x + b*y + c = 0; after construction a is never negative, and b is 0
        /// only for lines snapped vertical.
        /// </summary>
        public double a { get; }
        public double b { get; }
        public double c { get; }
        /// <summary>
        /// 直线旋转角度（连续），非斜率
        /// 按照角度制，与x轴正方向相等则为0
        /// 范围+-180度
        /// </summary>
        public double rotation { 
            get
            {
                // Atan2 of end-minus-start keeps direction, so reversing a segment shifts the
                // result by 180 degrees; e.g. (0,0) to (0,-1) gives -90.
                return Math.Atan2(line.EndPoint.Y - line.StartPoint.Y, line.EndPoint.X - line.StartPoint.X) / Math.PI * 180;
            }
        }
        public Line line { get; }
        public double length {
            get
            {
                return Math.Sqrt((line.EndPoint.Y - line.StartPoint.Y) * (line.EndPoint.Y - line.StartPoint.Y) + (line.EndPoint.X - line.StartPoint.X) * (line.EndPoint.X - line.StartPoint.X));
            }
        }
        public int index { get; set; }
        /// <summary>
        /// 0：其他 1:起点 2：终点
        /// </summary>
        public int pointFlag { get; set; }

        public LineFormula(Line line)
        {
            this.line = line;
            // Coordinate differences under 0.001 snap the line to an axis and take c from the end
            // point; e.g. (0,0)-(0.0005,10) becomes x = 0.0005.
            if(Math.Abs(line.EndPoint.X - line.StartPoint.X) < 0.001)
            {
                a = 1;
                b = 0;
                c = -line.EndPoint.X;
            }
            else if(Math.Abs(line.EndPoint.Y - line.StartPoint.Y) < 0.001)
            {
                a = 0;
                b = 1;
                c = -line.EndPoint.Y;
            }
            else
            {
                // a is the negated slope and c equals slope*xEnd - yEnd, so the end point
                // satisfies the equation.
                a = (line.StartPoint.Y - line.EndPoint.Y) / (line.EndPoint.X - line.StartPoint.X);
                b = 1;
                c = -(line.StartPoint.Y - line.EndPoint.Y) / (line.EndPoint.X - line.StartPoint.X) * line.EndPoint.X - line.EndPoint.Y;
            }
            if (Math.Abs(a) < 0.00001) a = 0;
            if (Math.Abs(b) < 0.00001) b = 0;
            // Negating all three keeps the same line with a non-negative; e.g. (0,0)-(2,4) gives
            // a=-2, b=1, c=0, stored as 2x - y = 0.
            if(a < 0)
            {
                a = -a;
                b = -b;
                c = -c;
            }
        }
        /// <summary>
        /// Same normalization as the Line constructor, but the general case takes c from the start
        /// point.
        /// </summary>
        public LineFormula(double x1,double y1,double x2,double y2)
        {
            line = new Line(new Vector2(x1,y1),new Vector2(x2,y2));
            if (Math.Abs(x2 - x1) < 0.001)
            {
                a = 1;
                b = 0;
                c = -x2;
            }
            else if (Math.Abs(y2 - y1) < 0.001)
            {
                a = 0;
                b = 1;
                c = -y2;
            }
            else
            {
                a = (y1 - y2) / (x2 - x1);
                b = 1;
                c = -(y1 - y2) / (x2 - x1) * x1 - y1;
            }
            if (Math.Abs(a) < 0.00001) a = 0;
            if (Math.Abs(b) < 0.00001) b = 0;
            if (a < 0)
            {
                a = -a;
                b = -b;
                c = -c;
            }
        }

        /// <summary>
        /// 计算两个直线的交点
        /// </summary>
        /// <param name="line">另一个直线</param>
        /// <returns>Point(x,y)</returns>
        public Vector2 getIntersection(LineFormula line)
        {
            // Cramer's rule on a*x + b*y = -c; parallel lines make the denominator zero, and
            // double division then yields infinity or NaN rather than throwing.
            var x = ((c * line.b) - (line.c * b)) / ((line.a * b) - (a * line.b));
            var y = ((c * line.a) - (line.c * a)) / ((line.b * a) - (b * line.a));
            return new Vector2(x,y);
        }
        /// <summary>
        /// 计算两条边的法线交点
        /// </summary>
        public Vector2 getNormalIntersection(LineFormula line)
        {
            /// 计算中心点
            var x1  = (this.line.StartPoint.X + this.line.EndPoint.X) * 0.5;
            // Each normal passes through its segment's midpoint, so the result is equidistant from
            // both ends of each segment.
            var y1 = (this.line.StartPoint.Y + this.line.EndPoint.Y) * 0.5;
            var x2 = (line.line.StartPoint.X + line.line.EndPoint.X) * 0.5;
            var y2 = (line.line.StartPoint.Y + line.line.EndPoint.Y) * 0.5;

            double a1, b1, c1, a2, b2, c2;
            /// 计算L1的法线
            /// 竖直直线
            if(b == 0)
            {
                // A vertical line's normal is y = y1, written as -y + y1 = 0.
                a1 = 0;
                b1 = -1;
                c1 = y1;
            }
            /// 水平直线
            else if(a == 0)
            {
                a1 = -1;
                b1 = 0;
                c1 = x1;
            }
            else
            {
                // The line's slope is -a/b, so the normal's slope is b/a; a1 holds its negation so
                // the normal reads a1*x + y + c1 = 0 through (x1, y1).
                a1 = -b / a;
                b1 = 1;
                c1 = -a1 * x1 - y1;
            }

            /// 计算L2的法线
            /// 竖直直线
            if (line.b == 0)
            {
                a2 = 0;
                b2 = -1;
                c2 = y2;
            }
            /// 水平直线
            else if (line.a == 0)
            {
                a2 = -1;
                b2 = 0;
                c2 = x2;
            }
            else
            {
                a2 = -line.b / line.a;
                b2 = 1;
                c2 = -a2 * x2 - y2;
            }

            /// 计算交点
            var x = ((c1 * b2) - (c2 * b1)) / ((a2 * b1) - (a1 * b2));
            // Same formula as getIntersection, so parallel segments give infinity or NaN.
            var y = ((c1 * a2) - (c2 * a1)) / ((b2 * a1) - (b1 * a2));
            return new Vector2(x, y);
        }
    }
}
