/*
 * Checks that CalculateICP recovers a known rigid move: rotating four points by 30 degrees and
 * shifting them by (5, -3) gives the reference set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VisionCommon;
using VisionUI.ProcTest;
using Xunit;

namespace VisionUI.Tests
{
    public class ProcTestTests
    {
        [Fact]
        public void CalculateICP_returns_the_rotation_and_translation_that_moved_the_points()
        {
            double theta = 30 * Math.PI / 180, tx = 5, ty = -3;
            var meas = new List<DoublePoint> { new StaticPoint(10, 20), new StaticPoint(-15, 8), new StaticPoint(-7, -12), new StaticPoint(18, -9) };
            // Each reference point is the rotated point plus the shift; for example, (10, 20) maps
            // to (8.660 - 10 + 5, 5 + 17.321 - 3) = (3.660, 19.321).
            var refs = meas.Select(p => (DoublePoint)new StaticPoint(
                p.X * Math.Cos(theta) - p.Y * Math.Sin(theta) + tx,
                p.X * Math.Sin(theta) + p.Y * Math.Cos(theta) + ty)).ToList();

            var icp = MaterialToleranceTestViewModel.CalculateICP(meas, refs);

            Assert.Equal(theta, icp.Theta, 9);
            Assert.Equal(tx, icp.T[0], 9);
            Assert.Equal(ty, icp.T[1], 9);
        }
    }
}
