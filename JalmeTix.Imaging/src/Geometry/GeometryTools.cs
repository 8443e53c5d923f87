using System.Collections.Generic;
using JalmeTix.Imaging.CoreException;
using JalmeTix.Imaging.ImageBasics;

namespace JalmeTix.Imaging.Geometry
{
    /// <summary>
    /// Stateless geometry helpers for detected lines, candidate quadrilaterals and corner points;
    /// every method works on the lists it is given and keeps no state between calls.
    /// </summary>
    public static class GeometryTools
    {
        /// <summary>Computes the distance between two 2D points.</summary>
        /// <param name="inputInitialPoint"> The initial point.</param>
        /// <param name="inputEndPoint"> The end point.</param>
        /// <returns></returns>
        public static double DistancePoint2Point(Point2D inputInitialPoint, Point2D inputEndPoint)
        {
            // Plain Euclidean distance; (0,0) to (3,4) gives 5.
            return System.Math.Sqrt(System.Math.Pow(inputEndPoint.X - inputInitialPoint.X, 2) +
                                    System.Math.Pow(inputEndPoint.Y - inputInitialPoint.Y, 2));
        }

        /// <summary>Converts a given angle from degree to rad.</summary>
        /// <param name="inputDegreeAngle"> Input degree angle to convert into rads.</param>
        /// <returns> The angle in rads.</returns>
        public static double ToRad(double inputDegreeAngle)
        {
            return inputDegreeAngle * System.Math.PI / 180;
        }

        /// <summary>Converts a given angle from rads to degrees.</summary>
        /// <param name="inputRadAngle"> The angle in rads.</param>
        /// <returns> Angle in degrees.</returns>
        public static double ToDegree(double inputRadAngle)
        {
            return inputRadAngle * 180 / System.Math.PI;
        }
        
        /// <summary>Normalize a rad angle into a range of -pi to pi.</summary>
        /// <param name="inputRadAngle">The inputRadAngle.</param>
        /// <returns> Normalized angle.</returns>
        public static double NormalizeRadAngle(double inputRadAngle)
        {
            double a = System.Math.PI;
            // The input is shifted up by pi and reduced with the C# remainder, which keeps the
            // sign of the input. A negative remainder is moved up by 2pi, and the shift is then
            // undone. 4 rad gives about -2.283 and -7 gives about -0.717, so results lie in [-pi, pi).
            double r = (inputRadAngle + a) % (2 * System.Math.PI);
            return (r < 0 ? r + 2 * System.Math.PI : r) - a;
	    }
        /// <summary>Gets the maximum distance from all points to the line defined by the vector between the first point and the last point.</summary>
        /// <param name="inputXArray">The input x array.</param>
        /// <param name="inputYArray">The input y array.</param>
        /// <param name="outputIdxMax">The output index showing at which point the maximum is located.</param>
        /// <param name="outputValMax">The output maximum value.</param>
        public static void GetMaxLineDeviation(int[] inputXArray, int[] inputYArray, out int outputIdxMax, out double outputValMax)
        {
            // Both arrays are expected to have the same length; an empty array throws on the first
            // index below.
            int pointsLength = inputXArray.Length;
            double denomDistance = 0;

            if (pointsLength == 1)
            {
                outputValMax = 0;
                outputIdxMax = 0;
                denomDistance = 1;
            }

            // Length of the chord from the first to the last point, used to normalise the
            // point-to-line distance.
            denomDistance = System.Math.Sqrt(System.Math.Pow(inputXArray[0] - inputXArray[pointsLength-1], 2) + System.Math.Pow(inputYArray[0] - inputYArray[pointsLength - 1], 2));

            double[] numeratorDistance = new double[pointsLength];

            // A zero-length chord means the first and last points coincide, so distances are
            // measured to the first point instead.
            if (denomDistance > double.Epsilon)
            {
            // A, B and C are the coefficients of the line A*x + B*y + C = 0 through the first and
            // last points; the products are int and can overflow for very large coordinates.
            int A = inputYArray[0] - inputYArray[pointsLength - 1];
            int B = inputXArray[pointsLength - 1] - inputXArray[0];
            int C = (inputYArray[pointsLength - 1] * inputXArray[0]) -
                        (inputYArray[0] * inputXArray[pointsLength - 1]);

            for (int i = 0; i < numeratorDistance.Length; i++)
            {
                    // |A*x + B*y + C| divided by the chord length is the perpendicular distance;
                    // for endpoints (0,0) and (10,0), the point (5,3) gives 30 / 10 = 3.
                    numeratorDistance[i] = System.Math.Abs((inputXArray[i] * A) + (inputYArray[i] * B) + C) /
                                            denomDistance;
            }
            }
            else
            {
                for (int i = 0; i < numeratorDistance.Length; i++)
                {
                    numeratorDistance[i] = System.Math.Sqrt(System.Math.Pow(inputXArray[i] - inputXArray[0], 2) + System.Math.Pow(inputYArray[i] - inputYArray[0], 2));
                }
                denomDistance = 1;
            }

            // Starting below any distance means the first point always takes the maximum, so the
            // index is always valid for a non-empty array.
            outputIdxMax = int.MinValue;
            outputValMax = double.MinValue;

            for (int i = 0; i < numeratorDistance.Length; i++)
            {
                if (numeratorDistance[i] > outputValMax)
                {
                    outputValMax = numeratorDistance[i];
                    outputIdxMax = i;
                }
            }
        }

        /// <summary>Filters the given lines eliminating lines with lower distance than the specified by the input distance threshold and returns a list with the remaining lines.</summary>
        /// <param name="inputLineList">Input line list.</param>
        /// <param name="inputDistanceThreshold">Input distance threshold.</param>
        /// <returns> List of filtered lines.</returns>
        public static List<FiniteLine2D> FilterFiniteLine2DListByDistance(List<FiniteLine2D> inputLineList, double inputDistanceThreshold)
        {
            List<FiniteLine2D> outputLines = new List<FiniteLine2D>();
            int linesCount = inputLineList.Count;

            for (int i = 0; i < linesCount; i++)
            {
                // Strictly greater: a line exactly at the threshold is dropped.
                if (inputLineList[i].Distance > inputDistanceThreshold)
                {
                    outputLines.Add(inputLineList[i]);
                }
                
            }

            return outputLines;
        }
    /// <summary>
    ///     Extends a list of finite lines a certain length defined by the input extension.
    /// </summary>
    /// <param name="inputLineList">Input line list.</param>
    /// <param name="inputOffsetLength">Input extension length.</param>
    /// <returns></returns>
    /// <exception cref="EvrimexCoreException"> ExtendLengthFiniteLine2DList: The extension on lines should be bigger than 0.</exception>
    public static List<FiniteLine2D> ExtendLengthFiniteLine2DList(List<FiniteLine2D> inputLineList, int inputOffsetLength)
        {
            // Zero extension returns the same list instance, not a copy, so callers that change
            // the result also change the input.
            if (inputOffsetLength == 0)
            {
                return inputLineList;
            }

            if (inputOffsetLength < 0)
            {
                throw new JalmeTix.Imaging.CoreException.EvrimexCoreException(
                    "ExtendLengthFiniteLine2DList: The extension on lines should be bigger than 0");
            }

            double tempNewX1 = 0, tempNewY1 = 0, tempNewX2 = 0, tempNewY2 = 0;

            int linesCount = inputLineList.Count;

            double curOrientation = 0;

            List<FiniteLine2D> extendedList = new List<FiniteLine2D>();

            // Each end is pushed outward along the line direction; which of x and y is added or
            // subtracted depends on the quadrant of Orientation, which is expected to lie in [-pi,
            // pi].
            for (int i = 0; i < linesCount; i++)
            {
                //Depending on the angle of the line, in given quadrant, the distance has to be added/subtracted from x/y
                curOrientation = inputLineList[i].Orientation;
                // First quadrant
                if (curOrientation >= 0 && curOrientation < System.Math.PI / 2)
                {
                    // Off the axes one extra unit is added, because the int casts below truncate
                    // the cos and sin parts toward zero and would otherwise shorten the extension.
                    int extensionDistance = curOrientation == 0 ? inputOffsetLength : (inputOffsetLength + 1);
                    tempNewX1 = -extensionDistance * System.Math.Abs(System.Math.Cos(curOrientation));
                    tempNewY1 = -extensionDistance * System.Math.Abs(System.Math.Sin(curOrientation));
                    tempNewX2 = extensionDistance * System.Math.Abs(System.Math.Cos(curOrientation));
                    tempNewY2 = extensionDistance * System.Math.Abs(System.Math.Sin(curOrientation));
                }

                // Second quadrant
                if ((curOrientation >= System.Math.PI / 2) && (curOrientation <= System.Math.PI))
                {
                    int extensionDistance = curOrientation == System.Math.PI / 2 || curOrientation == System.Math.PI ? inputOffsetLength : (inputOffsetLength + 1);
                    tempNewX1 = (extensionDistance) * System.Math.Abs(System.Math.Cos(curOrientation));
                    tempNewY1 = (-extensionDistance) * System.Math.Abs(System.Math.Sin(curOrientation));
                    tempNewX2 = (- extensionDistance) * System.Math.Abs(System.Math.Cos(curOrientation));
                    tempNewY2 = (extensionDistance) * System.Math.Abs(System.Math.Sin(curOrientation));
                }

                // Third quadrant
                if ((curOrientation < 0) && (curOrientation >= -System.Math.PI / 2))
                {
                    int extensionDistance = curOrientation == -System.Math.PI / 2 ? inputOffsetLength : (inputOffsetLength + 1);
                    tempNewX1 = -(extensionDistance) * System.Math.Abs(System.Math.Cos(curOrientation));
                    tempNewY1 = (extensionDistance) * System.Math.Abs(System.Math.Sin(curOrientation));
                    tempNewX2 = (extensionDistance) * System.Math.Abs(System.Math.Cos(curOrientation));
                    tempNewY2 = -(extensionDistance) * System.Math.Abs(System.Math.Sin(curOrientation));
                }

                // Fourth quadrant
                if ((curOrientation < -System.Math.PI / 2) && (curOrientation >= -System.Math.PI))
                {
                    int extensionDistance = curOrientation == -System.Math.PI ? inputOffsetLength : (inputOffsetLength + 1);
                    tempNewX1 = (extensionDistance) * System.Math.Abs(System.Math.Cos(curOrientation));
                    tempNewY1 = (extensionDistance) * System.Math.Abs(System.Math.Sin(curOrientation));
                    tempNewX2 = -(extensionDistance) * System.Math.Abs(System.Math.Cos(curOrientation));
                    tempNewY2 = -(extensionDistance) * System.Math.Abs(System.Math.Sin(curOrientation));
                }
        

                // The extended line is created and added to the extended list
                FiniteLine2D extendedFiniteLine = new FiniteLine2D(
                    new Point2D(inputLineList[i].InitialPoint.X + (int)tempNewX1,
                        inputLineList[i].InitialPoint.Y + (int)tempNewY1),
                    new Point2D(inputLineList[i].EndPoint.X + (int)tempNewX2,
                        inputLineList[i].EndPoint.Y + (int)tempNewY2));

                extendedList.Add(extendedFiniteLine);
               }
            return extendedList;
        }

        /// <summary>Computes the angle between 2 finite lines with the first one being the first one of input and second being the second one of input.</summary>
        /// <param name="inputLine1">Input line1.</param>
        /// <param name="inputLine2">Input line2.</param>
        /// <returns> Angle between inputLine1 and inputLine2.</returns>
        public static double AngleBetween2FiniteLine(FiniteLine2D inputLine1, FiniteLine2D inputLine2)
        {
            // Direction is taken from the end point to the initial point, so the result depends on
            // point order and can differ by pi for the same geometric line; the difference lies in
            // (-2pi, 2pi).
            double angle1 = System.Math.Atan2(inputLine1.InitialPoint.Y - inputLine1.EndPoint.Y, inputLine1.InitialPoint.X - inputLine1.EndPoint.X);
            double angle2 = System.Math.Atan2(inputLine2.InitialPoint.Y - inputLine2.EndPoint.Y, inputLine2.InitialPoint.X - inputLine2.EndPoint.X);
            return angle1 - angle2;
        }

        /// <summary>Gets all Quadrilaterals under a Main Quadrilateral for an input finite line list.</summary>
        /// <param name="inputLineList">Input line list,</param>
        /// <param name="inputSizeImage">Image size for boundaries.</param>
        /// <param name="inputMaxAngle">Maximum angle allowed between two consecutive lines. If the angle is larger an intersection will not be considered.</param>
        /// <returns></returns>
        public static List<Quadrilateral2D> GetQuadrilateralListFromFiniteLineList(List<FiniteLine2D> inputLineList, Size inputSizeImage, double inputMaxAngle)
        {
            List<Quadrilateral2D> outputQuadList = new List<Quadrilateral2D>();
            FiniteLine2D curLine1 = new FiniteLine2D();
            FiniteLine2D curLine2 = new FiniteLine2D();
            FiniteLine2D curLine3 = new FiniteLine2D();
            FiniteLine2D curLine4 = new FiniteLine2D();
            Point2D tempIntersection = new Point2D();

            Point2D A = new Point2D();
            Point2D B = new Point2D();
            Point2D C = new Point2D();
            Point2D D = new Point2D();

            int linesCount = inputLineList.Count;
            
            double inputMaxAngleRad = ToRad(inputMaxAngle);
            // The cosine of (90 - max) degrees; a pair of lines whose |cos| of the angle between
            // them is above this is too close to parallel to form a corner. With 45 this is about
            // 0.707.
            double costhreshold = System.Math.Abs( System.Math.Cos(System.Math.PI / 2 - inputMaxAngleRad) );

            // Every ordered choice of four distinct lines is tried, so the cost is O(n^4) and each
            // shape is found many times in different orders.
            for (int i = 0; i < linesCount; i++)
            {
                curLine1 = inputLineList[i];
                for (int j = 0; j < linesCount; j++)
                {
                    if (j != i)
                    {
                        curLine2 = inputLineList[j];
                        Point2D B1 = new Point2D();
                        bool foundAB = curLine1.Intersect(curLine2, B1);

                        // All angles must be bigger than a certain angle (normally 45 degrees)
                        if (System.Math.Abs(System.Math.Cos(AngleBetween2FiniteLine(curLine1, curLine2))) > costhreshold)
                        {
                            continue;
                        }
  
                        if (foundAB)
                        {
                            B = B1;
                            for (int k = 0; k < linesCount; k++)
                            {
                                if (k != j && k != i)
                                {
                                    curLine3 = inputLineList[k];
                                    Point2D C1 = new Point2D();
                                    bool foundBC = curLine2.Intersect(curLine3, C1);

                                    if (System.Math.Abs(System.Math.Cos(AngleBetween2FiniteLine(curLine2, curLine3))) > costhreshold)
                                    {
                                        continue;
                                    }

                                    if (foundBC)
                                    {
                                        C = C1;
                                        for (int l = 0; l < linesCount; l++)
                                        {
                                            if (l != j && l != i && l != k)
                                            {
                                                curLine4 = inputLineList[l];
                                                Point2D D1 = new Point2D();
                                                Point2D A1 = new Point2D();
                                                bool foundCD = curLine3.Intersect(curLine4, D1);
                                                bool foundDA = curLine4.Intersect(curLine1, A1);

                                                if (System.Math.Abs(System.Math.Cos(AngleBetween2FiniteLine(curLine3, curLine4))) > costhreshold)
                                                {
                                                    continue;
                                                }

                                                if (System.Math.Abs(System.Math.Cos(AngleBetween2FiniteLine(curLine4, curLine1))) > costhreshold)
                                                {
                                                    continue;
                                                }

                                                if (foundCD)
                                                {
                                                    if (foundDA)
                                                    {
                                                        // A shape is kept only when all four corners fall
                                                        // inside the image.
                                                        if (B1.IsPointInImage(inputSizeImage) &&
                                                            C1.IsPointInImage(inputSizeImage) &&
                                                            D1.IsPointInImage(inputSizeImage) &&
                                                            A1.IsPointInImage(inputSizeImage))
                                                        {
                                                            A = A1;
                                                            B = B1;
                                                            C = C1;
                                                            D = D1;
                                                            Quadrilateral2D curQuad = new Quadrilateral2D(A, B, C, D);
                                                            // The quad equality ignores corner order, so the
                                                            // same four corners found through another line
                                                            // ordering are added only once.
                                                            if (!curQuad.ExistInList(outputQuadList))
                                                            {
                                                                outputQuadList.Add(curQuad);
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return outputQuadList;
        }

        /// <summary>Filters a quadrilateral list according to a tolerance angle, discarding all quadrilaterals with angles outside of the range specified by two times the maximum angle.</summary>
        /// <param name="inputQuadrilateralList">Input quadrilateral list.</param>
        /// <param name="inputToleranceAngle">The input tolerance angle in degrees.</param>
        /// <returns> List of Quadrilaterals with angles in the case of being rectangular around 90 degrees.</returns>
        public static List<Quadrilateral2D> FilterQuadrilateralListByAngle(List<Quadrilateral2D> inputQuadrilateralList, double inputToleranceAngle)
        {
            List<Quadrilateral2D> outputFilteredQuadrilateralList = new List<Quadrilateral2D>();
            // Corner angles must lie within 90 plus or minus the tolerance.
            double maxDifference = 90 + inputToleranceAngle;
            double minDifference = 90 - inputToleranceAngle;
            int quadListLength = inputQuadrilateralList.Count;
            double tempCos1 = 0;
            double tempCos2 = 0;
            double tempCos3 = 0;
            double tempCos4 = 0;
            // For a tolerance up to 90 degrees both thresholds equal |cos(90 - tol)|, so the two
            // sets of checks below test the same bound; with tol 10 each |cos| must be under about
            // 0.174.
            double maxCosThresh = System.Math.Abs(System.Math.Cos(ToRad(maxDifference)));
            double minCosThresh = System.Math.Abs(System.Math.Cos(ToRad(minDifference)));
            for (int i = 0; i < quadListLength; i++)
            {
                tempCos1 = System.Math.Abs(System.Math.Cos(inputQuadrilateralList[i].GetAB().Angle(inputQuadrilateralList[i].GetBC())));
                tempCos2 = System.Math.Abs(System.Math.Cos(inputQuadrilateralList[i].GetCD().Angle(inputQuadrilateralList[i].GetBC())));
                tempCos4 = System.Math.Abs(System.Math.Cos(inputQuadrilateralList[i].GetAB().Angle(inputQuadrilateralList[i].GetDA())));
                tempCos3 = System.Math.Abs(System.Math.Cos(inputQuadrilateralList[i].GetCD().Angle(inputQuadrilateralList[i].GetDA())));
                if (tempCos1 < maxCosThresh && tempCos2 < maxCosThresh && tempCos3 < maxCosThresh && tempCos4 < maxCosThresh &&
                    tempCos1 < minCosThresh && tempCos2 < minCosThresh && tempCos3 < minCosThresh && tempCos4 < minCosThresh)
                {
                    outputFilteredQuadrilateralList.Add(inputQuadrilateralList[i]);
                }
            }
            return outputFilteredQuadrilateralList;

        }

        /// <summary>Gets the ratio between width/height of a rectangular Quadrilateral.</summary>
        /// <param name="inputRectangularQuad"> Input rectangular quad.</param>
        /// <returns> The ratio.</returns>
        public static double GetRatioRectangularQuadrilateral(Quadrilateral2D inputRectangularQuad)
        {
            // The opposite sides are averaged, so a shape that is not a rectangle gets an
            // approximate width and height.
            double width = ((inputRectangularQuad.GetAB().Distance + inputRectangularQuad.GetCD().Distance) / 2);
            double height = ((inputRectangularQuad.GetBC().Distance + inputRectangularQuad.GetDA().Distance) / 2);
            // A zero height, where B equals C and D equals A, gives infinity or NaN.
            return width / height;
        }

        /// <summary>Filters an input list of quadrilaterals (rectangular) by given an condition on ratio between two of them (width/height).</summary>
        /// <param name="inputQuadrilateralList">Input quadrilateral list.</param>
        /// <param name="inputDesiredRatio">The desired ratio target.</param>
        /// <param name="inputTolerance"> Inout tolerance on ration, which defined a range from RatioTarget - Tol to RatioTarget + Tol.</param>
        /// <returns>Successfuly filtered quadrilateral list</returns>
        public static List<Quadrilateral2D> FilterQuadrilateralListByRatio(List<Quadrilateral2D> inputQuadrilateralList, double inputDesiredRatio, double inputTolerance)
        {
            List<Quadrilateral2D> outputFilteredQuadrilateralList = new List<Quadrilateral2D>();
            int listLength = inputQuadrilateralList.Count;
            for (int i = 0; i < listLength; i++)
            {
                // Strictly less than the tolerance, so a ratio exactly at the bound is rejected.
                if (System.Math.Abs(GetRatioRectangularQuadrilateral(inputQuadrilateralList[i]) - inputDesiredRatio) < inputTolerance)
                {
                    outputFilteredQuadrilateralList.Add(inputQuadrilateralList[i]);
                }
            }
            return outputFilteredQuadrilateralList;
        }

        /// <summary>Gets the with the maximum area among a Quadrilateral2D list.</summary>
        /// <param name="inputQuadList"> Input quadrialteral list.</param>
        /// <returns> The quadrilateral with the biggest area.</returns>
        public static Quadrilateral2D GetMaxAreaQuadFromList(List<Quadrilateral2D> inputQuadList)
        {
            // An empty list returns a new quad with all corners at (0,0), not null.
            Quadrilateral2D outputQuad = new Quadrilateral2D();
            int quadListLength = inputQuadList.Count;
            double maxArea = double.MinValue;
            double tempWidth = 0;
            double tempHeight = 0;
            double tempArea = 0;
            for (int i = 0; i < quadListLength; i++)
            {
                tempWidth = (inputQuadList[i].GetAB().Distance + inputQuadList[i].GetCD().Distance) / 2;
                tempHeight = (inputQuadList[i].GetBC().Distance + inputQuadList[i].GetDA().Distance) / 2;
                // Averaged side lengths multiplied, an approximation of area that is exact only
                // for rectangles.
                tempArea = tempHeight * tempWidth;
                if (tempArea > maxArea)
                {
                    maxArea = tempArea;
                    outputQuad = inputQuadList[i];
                }
            }
            return outputQuad;
        }


        /// <summary>Sorts a list of Point2D in clock wise direction using origin (0,0) as reference.</summary>
        /// <param name="inputPoint2DList"> Input Point2DList.</param>
        /// <returns> Returns the list sorted.</returns>
        public static List<Point2D> SortPoint2DListCWFromImageOrigin(List<Point2D> inputPoint2DList)
        {
            // Exactly four points are expected: fewer throws, and any beyond the fourth make the
            // arrays below hold null entries.
            List<Point2D> outputSorted = new List<Point2D>(inputPoint2DList.Count);
            double dist1 = DistancePoint2Point(new Point2D(0, 0), inputPoint2DList[0]);
            double dist2 = DistancePoint2Point(new Point2D(0, 0), inputPoint2DList[1]);
            double dist3 = DistancePoint2Point(new Point2D(0, 0), inputPoint2DList[2]);
            double dist4 = DistancePoint2Point(new Point2D(0, 0), inputPoint2DList[3]);

            GeometryStructures.PairDistancePoint[] pairDistancePoint = new GeometryStructures.PairDistancePoint[inputPoint2DList.Count];
            pairDistancePoint[0] = new GeometryStructures.PairDistancePoint(dist1, inputPoint2DList[0]);
            pairDistancePoint[1] = new GeometryStructures.PairDistancePoint(dist2, inputPoint2DList[1]);
            pairDistancePoint[2] = new GeometryStructures.PairDistancePoint(dist3, inputPoint2DList[2]);
            pairDistancePoint[3] = new GeometryStructures.PairDistancePoint(dist4, inputPoint2DList[3]);

            // The point nearest (0,0) becomes the first corner; on a tie the earlier point wins
            // because the comparison is strict.
            double minDist = double.MaxValue;
            Point2D minDistPoint = new Point2D();
            for (int i = 0; i < pairDistancePoint.Length; i++)
            {
                if (pairDistancePoint[i].Distance < minDist)
                {
                    minDist = pairDistancePoint[i].Distance;
                    minDistPoint = pairDistancePoint[i].Point;
                }
            }

            // Distances are now measured from that first corner, so after sorting the farthest
            // point is taken as the opposite corner of the diagonal.
            GeometryStructures.PairDistancePoint[] pairPointFromOrigin = new GeometryStructures.PairDistancePoint[inputPoint2DList.Count];
            pairPointFromOrigin[0] = new GeometryStructures.PairDistancePoint(
                DistancePoint2Point(minDistPoint, inputPoint2DList[0]), inputPoint2DList[0]);
            pairPointFromOrigin[1] = new GeometryStructures.PairDistancePoint(
                DistancePoint2Point(minDistPoint, inputPoint2DList[1]), inputPoint2DList[1]);
            pairPointFromOrigin[2] = new GeometryStructures.PairDistancePoint(
                DistancePoint2Point(minDistPoint, inputPoint2DList[2]), inputPoint2DList[2]);
            pairPointFromOrigin[3] = new GeometryStructures.PairDistancePoint(
                DistancePoint2Point(minDistPoint, inputPoint2DList[3]), inputPoint2DList[3]);


            //Bubble sort for compare distance and sort points in a list

            for (int i = 0; i < pairPointFromOrigin.Length; i++)
            {
                for (int j = 0; j < pairPointFromOrigin.Length - 1; j++)
                {
                    // Using >= swaps equal distances too, so among ties the later entries move
                    // ahead.
                    if (pairPointFromOrigin[j].Distance >= pairPointFromOrigin[j + 1].Distance)
                    {
                        GeometryStructures.PairDistancePoint tempPair = pairPointFromOrigin[j + 1];
                        pairPointFromOrigin[j + 1] = pairPointFromOrigin[j];
                        pairPointFromOrigin[j] = tempPair;
                    }
                }
            }
            // ORDER CLOCKWISE OR COUNTER CLOCKWISE DEPENDS ON THE FIRST POINT SELECTED


            //Order using angle
            Point2D ptSOrigIni1;
            Point2D ptSOrigIni2;
            Point2D ptSOrigIni3;
            Point2D ptSOrigIni4;

            ptSOrigIni1 = pairPointFromOrigin[0].Point;
            ptSOrigIni2 = pairPointFromOrigin[1].Point;
            ptSOrigIni3 = pairPointFromOrigin[2].Point;
            ptSOrigIni4 = pairPointFromOrigin[3].Point;

            // Angle of the diagonal and angle of the first side relative to it
            double angleOrig = System.Math.Atan2(ptSOrigIni4.Y - ptSOrigIni2.Y, ptSOrigIni4.X - ptSOrigIni2.X);
            // The side from the first corner to the second is compared with the diagonal from the
            // second to the fourth; a positive difference swaps the two side corners so the output
            // keeps one turning direction.
            float angleBetween = (float)((System.Math.Atan2(ptSOrigIni2.Y - ptSOrigIni1.Y, ptSOrigIni2.X - ptSOrigIni1.X) - angleOrig));

            Point2D temp;
            if (angleBetween > 0)
            {
                temp = ptSOrigIni2;
                ptSOrigIni2 = ptSOrigIni3;
                ptSOrigIni3 = temp;
            }

            // The output order is first, second, farthest, third, which puts the farthest point
            // opposite the first corner.
            outputSorted.Add(ptSOrigIni1);
            outputSorted.Add(ptSOrigIni2);
            outputSorted.Add(ptSOrigIni4);
            outputSorted.Add(ptSOrigIni3);
            return outputSorted;
        }


        /// <summary>
        /// Groups lines greedily by direction: the first remaining line seeds a group and every
        /// remaining line within the angle of that seed joins it. An empty input throws on the
        /// first index.
        /// </summary>
        public static List<List<FiniteLine2D>> GetGroupsCollinearLines(List<FiniteLine2D> inputList, double maxAngleBetweenLines)
        {
            //Copy input lines
            List<FiniteLine2D> inputLines = new List<FiniteLine2D>(inputList);
            //Will store the sublists of spatially related lines
            List<List<FiniteLine2D>> groupLinesCollection=new List<List<FiniteLine2D>>();
            List<FiniteLine2D> groupLines = new List<FiniteLine2D>();
            
            do{
                //add new group of lines to collection
                groupLines = new List<FiniteLine2D>();
                //use the first line as reference
                groupLines.Add(inputLines[0]);
                //and remove it from the list to avoid infinite loop situation
                inputLines.RemoveAt(0);
                //if it is the last line
                if(inputLines.Count==0){
                    //Add last line as unique group
                    groupLinesCollection.Add(groupLines);
                    //exit from do loop
                    break;
                }
                //copying lines to avoid modifying list while iterating, when an item is removed
                inputLines=new List<FiniteLine2D>(inputLines);
                
                //iterate over lines checking angles to see if sin is small enough
                for(int idxCurrent=0;idxCurrent<inputLines.Count;){
                    // The sine is used so that lines pointing opposite ways, differing by pi,
                    // still count as parallel; only the seed line is compared, so membership does
                    // not chain from line to line.
                    if(System.Math.Abs(System.Math.Sin(AngleBetween2FiniteLine(inputLines[idxCurrent],groupLines[0]))) < System.Math.Abs(System.Math.Sin(ToRad(maxAngleBetweenLines)))){
                        //if the angle is small enough, this line enters the group
                        groupLines.Add(inputLines[idxCurrent]);
                        //remove from the list
                        inputLines.RemoveAt(idxCurrent);
                    }else{
                        //increment for next line
                        idxCurrent++;
                    }
                }
                //copying lines to avoid modifying list while iterating in the outer loop
                inputLines=new List<FiniteLine2D>(inputLines);
                //add new completed group to collection
                groupLinesCollection.Add(groupLines);
                //do until no more candidates enter in groups
            }while(inputLines.Count!=0);
            return groupLinesCollection;
        }
        
        /// <summary>Basic algorithm to get all the points of a line starting from a defined origin.</summary>
        /// <param name="hSx"> Input.</param>
        /// <param name="hSy"> The hSy.</param>
        /// <param name="hEx1"> The h ex 1.</param>
        /// <param name="hEy1"> The h ey 1.</param>
        /// <returns> The points of a line.</returns>
        public static List<Point2D> GenerateLine(double hSx, double hSy, double hEx1, double hEy1)
        {
            // Walks one unit at a time along the longer axis and rounds the other coordinate, so
            // both endpoints are included when the step lands on them.
            var outputLine = new List<Point2D>();

            var dx = (float) (hEx1 - hSx);
            var dy = (float) (hEy1 - hSy);
            var hX = (float) hSx;
            var hY = (float) hSy;

            // Equal start and end points fall to the y branch where dx / dy is 0 / 0 = NaN, so x
            // becomes NaN after the first point.
            if (System.Math.Abs(dx) > System.Math.Abs(dy))
                if (dx > 0)
                    for (; hX <= hEx1; hX += 1, hY += dy / dx)
                        outputLine.Add(new Point2D((int) System.Math.Floor(hX + 0.5f),
                            (int) System.Math.Floor(hY + 0.5f)));
                else
                    for (; hX >= hEx1; hX -= 1, hY -= dy / dx)
                        outputLine.Add(new Point2D((int) System.Math.Floor(hX + 0.5f),
                            (int) System.Math.Floor(hY + 0.5f)));
            else if (dy > 0)
                for (; hY <= hEy1; hY += 1, hX += dx / dy)
                    outputLine.Add(new Point2D((int) System.Math.Floor(hX + 0.5f),
                        (int) System.Math.Floor(hY + 0.5f)));
            else
                for (; hY >= hEy1; hY -= 1, hX -= dx / dy)
                    outputLine.Add(new Point2D((int) System.Math.Floor(hX + 0.5f),
                        (int) System.Math.Floor(hY + 0.5f)));

            return outputLine;
        }
    }
}
