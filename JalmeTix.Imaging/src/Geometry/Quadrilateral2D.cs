/*
 * Holds four corners A, B, C, D as a closed path A-B-C-D-A and builds its sides as fresh lines on
 * each call. Quadrilaterals are compared by corner sets regardless of order. ExistInList and
 * Equals both rely on that comparison, while hash codes come from object identity.
 */
using System.Collections.Generic;
using JalmeTix.Imaging.CoreException;


namespace JalmeTix.Imaging.Geometry
{
    public class Quadrilateral2D
    {
        public Point2D A { get; set; }
        public Point2D B { get; set; }
        public Point2D C { get; set; }
        public Point2D D { get; set; }

        /// <summary>
        /// The default corners are four separate (0,0) points.
        /// </summary>
        public Quadrilateral2D()
        {
            A = new Point2D();
            B = new Point2D();
            C = new Point2D();
            D = new Point2D();
        }

        /// <summary>
        /// Corners are stored as given, so the quadrilateral shares these Point2D instances with
        /// the caller.
        /// </summary>
        public Quadrilateral2D(Point2D inputPointA, Point2D inputPointB, Point2D inputPointC, Point2D inputPointD)
        {
            A = inputPointA;
            B = inputPointB;
            C = inputPointC;
            D = inputPointD;
        }

        public FiniteLine2D GetAB()
        {
            return new FiniteLine2D(A, B);
        }

        public FiniteLine2D GetBC()
        {
            return new FiniteLine2D(B, C);
        }

        public FiniteLine2D GetCD()
        {
            return new FiniteLine2D(C, D);
        }

        public FiniteLine2D GetDA()
        {
            return new FiniteLine2D(D, A);
        }

        public Quadrilateral2D RotateQuadrilateralCW(int inputNumShifts)
        {
            if (inputNumShifts < 0)
            {
                throw new JalmeTix.Imaging.CoreException.EvrimexCoreException(
                    "EXCEPTION RotateQuadrilateralCW - Invalid shift number");
            }

            Quadrilateral2D rotatedQuad = new Quadrilateral2D();
            // A count of n acts like n % 4. A shift of 1 moves each corner one slot back (A gets
            // old B, D gets old A), and 5 gives the same result as 1. Any nonzero shift returns a
            // new object that shares the same corner points, while a shift of 0 returns this
            // instance itself.
            switch (inputNumShifts % 4)
            {
                case 0:
                    rotatedQuad = this;
                    break;
                case 1:
                    rotatedQuad.A = B;
                    rotatedQuad.B = C;
                    rotatedQuad.C = D;
                    rotatedQuad.D = A;
                    break;
                case 2:
                    rotatedQuad.A = C;
                    rotatedQuad.B = D;
                    rotatedQuad.C = A;
                    rotatedQuad.D = B;
                    break;
                case 3:
                    rotatedQuad.A = D;
                    rotatedQuad.B = A;
                    rotatedQuad.C = B;
                    rotatedQuad.D = C;
                    break;
                default:
                    throw new EvrimexCoreException("RotateQuadrilateralCW - Invalid shift number");
            }

            return rotatedQuad;
        }

        public double GetRatio()
        {
            // Ratio of the Distance of side AB to that of side DA, the two sides meeting at A.
            return GetAB().Distance / GetDA().Distance;
        }

        public bool ExistInList(List<Quadrilateral2D> inputQuadrilateralList)
        {
            int quadListLength = inputQuadrilateralList.Count;
            bool existed = false;
            for (int i = 0; i < quadListLength; i++)
            {
                // Matching uses == below, so a list entry with the same corners in another order
                // counts as present.
                if (this == inputQuadrilateralList[i])
                {
                    existed = true;
                    break;
                }
            }

            return existed;
        }

        public static bool operator ==(Quadrilateral2D inputQuad1, Quadrilateral2D inputQuad2)
        {
            // True when each corner of the first operand matches, by Point2D value, some corner of
            // the second. Order is ignored. With repeated corners the test is not symmetric:
            // (P,P,Q,Q) == (P,Q,R,S) holds but the reverse does not. A null operand throws.
            if ((inputQuad1.A == inputQuad2.A || inputQuad1.A == inputQuad2.B || inputQuad1.A == inputQuad2.C || inputQuad1.A == inputQuad2.D)
                && (inputQuad1.B == inputQuad2.A || inputQuad1.B == inputQuad2.B || inputQuad1.B == inputQuad2.C || inputQuad1.B == inputQuad2.D)
                && (inputQuad1.C == inputQuad2.A || inputQuad1.C == inputQuad2.B || inputQuad1.C == inputQuad2.C || inputQuad1.C == inputQuad2.D)
                && (inputQuad1.D == inputQuad2.A || inputQuad1.D == inputQuad2.B || inputQuad1.D == inputQuad2.C || inputQuad1.D == inputQuad2.D)
                )
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(Quadrilateral2D inputQuad1, Quadrilateral2D inputQuad2)
        {
            // The exact negation of ==: true when some corner of the first operand matches no
            // corner of the second.
            if ((inputQuad1.A != inputQuad2.A && inputQuad1.A != inputQuad2.B && inputQuad1.A != inputQuad2.C && inputQuad1.A != inputQuad2.D)
                || (inputQuad1.B != inputQuad2.A && inputQuad1.B != inputQuad2.B && inputQuad1.B != inputQuad2.C && inputQuad1.B != inputQuad2.D)
                || (inputQuad1.C != inputQuad2.A && inputQuad1.C != inputQuad2.B && inputQuad1.C != inputQuad2.C && inputQuad1.C != inputQuad2.D)
                || (inputQuad1.D != inputQuad2.A && inputQuad1.D != inputQuad2.B && inputQuad1.D != inputQuad2.C && inputQuad1.D != inputQuad2.D)
                )
            {
                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            Quadrilateral2D p = obj as Quadrilateral2D;
            // The cast to object keeps the overloaded == out of the null test, since that operator
            // dereferences both operands.
            if ((object)p == null)
            {
                return false;
            }
            return (this == p);

        }

        public override int GetHashCode()
        {
            // Quadrilaterals that Equals calls equal can still get different hash codes.
            return base.GetHashCode();
        }
    }
}
